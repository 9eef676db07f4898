/*
 * Shows a read-only, multiline, bordered message; Message reads and writes the text box directly.
 */
namespace LormeVexServer.Install.Wizard.Controls {
	using System.Windows.Forms;

	public partial class MessageControl : UserControl {
		public MessageControl() {
			InitializeComponent();
		}

		public string Message {
			get { return MessageTextBox.Text; }
			set { MessageTextBox.Text = value; }
		}
	}
}
