// Stand-in for the PowerShell engine (System.Management.Automation): ActionPreference (what
// -ErrorAction, -WarningAction and the $...Preference variables ask for) and the exceptions
// about errors made terminating and missing items.

using System.Runtime.Serialization;

namespace System.Management.Automation
{
    /// <summary>What to do with an error, warning or message.</summary>
    public enum ActionPreference
    {
        SilentlyContinue = 0,
        Stop = 1,
        Continue = 2,
        Inquire = 3,
        Ignore = 4,
    }

    /// <summary>A non-terminating error stopped the command because its ErrorAction was Stop.</summary>
    [Serializable]
    public class ActionPreferenceStopException : RuntimeException
    {
        public ActionPreferenceStopException()
        {
        }

        public ActionPreferenceStopException(string message)
            : base(message)
        {
        }

        public ActionPreferenceStopException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ActionPreferenceStopException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>An error about an item of a drive (a file or folder).</summary>
    [Serializable]
    public class SessionStateException : RuntimeException
    {
        public SessionStateException()
        {
        }

        public SessionStateException(string message)
            : base(message)
        {
        }

        public SessionStateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SessionStateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>A path names no existing item.</summary>
    [Serializable]
    public class ItemNotFoundException : SessionStateException
    {
        public ItemNotFoundException()
        {
        }

        public ItemNotFoundException(string message)
            : base(message)
        {
        }

        public ItemNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ItemNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
