/*
 * Shows the progress of a long-running task in a small window that other threads can update. Each
 * public method first checks InvokeRequired and, when called off the UI thread, re-invokes itself
 * through a matching private delegate and returns, so the body always runs on the thread that owns
 * the controls. Messages go to a colored rich-text log, which the info button shows by switching
 * the window between two heights. WriteActivityStatus and StepProgressBar move the status line and
 * the bar. SetTaskFinished ends a run, shows the outcome and closes the window according to the
 * auto-close settings or a user cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LormeVexServer.Install.Properties;

namespace LormeVexServer.Install.UI
{
    public partial class ScriptProgressForm : Form
    {
        /// <summary>
        /// Window heights in pixels: the compressed height shows only the status, the bar and the
        /// buttons, and the expanded height also shows the log.
        /// </summary>
        private const int CompressedFormSize = 100;
        private const int ExpandedFormSize = 484;

        public ScriptProgressForm(string taskName)
        {
            InitializeComponent();
            FactorySettings.SetOnForm(this);

            Height = CompressedFormSize;
            Text = "Progress - " + taskName;
        }

        /// <summary>
        /// Read only by SetTaskFinished; both start false, so apart from a user cancel the window
        /// stays open until the user closes it.
        /// </summary>
        public bool AutoCloseOnFailedTaskFinish { get; set; }
        public bool AutoCloseOnSuccessfulTaskFinish { get; set; }

        public void WriteProgress(ProgressType type, string message)
        {
            if (InvokeRequired) 
            {
                Invoke(new WriteProgressHandler(WriteProgress), new object[] { type, message });
                return;
            }

            // Information and Verbose print black, Warning red and Error red bold; any other
            // ProgressType value writes nothing.
            switch (type)
            {
                case ProgressType.Information :
                case ProgressType.Verbose :
                    // The font is built from the log's own font, so family and size are kept and
                    // only the style changes (Mono throws on SelectionFont at an empty last line).
                    WriteText(message, Color.Black, new Font(ProgressRichTextBox.Font, FontStyle.Regular));
                    return;
                case ProgressType.Warning :
                    WriteText(message, Color.Red, new Font(ProgressRichTextBox.Font, FontStyle.Regular));
                    return;
                case ProgressType.Error :
                    WriteText(message, Color.Red, new Font(ProgressRichTextBox.Font, FontStyle.Bold));
                    return;
            }
        }

        public void WriteProgressLine(ProgressType type, string message)
        {
            if (InvokeRequired)
            {
                Invoke(new WriteProgressLineHandler(WriteProgressLine), new object[] { type, message });
                return;
            }

            // This call already runs on the UI thread, so WriteProgress writes directly, and the
            // line break then ends the entry.
            WriteProgress(type, message);
            ProgressRichTextBox.AppendText("\r\n");
        }

        public void WriteActivityStatus(string activity, string status, int percentComplete)
        {
            if (InvokeRequired)
            {
                Invoke(new WriteStatusHandler(WriteActivityStatus), new object[] { activity, status, percentComplete });
                return;
            }

            // Resets the color that SetTaskFinished may have set to red.
            StatusTextBox.ForeColor = Color.Black;
            StatusTextBox.Text = string.Format(Resources.ScriptProgressFormat, activity, status);
            
            //Only update percentage if one is supplied within range
            if (percentComplete >=0 && percentComplete <= 100)
            {
                // A value such as -1 or 150 leaves the bar where it was.
                ProgressBar.Value = percentComplete;
            }
        }

        public void StepProgressBar()
        {
            if (InvokeRequired) 
            {
                Invoke(new StepProgressBarHandler(StepProgressBar));
                return;
            }

            // Advances by Step, which is 1, only while the bar is below Maximum, so repeated calls
            // stop at a full bar.
            if (ProgressBar.Value < ProgressBar.Maximum) 
            {
                ProgressBar.PerformStep();
            }
        }

        public void SetTaskFinished(Exception ex)
        {
            if (InvokeRequired) 
            {
                Invoke(new SetTaskFinishedHandler(SetTaskFinished), new object[] { ex });
                return;
            }

            // Whatever the outcome, the close button is enabled and relabeled so the user can
            // dismiss the window.
            CloseButton.Text = Resources.CloseButtonLabel;
            CloseButton.Enabled = true;

            if (ex != null)
            {
                // A user cancel arrives as the inner exception, and its message is shown under the
                // Information prefix instead of Error; both cases reset the bar and turn the
                // status red.
                if (ex.InnerException != null && ex.InnerException is UserCancelException)
                {
                    // User canceled
                    ProgressBar.Value = 0;
                    StatusTextBox.Text = Resources.Information + " - " + ex.InnerException.Message;
                    StatusTextBox.ForeColor = Color.Red;
                }
                else
                {
                    ProgressBar.Value = 0;
                    StatusTextBox.Text = Resources.Error + " - " + ex.Message;
                    StatusTextBox.ForeColor = Color.Red;    
                }
                

                // A user cancel always closes the window; other failures close it only when
                // AutoCloseOnFailedTaskFinish is set.
                if(AutoCloseOnFailedTaskFinish || ex.InnerException is UserCancelException) //If we failed we allow the user to customize if the window should be closed
                {
                    Close();
                }
            }
            else
            {
                // Sets the bar to 100, which fills it at the default Maximum of 100.
                ProgressBar.Value = CompressedFormSize;
                if(AutoCloseOnSuccessfulTaskFinish) //If we have not failed we allow the user to customize if the window should be closed
                {
                    Close();
                }
            }
        }

        private void WriteText(string text, Color color, Font font)
        {
            // Appends first, then selects exactly the appended range, from the old length for
            // text.Length characters, so that only the new text is colored and styled. The
            // selection is left on that text.
            int InitialLength = ProgressRichTextBox.TextLength;
            ProgressRichTextBox.AppendText(text);
            ProgressRichTextBox.SelectionStart = InitialLength;
            ProgressRichTextBox.SelectionLength = text.Length;
            ProgressRichTextBox.SelectionColor = color;
            ProgressRichTextBox.SelectionFont = font;
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void InfoButton_Click(object sender, EventArgs e)
        {
            // InformationLabel's visibility is the toggle state: visible means expanded.
            if (InformationLabel.Visible)
            {
                InformationLabel.Visible = ProgressRichTextBox.Visible = false;
                Height = CompressedFormSize;
                InfoButton.Text = Resources.MoreButtonLabel;
            }
            else
            {
                InformationLabel.Visible = ProgressRichTextBox.Visible = true;
                Height = ExpandedFormSize;
                InfoButton.Text = Resources.LessButtonLabel;

                // If the log's bottom edge reaches past the info button's top, the log is
                // shortened by 25 pixels. This happens on every expand while that overlap remains.
                if (ProgressRichTextBox.Top + ProgressRichTextBox.Height > InfoButton.Top)
                {
                    ProgressRichTextBox.Height -= 25;
                }

                ProgressRichTextBox.Focus();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (!Visible)
            {
                return;
            }

            // Brings the window to the foreground each time it is shown.
            this.MakeForegroundWindow();
        }

        /// <summary>
        /// Delegate types that let each public method hand itself to Invoke.
        /// </summary>
        private delegate void WriteStatusHandler(string activity, string status, int percentComplete);
        private delegate void WriteProgressHandler(ProgressType type, string message);
        private delegate void WriteProgressLineHandler(ProgressType type, string message);
        private delegate void StepProgressBarHandler();
        private delegate void SetTaskFinishedHandler(Exception ex);
    }
}
