using System.Windows.Forms;

namespace LormeVexServer.Install.UI.Controls
{
	public partial class MessageControl : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MessageControl"/> class.
		/// </summary>
		public MessageControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Gets the MessageTextBoxControl - so that inherited classes may fiddle with the layout.
		/// </summary>
		/// <returns>The message text box control.</returns>
		protected TextBox MessageTextBoxControl
		{
			// Gives derived controls the read-only, multiline, fill-docked text box so they can
			// change its layout.
			get { return this.MessageTextBox; }
		}

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message
		{
			// The user cannot edit this text; only this setter changes it.
			get { return this.MessageTextBox.Text; }
			set { this.MessageTextBox.Text = value; }
		}
	}
}
