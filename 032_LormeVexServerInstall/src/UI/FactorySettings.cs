using System.Drawing;
using System.Windows.Forms;

namespace LormeVexServer.Install.UI {
	/// <summary>
	/// Default wizard window is 660x500, centred on screen. WizardBase also reads FormSize for its
	/// default Width and Height.
	/// </summary>
	internal static class FactorySettings {

		/// <summary>
		/// Applies factory default settings to a form.
		/// </summary>
		/// <param name="form">The form to apply settings to</param>
		internal static void SetOnForm(Form form) {
			form.Size = FormSize;
			form.StartPosition = FormStartPosition;
		}

		#region Object Values

		internal static readonly Size FormSize = new Size(660, 500);
		internal static readonly FormStartPosition FormStartPosition = FormStartPosition.CenterScreen;

		#endregion
	}
}
