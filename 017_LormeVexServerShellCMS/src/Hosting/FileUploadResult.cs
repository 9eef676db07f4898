namespace LormeVexServer.Shell.CMS.Hosting
{
    /// <summary>
    /// Represents the result from a send of a <see cref="FileUpload"/>, holds status code and messages if proposed operation is not acceptable.
    /// </summary>
    public struct FileUploadResult
    {
        /// <summary>
        /// The status of the upload process
        /// </summary>
        public FileUploadStatus Status { get; set; }

        /// <summary>
        /// Textual description of the status
        /// </summary>
        public string StatusMessage { get; set; }
    }

    /// <summary>
    /// All possible states for an <see cref="FileUploadResult"/>
    /// </summary>
    public enum FileUploadStatus
    {
        /// <summary>
        /// Failure is 0 so a FileUploadResult built without setting Status means failure.
        /// </summary>
        Failure = 0,
        /// <summary>
        /// SuccessWithReplace means the name is taken but may be overwritten; writing only goes
        /// ahead when the caller also asks to replace.
        /// </summary>
        SuccessWithReplace = 1,
        Success = 2,
        /// <summary>
        /// FileNotImageWarning means the file is not an image, which the upload page warns of.
        /// </summary>
        FileNotImageWarning = 3
    };
}
