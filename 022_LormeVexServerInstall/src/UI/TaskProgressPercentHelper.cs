/*
 * Gathers fractional progress per unit of work and passes it to the InstallationManager only in
 * whole percents, carrying any remainder forward.
 */
namespace LormeVexServer.Install.UI
{
    /// <summary>
    /// Aids in calculating progress when executing a task
    /// </summary>
    public class TaskProgressPercentHelper
    {
        #region Fields
        private InstallationManager _installationManager;
        private float _progressPercentPerUnit;
        private float _bufferedValue;
        #endregion

        #region Construction
        public TaskProgressPercentHelper(InstallationManager installationManager, float progressPercentPerUnit)
        {
            _installationManager = installationManager;
            _progressPercentPerUnit = progressPercentPerUnit;
        }
        #endregion

        #region Methods
        public void StepPercentComplete()
        {
            _bufferedValue += _progressPercentPerUnit;

            if (_bufferedValue >= 1)
            {
                // Truncates to whole percents and keeps the fraction. For example, with 0.4 per
                // unit, the third step buffers 1.2, reports 1 and keeps 0.2, so no progress is
                // lost.
                int progressPercent = (int)(_bufferedValue / 1);
                _installationManager.AddProgressPercentComplete(progressPercent, WriteMode.Immediate);
                _bufferedValue = _bufferedValue - progressPercent;
            }
        }
        #endregion
    }
}
