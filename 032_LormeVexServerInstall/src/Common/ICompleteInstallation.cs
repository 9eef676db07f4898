namespace LormeVexServer.Install.Common
{
    /// <summary>
    /// Lets a component run work at the end of setup, whether the install succeeded or was aborted.
    /// </summary>
    public interface ICompleteInstallation
    {
        /// <summary>
        /// Will be called when for a component before Complete() 
        /// </summary>
        /// <param name="isAborting">false, all ok, true if install was aborted</param>
        void Completing(bool isAborting);

        /// <summary>
        /// Here we can update file system and other thing needed by a component before user
        /// is informed about it is possible to exits the setup.
        /// </summary>
        /// <param name="wasAborted">true if the whole install was aborted</param>
        void Completed(bool wasAborted);
    }
}
