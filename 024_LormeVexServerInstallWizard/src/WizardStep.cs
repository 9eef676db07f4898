using System.Windows.Forms;
using LormeVexServer.Install.Wizard.Wizards;

namespace LormeVexServer.Install.Wizard
{
    /// <summary>
    /// A class for containing information about a step in a wizard.
    /// </summary>
    internal class WizardStep
    {
        #region Properties

        /// <summary>
        /// Null until assigned, and nothing here guards against that, so a step must have its
        /// control set before it is shown.
        /// </summary>
        internal UserControl ContentControl { get; set; } // The user control containing the content for this step.

        internal bool Button1Enabled { get; set; }
        internal bool Button2Enabled { get; set; }
        internal bool Button3Enabled { get; set; }

        internal string Button1Text { get; set; }
        internal string Button2Text { get; set; }
        internal string Button3Text { get; set; }

        internal ButtonAction Button1Action { get; set; }
        internal ButtonAction Button2Action { get; set; }
        internal ButtonAction Button3Action { get; set; }

        #endregion
    }

    #region ButtonAction enums
    /// <summary>
    /// The action a wizard button performs; None lets a step keep a button visible without giving
    /// it an effect.
    /// </summary>
    enum ButtonAction
    {
        None,
        Back,
        Next,
        Install,
        Cancel
    }
    #endregion
}
