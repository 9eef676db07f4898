/*
 * Carries the wizard's page list and current page to ValidatingStep handlers, which set Error to
 * reject the step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LormeVexServer.Install.UI
{
    /// <summary>
    /// Event args for StepValidationEventHandler.
    /// </summary>
    public class StepValidationEventArgs : EventArgs
    {
        protected IEnumerable<UserControl> _stepControls;
        protected UserControl _currentStepControl;
        protected int _currentStepIndex;

        internal StepValidationEventArgs(IEnumerable<UserControl> stepControls, UserControl currentStepControl, int currentStepIndex)
        {
            _stepControls = stepControls;
            _currentStepControl = currentStepControl;
            _currentStepIndex = currentStepIndex;
        }

        public IEnumerable<UserControl> Pages
        {
            get
            {
                return _stepControls;
            }
        }

        public UserControl CurrentPage
        {
            get
            {
                return _currentStepControl;
            }
        }

        /// <summary>
        /// Starts false, so the step passes unless a handler sets it; OnStepValidating returns its
        /// negation.
        /// </summary>
        public bool Error { get; set; }
    }
}
