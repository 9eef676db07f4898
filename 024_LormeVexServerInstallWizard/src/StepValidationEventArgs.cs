using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LormeVexServer.Install.Wizard
{
	/// <summary>
	/// Contains arguments fired when a wizard step is validated
	/// </summary>
	public class StepValidationEventArgs : EventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stepControls">Wizard steps for the wizard</param>
		/// <param name="currentStepControl">The current (being validated) step</param>
		/// <param name="currentStepIndex">The index of the current step in the step control collection</param>
		internal StepValidationEventArgs(IEnumerable<UserControl> stepControls, UserControl currentStepControl, int currentStepIndex)
		{
			// The sequence is kept as passed, not copied, so Pages reflects later changes to the
			// underlying collection.
			_stepControls = stepControls;
			_currentStepControl = currentStepControl;
			// The index has no public getter. Only derived types can read it, through the
			// protected field.
			_currentStepIndex = currentStepIndex;
		}

		/// <summary>
		/// The pages of the wizard
		/// </summary>
		public IEnumerable<UserControl> Pages
		{ get { return _stepControls; } }
		/// <summary>
		/// The page that is being validated
		/// </summary>
		public UserControl CurrentPage
		{ get { return _currentStepControl; } }
		/// <summary>
		/// True if validation failed, false otherwise. Controls are shown automatically when validation fails.
		/// </summary>
		public bool Error { get; set; }

		
		/// <summary>
		/// The pages of the wizard
		/// </summary>
		protected IEnumerable<UserControl> _stepControls;
		/// <summary>
		/// The page that is being validated
		/// </summary>
		protected UserControl _currentStepControl;
		/// <summary>
		/// The index of the page that is being validated 
		/// </summary>
		protected int _currentStepIndex;
	}
}
