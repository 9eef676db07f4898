using System.Windows;

// Built as WPF, the default styles of NodeShape and UserBall are found in Themes/generic.xaml of
// this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
