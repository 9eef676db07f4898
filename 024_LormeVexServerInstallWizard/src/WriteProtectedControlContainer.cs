/*
 * Wraps a ComboBox or TextBox so code can keep writing default values through Text until the user
 * edits the control; after that, code writes are dropped. The control's change events set
 * _changed. _changingByCode marks the events raised by the container's own write, so those are not
 * taken as user edits.
 */
namespace LormeVexServer.Install.Wizard
{
    using System.Windows.Forms;

    internal abstract class WriteProtectedControlContainer
    {
        /// <summary>
        /// Set true only by a subclass change handler on a user edit; once it is true, the Text
        /// setter does nothing.
        /// </summary>
        protected bool _changed = false;
        protected bool _changingByCode = false;

        internal string Text
        {
            get { return this.Value; }
            set
            {
                if (!_changed)
                {
                    // Raised before the write because setting the control's Text fires TextChanged
                    // synchronously, which would otherwise mark the value as user-changed.
                    _changingByCode = true;
                    this.Value = value;
                    _changingByCode = false;
                }
            }
        }

        protected abstract string Value { get; set; }
    }

    internal class WriteProtectedComboBoxContainer : WriteProtectedControlContainer
    {
        protected ComboBox _control;

        internal WriteProtectedComboBoxContainer(ComboBox control)
        {
            _control = control;
            // Both events are watched, so either choosing a list item or typing counts as a user
            // edit.
            _control.SelectedIndexChanged += new System.EventHandler(this.ControlChanged);
            _control.TextChanged += new System.EventHandler(this.ControlChanged);
        }

        protected void ControlChanged(object sender, System.EventArgs e)
        {
            if (!_changingByCode)
            {
                _changed = true;
            }
        }

        protected override string Value
        {
            get { return _control.Text; }
            set { _control.Text = value; }
        }
    }

    internal class WriteProtectedTextBoxContainer : WriteProtectedControlContainer
    {
        protected TextBox _control;

        internal WriteProtectedTextBoxContainer(TextBox control)
        {
            _control = control;
            _control.TextChanged += new System.EventHandler(this.ControlChanged);
        }

        protected void ControlChanged(object sender, System.EventArgs e)
        {
            if (!_changingByCode)
            {
                _changed = true;
            }
        }

        protected override string Value
        {
            get { return _control.Text; }
            set { _control.Text = value; }
        }
    }
}
