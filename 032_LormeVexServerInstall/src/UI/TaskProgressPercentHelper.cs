/*
 * Adds a fractional percent per step and passes only whole percents to the installation manager,
 * keeping the remainder for later steps.
 */
namespace LormeVexServer.Install.UI
{
    public class TaskProgressPercentHelper : ITaskProgressPercentHelper
    {
        InstallationManager _installationManager;
        float _progressPercentPerUnit;
        float _bufferedValue;

        public TaskProgressPercentHelper(InstallationManager installationManager, float progressPercentPerUnit)
        {
            _installationManager = installationManager;
            _progressPercentPerUnit = progressPercentPerUnit;
        }

        public void StepPercentComplete()
        {
            _bufferedValue += _progressPercentPerUnit;

            if (_bufferedValue >= 1)
            {
                // Truncates to whole percents; e.g. at 0.4 per unit the third step reaches 1.2,
                // adds 1 and keeps 0.2.
                int progressPercent = (int)(_bufferedValue / 1);

                _installationManager.AddProgressPercentComplete(progressPercent);
                _bufferedValue -= progressPercent;
            }
        }
    }
}
