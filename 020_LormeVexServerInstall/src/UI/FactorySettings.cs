/*
 * Holds the default window title, size and start position shared by the installer's forms.
 * SetOnForm sets those three properties on the form it is given: 660 by 500 pixels, centred on
 * screen.
 */
using System.Drawing;
using System.Windows.Forms;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI
{
    internal static class FactorySettings
    {
        internal static readonly Size FormSize = new Size(660, 500);

        internal static readonly FormStartPosition FormStartPosition =  FormStartPosition.CenterScreen;

        internal static void SetOnForm(Form form)
        {
            form.Text = Resources.AppTitle;
            form.Size = FormSize;
            form.StartPosition = FormStartPosition;
        }
    }
}
