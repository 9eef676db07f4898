/*
 * Shows one modal dialog that asks the user either to pick one of several choices or to fill in
 * named fields, and returns the answer to the caller. PromptForChoice and Prompt each set _mode,
 * lay out controls in ControlsPanel from top to bottom, then block in ShowDialog. OKButton_Click
 * reads _mode to decide whether to check the fields before it closes the form with
 * DialogResult.OK. Each field's expected type and mandatory flag travel in the input control's Tag
 * as a ScriptPromptParamInfo, which both the checks and the result parsing read. Any close other
 * than OK makes either prompt method throw UserCancelException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Windows.Forms;
using LormeVexServer.Install.Properties;
using LormeVexServer.Install.UI;

namespace LormeVexServer.Install
{
    public partial class ScriptPromptForm : Form
    {
        /// <summary>
        /// Records which prompt method filled the form; OKButton_Click checks input only in Prompt
        /// mode.
        /// </summary>
        internal enum Mode
        {
            None,
            PromptForChoice,
            Prompt
        }

        /// <summary>
        /// Stays None until a prompt method runs; in None or PromptForChoice mode the OK button
        /// closes the form without any checks.
        /// </summary>
        private Mode _mode = Mode.None;

        public ScriptPromptForm()
        {
            InitializeComponent();
            FactorySettings.SetOnForm(this);
        }

        /// <summary>
        /// Builds a borderless, read-only, word-wrapping TextBox that reads like a label. Its
        /// height comes from measuring the text wrapped at the given width with the form's font,
        /// plus one pixel, so the starting 20 is always replaced before the box is built.
        /// </summary>
        private TextBox CreateMultiLineLabel(string name, string text, int left, int top, int width)
        {
            int height = 20;
            using (Graphics graphics = CreateGraphics())
            {
                SizeF size = graphics.MeasureString(text, Font, width);
                height = (int)size.Height + 1;
            }

            return new TextBox
            {
                Name = name,
                Text = text,
                Left = left,
                Top = top,
                Multiline = true,
                ReadOnly = true,
                WordWrap = true,
                BorderStyle = BorderStyle.None,
                Height = height,
                Width = width,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            };
        }

        internal int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice)
        {
            _mode = Mode.PromptForChoice;
            // Layout cursor: each control added below moves it down by that control's height, plus
            // a 5-pixel gap after the text boxes.
            int top = 5;

            if (!string.IsNullOrEmpty(caption)) 
            {
                TextBox captionLabel = CreateMultiLineLabel("CaptionTextBox", caption, 5, top, 610);
                top += captionLabel.Height + 5;
                ControlsPanel.Controls.Add(captionLabel);
                // Puts the caret at the start with nothing selected.
                captionLabel.Select(0, 0);
                captionLabel.ReadOnly = true;
            }
            if (!string.IsNullOrEmpty(message))
            {
                TextBox messageLabel = CreateMultiLineLabel("MessageTextBox", message, 5, top, 610);
                top += messageLabel.Height + 5;
                ControlsPanel.Controls.Add(messageLabel);
            }

            // Each radio button stores its position in choices as its Tag, and that position is
            // what the method returns. With choices A, B, C and defaultChoice 1, B starts checked
            // and picking C returns 2. A defaultChoice outside the range leaves no button checked.
            int index = 0;
            foreach (ChoiceDescription choiceDescription in choices)
            {
                RadioButton radioButton = new RadioButton();
                radioButton.Text = choiceDescription.Label;
                ToolTipManager.SetToolTip(radioButton, choiceDescription.HelpMessage);
                radioButton.Top = top;
                radioButton.Left = 5;
                radioButton.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                radioButton.Tag = index;

                if (index == defaultChoice)
                {
                    radioButton.Checked = true;
                }

                ControlsPanel.Controls.Add(radioButton);
                index++;
                top += radioButton.Height;
            }

            // Only the OK path returns a choice; Cancel, Escape or closing the window throws
            // UserCancelException instead.
            if (ShowDialog() == DialogResult.OK)
            {
                foreach (Control control in ControlsPanel.Controls)
                {
                    RadioButton radioButton = control as RadioButton;
                    if (radioButton != null && radioButton.Checked)
                    {
                        int selectedIndex = (int)radioButton.Tag;
                        return selectedIndex;
                    }
                }

            }
            else
            {
                throw new UserCancelException();
            }

            // Reached only when OK was pressed with no radio button checked, for example with an
            // empty choices list or an out-of-range default the user never changed.
            return defaultChoice;
        }

        /// <summary>
        /// Returns one value per field name. Closing without OK throws UserCancelException, as
        /// PromptForChoice does. Duplicate field names make Add throw ArgumentException.
        /// </summary>
        internal Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions)
        {
            _mode = Mode.Prompt;
            int top = 5;

            // Prompt shows no caption; only the message goes above the fields.
            if (!string.IsNullOrEmpty(message))
            {
                TextBox messageLabel = CreateMultiLineLabel("MessageTextBox", message, 5, top, 610);
                top += messageLabel.Height + 10;
                ControlsPanel.Controls.Add(messageLabel);
            }

            // Calculate right side for input fields
            int left = 0;
            // The first pass adds one auto-sized label per field and finds the widest one; every
            // input starts 20 pixels right of that label's right edge. A label 80 pixels wide at
            // left 5 puts every input at left 105. All labels start at top 5 and are moved to
            // their rows in the second pass.
            foreach (FieldDescription field in descriptions)
            {
                Label textLabel = new Label();
                textLabel.Text = field.Label + ":";
                textLabel.AutoSize = true;
                textLabel.Top = 5;
                textLabel.Left = 5;
                ControlsPanel.Controls.Add(textLabel);

                if (textLabel.Left + textLabel.Width + 20 > left)
                {
                    left = textLabel.Left + textLabel.Width + 20;
                }
            }

            // Add labels and input fields
            int controlIndex = ControlsPanel.Controls.Count - descriptions.Count; // Index of the first field label
            // controlIndex points at the first label because the labels were the last controls
            // added. Inputs added in this loop go after them, so the label indexes do not shift
            // and each label can be moved to its own input's row.
            foreach (FieldDescription field in descriptions)
            {
                Control control = null;

                ScriptPromptParamInfo p = new ScriptPromptParamInfo();
                // Only an exact match of bool's full name gets a CheckBox; any other type gets a
                // 150-pixel TextBox. Type.GetType returns null for a name it cannot resolve, so
                // ParamType may be null, and such a field is then handled as plain text.
                if (string.Compare(field.ParameterTypeFullName, typeof(bool).FullName, false) == 0)
                {
                    control = new CheckBox();
                    p.ParamType = typeof(bool);
                }
                else
                {
                    p.ParamType = Type.GetType(field.ParameterTypeFullName);
                    control = new TextBox { Width = 150 };
                }

                p.Mandatory = field.IsMandatory;
                control.Tag = p;
                control.Name = field.Name;
                control.Top = top;
                control.Left = left;
                control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                ControlsPanel.Controls.Add(control);

                // Aligns this field's label with its input, then moves the cursor down by the
                // input's height plus a 10-pixel gap.
                ControlsPanel.Controls[controlIndex++].Top = top;
                top += control.Height + 10;
            }

            Dictionary<string, PSObject> metadataCollection = new Dictionary<string, PSObject>();
            if (ShowDialog() == DialogResult.OK)
            {
                // Message text boxes have no Tag and are skipped. Only each CheckBox and each
                // TextBox carrying ScriptPromptParamInfo produce entries, keyed by field name.
                foreach (Control control in ControlsPanel.Controls)
                {
                    if (control is CheckBox)
                    {
                        metadataCollection.Add(control.Name, new PSObject(((CheckBox)control).Checked));
                    }
                    else if (control is TextBox && control.Tag is ScriptPromptParamInfo)
                    {
                        TextBox textControl = (TextBox)control;
                        ScriptPromptParamInfo p = ((ScriptPromptParamInfo)textControl.Tag);

                        // An empty box yields an empty string whatever its declared type. Other
                        // text is parsed with the same overloads OKButton_Click tested with
                        // TryParse, so these parses only see values that passed that check.
                        // Unlisted types, including unresolved ones, stay strings.
                        if (textControl.Text.Length == 0)
                            metadataCollection.Add(control.Name, new PSObject(textControl.Text));
                        else if (p.ParamType == typeof(short))
                            metadataCollection.Add(control.Name, new PSObject(short.Parse(textControl.Text)));
                        else if (p.ParamType == typeof(int))
                            metadataCollection.Add(control.Name, new PSObject(int.Parse(textControl.Text)));
                        else if (p.ParamType == typeof(long))
                            metadataCollection.Add(control.Name, new PSObject(long.Parse(textControl.Text)));
                        else if (p.ParamType == typeof(float))
                            metadataCollection.Add(control.Name, new PSObject(float.Parse(textControl.Text)));
                        else if (p.ParamType == typeof(double))
                            metadataCollection.Add(control.Name, new PSObject(double.Parse(textControl.Text)));
                        else if (p.ParamType == typeof(DateTime))
                            metadataCollection.Add(control.Name, new PSObject(DateTime.Parse(textControl.Text)));
                        else
                            metadataCollection.Add(control.Name, new PSObject(textControl.Text));
                    }
                }
            }
            else
            {
                throw new UserCancelException();
            }

            return metadataCollection;
        }

        /// <summary>
        /// Runs for both the OK button and Enter, since OKButton is the AcceptButton. The button
        /// has no DialogResult of its own, so the form stays open unless this handler sets
        /// DialogResult.OK.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            // Removes marks left by an earlier failed attempt before checking again.
            ErrorProvider.Clear();
            bool okPressed = true;
            switch (_mode)
            {
                case Mode.Prompt:
                    foreach (Control control in ControlsPanel.Controls)
                    {
                        if (control is TextBox && control.Tag is ScriptPromptParamInfo)
                        {
                            TextBox textControl = (TextBox)control;
                            ScriptPromptParamInfo p = ((ScriptPromptParamInfo)textControl.Tag);
                            // A mandatory empty box is marked with the type name, or String when
                            // ParamType is null, and its parse check is skipped.
                            if (p.Mandatory && textControl.Text.Length == 0)
                            {
                                okPressed = false;
                                ErrorProvider.SetError(textControl, string.Format(Resources.PromptValueRequiredFormat, (p.ParamType ?? typeof(string)).Name));
                                continue;
                            }

                            if (textControl.Text.Length > 0)
                            {
                                // result starts true, so strings, unresolved types and any other
                                // unlisted type always pass; only the six listed types are
                                // test-parsed. Because result can only turn false inside one of
                                // those branches, ParamType is never null when its Name is used
                                // below.
                                bool result = true;
                                if (p.ParamType == typeof(short)) { short dummy = 0; result = short.TryParse(textControl.Text, out dummy); }
                                else if (p.ParamType == typeof(int)) { int dummy = 0; result = int.TryParse(textControl.Text, out dummy); }
                                else if (p.ParamType == typeof(long)) { long dummy = 0; result = long.TryParse(textControl.Text, out dummy); }
                                else if (p.ParamType == typeof(float)) { float dummy = 0; result = float.TryParse(textControl.Text, out dummy); }
                                else if (p.ParamType == typeof(double)) { double dummy = 0; result = double.TryParse(textControl.Text, out dummy); }
                                else if (p.ParamType == typeof(DateTime)) { DateTime dummy = DateTime.Now; result = DateTime.TryParse(textControl.Text, out dummy); }

                                if (!result)
                                {
                                    okPressed = false;
                                    ErrorProvider.SetError(textControl, string.Format(Resources.PromptInvalidValueFormat, p.ParamType.Name));
                                }
                            }
                        }
                    }
                    break;
            }

            // If any box failed, its error mark stays and the dialog remains open for correction.
            if (okPressed)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }


        /// <summary>
        /// Brings the form to the foreground each time it is shown; hiding it does nothing extra.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (!Visible)
            {
                return;
            }

            this.MakeForegroundWindow();
        }
    }

    /// <summary>
    /// Carries a Prompt field's target type and mandatory flag in the input control's Tag.
    /// </summary>
    internal class ScriptPromptParamInfo
    {
        public Type ParamType { get; set; }
        public bool Mandatory { get; set; }
    }
}
