/*
 * Base for wizards that install a module from a script. PreShow finds the install action whose
 * ScriptPath matches the script among the packages in the script's folder, and takes its wizard
 * type. If Features is set, each entry becomes a default feature choice and a feature selection
 * page is added. PostShow rebuilds Features from that page as feature ID to selected flag.
 * Features must be assigned before PreShow runs, or no page appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeVexServer.Install.MetaData;
using LormeVexServer.Install.UI.Controls;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI.Wizards
{
    /// <summary>
    /// Used when installing new LormeVexServer modules such as web sites or feature packages
    /// </summary>
    public abstract class InstallModuleWizard : WizardBase
    {
        /// <summary>        
        /// GUI for selecting the feature(s) to install
        /// </summary>
        private ModuleFeatureSelectionControl _featureSelectionControl;

        /// <summary>
        /// Null when the parameterless constructor is used, and then no feature page is added.
        /// </summary>
        private string _scriptPath;

        /// <summary>
        /// Gets or sets what features (if any) the user has selected
        /// </summary>
        public Hashtable Features { get; set; }

        public InstallModuleWizard() : this(null)
        { }

        public InstallModuleWizard(string scriptPath)
        {
            _scriptPath = scriptPath;
            // Install is the default; InitializeFeatureSelection may replace it with the matched
            // action's type.
            TypeOfWizard = WizardType.Install;

            ShowSummaryPage = false;
        }

        protected void InitializeFeatureSelection()
        {
            InstallationAction action = null;
            if (!string.IsNullOrEmpty(_scriptPath) && File.Exists(_scriptPath))
            {
                string packagePath = Path.GetDirectoryName(_scriptPath);
                var installActions = MetaDataFinder.GetPackagesInDirectory(packagePath).SelectMany(package => package.Actions);

                // Paths are compared without regard to case; the first matching action wins, and
                // no match leaves action null.
                action = installActions.Where(installAction => installAction.ScriptPath.Equals(_scriptPath, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            }

            if (action != null)
            {
                try
                {
                    // The comparison ignores case, so an action type of uninstall selects
                    // WizardType.Uninstall; a value that does not parse leaves the type unchanged.
                    TypeOfWizard = (WizardType)Enum.Parse(typeof(WizardType), action.Type, true);
                }
                catch
                {
                    //we dont really care if this throws as the reason for using enum.parse here is only for the user interfaces
                    //if this fails the end result will really be the same
                }

                // Without Features no page is added, even when a matching action was found.
                if (Features != null)
                {
                    IEnumerator enumerator = Features.Keys.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        // Keys are cast to string, so every key must be a string.
                        string key = (string)enumerator.Current;
                        bool value = false;
                        // A bool value is used as is; any other value is parsed from its text, so
                        // "True" gives true and unparseable text leaves false.
                        if (Features[key] is bool)
                        {
                            value = (bool)Features[key];
                        }
                        else
                        {
                            Boolean.TryParse(Features[key].ToString(), out value);
                        }

                        // SingleOrDefault throws if two of the action's features share this ID.
                        InstallationFeature feature = action.Features.SingleOrDefault(f => f.ID == key);

                        if (feature != null)
                        {
                            feature.DefaultSelected = value;
                        }
                        else
                        {
                            // A key the action does not declare is added as a new feature, using
                            // the ID as its display name.
                            action.Features.Add(new InstallationFeature()
                            {
                                ID = key,
                                DisplayName = key,
                                DefaultSelected = value
                            });
                        }
                    }

                    _featureSelectionControl = new ModuleFeatureSelectionControl(action, true);
                    Pages.Add(_featureSelectionControl);
                }
            }
        }
        #region Base class overrides

        protected override void PreShow()
        {
            InitializeFeatureSelection();
        }

        protected internal override void PostShow()
        {
            // Runs only when a feature page was created in PreShow.
            if (_featureSelectionControl != null)
            {
                _featureSelectionControl.UpdateSelectedFeatures();
                // Features is replaced with a new table of ID to Selected, so values that were
                // strings before come back as bools; a duplicate ID makes ToDictionary throw.
                Features = new Hashtable(_featureSelectionControl.Action.Features.ToDictionary(feature => feature.ID, feature => feature.Selected));
            }
        }

        #endregion
    }
}
