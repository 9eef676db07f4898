using System.Windows.Forms;
using LormeVexServer.Install.Wizard.Properties;

namespace LormeVexServer.Install.Wizard.Controls
{
    /// <summary>
    /// Custom banner displayed for wizard forms
    /// </summary>
    internal partial class WizardBannerControl : UserControl
    {
        /// <summary>
        /// Shows only the title bar image, at a fixed 620 by 48.
        /// </summary>
        internal WizardBannerControl()
        {
            InitializeComponent();
        }
    }
}
