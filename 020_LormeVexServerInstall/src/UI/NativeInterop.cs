/*
 * Declares flag, return-code and structure types for the Windows credential prompt, plus the
 * severity levels used for logging. The names and numeric values follow the Windows credential UI
 * constants and Win32 error codes, so results and options can be converted to and from plain
 * integers.
 */
using System;

namespace LormeVexServer.Install.UI
{
    /// <summary>
    /// The Flags attribute lets values be combined with a bitwise or; for example, DO_NOT_PERSIST
    /// with ALWAYS_SHOW_UI gives 0x82.
    /// </summary>
    [Flags]
    internal enum CREDUI_FLAGS
    {
        INCORRECT_PASSWORD = 0x1,
        DO_NOT_PERSIST = 0x2,
        REQUEST_ADMINISTRATOR = 0x4,
        EXCLUDE_CERTIFICATES = 0x8,
        REQUIRE_CERTIFICATE = 0x10,
        SHOW_SAVE_CHECK_BOX = 0x40,
        ALWAYS_SHOW_UI = 0x80,
        REQUIRE_SMARTCARD = 0x100,
        PASSWORD_ONLY_OK = 0x200,
        VALIDATE_USERNAME = 0x400,
        COMPLETE_USERNAME = 0x800,
        PERSIST = 0x1000,
        SERVER_CREDENTIAL = 0x4000,
        EXPECT_CONFIRMATION = 0x20000,
        GENERIC_CREDENTIALS = 0x40000,
        USERNAME_TARGET_CREDENTIALS = 0x80000,
        KEEP_USERNAME = 0x100000,
    }

    /// <summary>
    /// The values are Win32 error codes, so a native result can be cast straight to this enum:
    /// NO_ERROR means success and ERROR_CANCELLED means the user dismissed the prompt.
    /// </summary>
    public enum CredUIReturnCodes
    {
        NO_ERROR = 0,
        ERROR_CANCELLED = 1223,
        ERROR_NO_SUCH_LOGON_SESSION = 1312,
        ERROR_NOT_FOUND = 1168,
        ERROR_INVALID_ACCOUNT_NAME = 1315,
        ERROR_INSUFFICIENT_BUFFER = 122,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_INVALID_FLAGS = 1004,
    }

    public enum LogType
    {
        /// <summary>
        /// Information messages.
        /// </summary>
        Information = 0,

        /// <summary>
        /// Warning messages.
        /// </summary>
        Warning = 1,

        /// <summary>
        /// Error messages.
        /// </summary>
        Error = 2,

        /// <summary>
        /// Debug messages.
        /// </summary>
        Debug = 3,

        /// <summary>
        /// Verbose messages.
        /// </summary>
        Verbose = 4,
    }

    /// <summary>
    /// Field order and types follow the native structure layout, and by Win32 convention cbSize
    /// must hold the structure's marshalled size before it is passed.
    /// </summary>
    public struct CREDUI_INFO
    {
        public int cbSize;
        public IntPtr hwndParent;
        public string pszMessageText;
        public string pszCaptionText;
        public IntPtr hbmBanner;
    }
}
