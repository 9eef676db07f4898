using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace LormeVexServer.Install.MetaData
{
    /// <summary>
    /// Represents an installation action instruction which tells the installer to run
    /// a specific powershell script.
    /// </summary>
    public class InstallationAction
    {
        /// <summary>
        /// Features starts as an empty list so ToString and GetSelectedFeaturesTable can enumerate
        /// it without a null check; the parser replaces it with its own list.
        /// </summary>
        public InstallationAction(InstallationPackage package)
        {
            this.Features = new List<InstallationFeature>();
            this.Package = package;
        }

        public InstallationPackage Package { get; set; }

        /// <summary>
        /// What should this installation action be called in the summaries that the installer outputs
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// A human readable textual description explaining what the action is doing.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The powershell script to run.
        /// </summary>
        public string ScriptPath { get; set; }

        /// <summary>
        /// Used to identify what the action actually does and filter the list of actions on
        /// the User Interface. Known actions are "install", "reinstall" (if already installed) 
        /// and "update-feature".
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Indicates for a single action type what the exact nature of that action is.
        /// For the "update-feature" this is essentially a product name.
        /// For the "install" or "reinstall" actions, this is not used.
        /// </summary>
        public string AppliesTo { get; set; }

        /// <summary>
        /// A list of feature strings which can be selected when running the installation for this
        /// product. These are passed into the powershell script as the actionFeatures variable as .NET
        /// Hashtable where keys will be the Feature ID and values will be true/false indicating whether 
        /// it's selected or not. This is an open-ended concept and script authors are strongly recommended
        /// to give default values to all their options.
        /// </summary>
        public IList<InstallationFeature> Features { get; set; }

        /// <summary>
        /// Returns the selected features as a native .NET "Hashtable" intended for 
        /// marshalling to PowerShell as a hash.
        /// </summary>
        /// <returns></returns>
        public Hashtable GetSelectedFeaturesTable()
        {
            // Keys are feature IDs; a duplicate ID overwrites the earlier entry, so the last
            // feature with that ID decides the value.
            var result = new Hashtable();
            foreach (var feature in Features)
            {
                // Uses Selected, not DefaultSelected, so the table reflects the current UI state.
                result[feature.ID] = feature.Selected;
            }
            return result;
        }

        public override string ToString()
        {
            // With no features the result is just the display name; with 5 features of which 2 are
            // selected it becomes "Name (2 of 5 features)".
            var result = this.DisplayName;
            if (this.Features.Count > 0)
            {
                int selectedFeatures = this.Features.Where(f=>f.Selected).Count();
                result += string.Format(" ({0} of {1} features)", selectedFeatures, this.Features.Count);
            }
            return result;
        }

        /// <summary>
        /// Equality and hashing depend only on DisplayName, so two actions with the same name from
        /// different packages count as equal in sets and dictionaries. A null DisplayName throws
        /// here.
        /// </summary>
        public override int GetHashCode()
        {
            return this.DisplayName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var action = obj as InstallationAction;
            return action != null && action.DisplayName == this.DisplayName;
        }
    }
}
