using System.Windows.Forms;

namespace LormeVexServer.Install.UI
{
	/// <summary>
	/// Provides a way to ensure that a control gets only it's default if the
	/// user hasn't written something to it already.
	/// </summary>
	public abstract class WriteProtectedControlContainer
	{
		/// <summary>
		/// Used to track if the user has changed the text in the control that
		/// this container encapsulates
		/// </summary>
		protected bool   _changed = false;

		/// <summary>
		/// Used to track if we are programatically changing the value.
		/// </summary>
		protected bool   _changingByCode = false;

		#region Accessors
		/// <summary>
		/// Writes are ignored once the user has changed the control. With LockAfterFirstWrite the
		/// write itself raises a change event that is not marked as code, so the first write also
		/// locks.
		/// </summary>
		public string Text
		{
			get
			{
				return Value;
			}
			set
			{
				if( !_changed )
				{
                    if (LockAfterFirstWrite == false)
					    _changingByCode = true;
					Value = value;
					// Reset after the write so later user edits are counted again.
					_changingByCode = false;
				}
			}
		}

        /// <summary>
        /// Indicates whether protection should stop after first write.
        /// When set, a value written through <see cref="Text"/> counts as a change and
        /// locks the control against later writes.
        /// </summary>
        public bool LockAfterFirstWrite { get; set; }

		protected abstract string Value { get;set;}
		#endregion
	}
	
	/// <summary>
	/// ComboBox wrapper; selection changes and typed text both count as user changes.
	/// </summary>
	public class WriteProtectedComboBoxContainer : WriteProtectedControlContainer
	{
		protected System.Windows.Forms.ComboBox _control;

		public WriteProtectedComboBoxContainer(System.Windows.Forms.ComboBox control)
		{
			_control = control;

			_control.SelectedIndexChanged	+= new System.EventHandler(this.ControlChanged);
			_control.TextChanged			+= new System.EventHandler(this.ControlChanged);
		}
		#region Eventhandlers
		protected void ControlChanged(object sender, System.EventArgs e)
		{
			if( !_changingByCode )
				_changed = true;
		}
		#endregion
		#region Accessors
		protected override string Value
		{
			get{return _control.Text;}
			set{_control.Text = value;}
		}
		#endregion
	}

	/// <summary>
	/// TextBox wrapper; any text change not made through Text counts as a user change.
	/// </summary>
	public class WriteProtectedTextBoxContainer : WriteProtectedControlContainer
	{
		protected System.Windows.Forms.TextBox _control;

		public WriteProtectedTextBoxContainer(System.Windows.Forms.TextBox control)
		{
			_control = control;

			_control.TextChanged += new System.EventHandler(this.ControlChanged);
		}
		#region Eventhandlers
		protected void ControlChanged(object sender, System.EventArgs e)
		{
			if( !_changingByCode )
				_changed = true;
		}
		#endregion
		#region Accessors
		protected override string Value
		{
			get{return _control.Text;}
			set{_control.Text = value;}
		}
		#endregion
	}
	
}
