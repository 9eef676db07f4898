using System.Collections;

namespace LormeVexServer.Install.MetaData
{
    /// <summary>
    /// An optional extra that extends the installation package as a whole.
    /// The fact that a Feature instance exist as a part of an action might or might not
    /// indicate it will be shown on the UI or automatically selected.
    /// </summary>
    public class InstallationFeature
    {
        /// <summary>
        /// Features default to being selected when the metadata gives no defaultSelected value.
        /// </summary>
        public InstallationFeature()
        {
            this.DefaultSelected = true;
        }

        /// <summary>
        /// The key to store in the Hashtable that passed on to the install script.
        /// Should use a legal C# variable name to ensure that we can always build valid
        /// PowerShell script variable names from this.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The short human readable text to be displayed in the User Interface
        /// representing the meaning of the Feature.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The longer human readable description text to be displayed when the feature
        /// is the currently selected item in the Feature list.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Whether or not the feature is currently selected on the User Interface.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// The initial value of the Selected property.
        /// </summary>
        public bool DefaultSelected { get; set; }

        /// <summary>
        /// Returns the display name so lists bound to features show readable text.
        /// </summary>
        public override string ToString()
        {
            return this.DisplayName;
        }
    }
}
