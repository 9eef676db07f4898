// Stand-in for the PowerShell engine (System.Management.Automation): the value types scripts and
// cmdlets exchange (PSObject, PSCredential, SwitchParameter, ProgressRecord).

using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;

namespace System.Management.Automation
{
    /// <summary>Wraps an object the engine hands around; BaseObject is the wrapped object.</summary>
    [Serializable]
    public class PSObject : IFormattable, IComparable
    {
        private readonly object _baseObject;

        public PSObject()
        {
            _baseObject = null;
        }

        public PSObject(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            PSObject inner = obj as PSObject;
            _baseObject = inner != null ? inner.BaseObject : obj;
        }

        /// <summary>The wrapped object (this PSObject itself when it wraps nothing).</summary>
        public object BaseObject
        {
            // In this stub, a PSObject built with no argument reports itself as its base object.
            // PowerShell's parameterless PSObject wraps a PSCustomObject, and BaseObject returns
            // that, so code that tests BaseObject's type sees PSObject here instead.
            get { return _baseObject ?? this; }
        }

        /// <summary>Same as BaseObject: the engine keeps no adapted members.</summary>
        public object ImmediateBaseObject
        {
            get { return BaseObject; }
        }

        /// <summary>Wraps obj unless it already is a PSObject.</summary>
        public static PSObject AsPSObject(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return obj as PSObject ?? new PSObject(obj);
        }

        public static implicit operator PSObject(int valueToConvert)
        {
            return new PSObject(valueToConvert);
        }

        public static implicit operator PSObject(string valueToConvert)
        {
            return new PSObject(valueToConvert);
        }

        public static implicit operator PSObject(bool valueToConvert)
        {
            return new PSObject(valueToConvert);
        }

        public static implicit operator PSObject(Collections.Hashtable valueToConvert)
        {
            return new PSObject(valueToConvert);
        }

        public static implicit operator PSObject(double valueToConvert)
        {
            return new PSObject(valueToConvert);
        }

        public static implicit operator PSObject(PSObject[] valueToConvert)
        {
            return new PSObject(valueToConvert);
        }

        /// <summary>The object inside a PSObject (recursively); any other value as it is.</summary>
        internal static object Unwrap(object value)
        {
            PSObject ps = value as PSObject;
            while (ps != null)
            {
                if (ps._baseObject == null)
                {
                    return ps;
                }

                value = ps._baseObject;
                ps = value as PSObject;
            }

            return value;
        }

        public PSObject Copy()
        {
            // This stub's Copy only wraps the same base object again, so a mutable base object is
            // shared by the original and the copy. PowerShell's Copy clones a base object that
            // implements ICloneable and copies a value-type one.
            return _baseObject == null ? new PSObject() : new PSObject(_baseObject);
        }

        public override string ToString()
        {
            if (_baseObject == null)
            {
                return string.Empty;
            }

            return LanguagePrimitives.ConvertTo<string>(_baseObject);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            IFormattable f = _baseObject as IFormattable;
            return f != null ? f.ToString(format, formatProvider) : ToString();
        }

        public override bool Equals(object obj)
        {
            return LanguagePrimitives.Equals(this, obj);
        }

        public override int GetHashCode()
        {
            return _baseObject == null ? 0 : _baseObject.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            return LanguagePrimitives.Compare(this, obj);
        }
    }

    /// <summary>A user name with a password kept in a SecureString.</summary>
    [Serializable]
    public sealed class PSCredential
    {
        private readonly string _userName;
        private readonly SecureString _password;

        public PSCredential(string userName, SecureString password)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new PSArgumentException("The user name cannot be null or empty.", "userName");
            }

            if (password == null)
            {
                throw new PSArgumentNullException("password");
            }

            _userName = userName;
            _password = password;
        }

        public PSCredential(PSObject pso)
        {
            if (pso == null)
            {
                throw new PSArgumentNullException("pso");
            }

            PSCredential other = pso.BaseObject as PSCredential;
            if (other == null)
            {
                throw new PSArgumentException("The object is not a credential.", "pso");
            }

            _userName = other._userName;
            _password = other._password;
        }

        /// <summary>A credential with no user name and no password.</summary>
        public static PSCredential Empty
        {
            // This stub builds a new credential on every read, so two reads of Empty are different
            // references. PowerShell returns one shared empty instance, so reference comparisons
            // against Empty give different results here.
            get { return new PSCredential(); }
        }

        private PSCredential()
        {
            _userName = null;
            _password = null;
        }

        public string UserName
        {
            get { return _userName; }
        }

        public SecureString Password
        {
            get { return _password; }
        }

        /// <summary>The credential as a NetworkCredential, with the domain split off "domain\user".</summary>
        public NetworkCredential GetNetworkCredential()
        {
            if (_userName == null)
            {
                return null;
            }

            string user = _userName;
            string domain = string.Empty;
            int slash = user.IndexOf('\\');
            if (slash > 0)
            {
                domain = user.Substring(0, slash);
                user = user.Substring(slash + 1);
            }
            else
            {
                int at = user.IndexOf('@');
                if (at > 0 && user.IndexOf('@', at + 1) < 0)
                {
                    // user@domain: NetworkCredential takes it as the user name.
                }
            }

            return new NetworkCredential(user, ToPlainText(_password), domain);
        }

        public static explicit operator NetworkCredential(PSCredential credential)
        {
            if (credential == null)
            {
                throw new PSArgumentNullException("credential");
            }

            return credential.GetNetworkCredential();
        }

        private static string ToPlainText(SecureString secure)
        {
            if (secure == null)
            {
                return null;
            }

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }
        }
    }

    /// <summary>The kinds of credential a host may ask for.</summary>
    [Flags]
    public enum PSCredentialTypes
    {
        Generic = 1,
        Domain = 2,
        Default = Generic | Domain,
    }

    /// <summary>How a host should show a credential prompt.</summary>
    [Flags]
    public enum PSCredentialUIOptions
    {
        None = 0,
        ValidateUserNameSyntax = 1,
        AlwaysPrompt = 2,
        ReadOnlyUserName = 3,
        Default = ValidateUserNameSyntax,
    }

    /// <summary>A null argument (the PowerShell flavour of ArgumentNullException).</summary>
    [Serializable]
    public class PSArgumentNullException : ArgumentNullException, IContainsErrorRecord
    {
        private ErrorRecord _errorRecord;

        public PSArgumentNullException()
        {
        }

        public PSArgumentNullException(string paramName)
            : base(paramName)
        {
        }

        public PSArgumentNullException(string paramName, string message)
            : base(paramName, message)
        {
        }

        public PSArgumentNullException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PSArgumentNullException(Runtime.Serialization.SerializationInfo info, Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public ErrorRecord ErrorRecord
        {
            get { return _errorRecord ?? (_errorRecord = new ErrorRecord(this, "ArgumentNull", ErrorCategory.InvalidArgument, null)); }
        }
    }

    /// <summary>
    /// The type of a switch parameter (-Name with no value): present or not. Converts to and from
    /// bool.
    /// </summary>
    public struct SwitchParameter
    {
        private readonly bool _isPresent;

        public SwitchParameter(bool isPresent)
        {
            _isPresent = isPresent;
        }

        public bool IsPresent
        {
            get { return _isPresent; }
        }

        /// <summary>A switch that is present.</summary>
        public static SwitchParameter Present
        {
            get { return new SwitchParameter(true); }
        }

        public bool ToBool()
        {
            return _isPresent;
        }

        public static implicit operator bool(SwitchParameter switchParameter)
        {
            return switchParameter._isPresent;
        }

        public static implicit operator SwitchParameter(bool value)
        {
            return new SwitchParameter(value);
        }

        public static bool operator ==(SwitchParameter first, SwitchParameter second)
        {
            return first._isPresent == second._isPresent;
        }

        public static bool operator !=(SwitchParameter first, SwitchParameter second)
        {
            return first._isPresent != second._isPresent;
        }

        public static bool operator ==(SwitchParameter first, bool second)
        {
            return first._isPresent == second;
        }

        public static bool operator !=(SwitchParameter first, bool second)
        {
            return first._isPresent != second;
        }

        public static bool operator ==(bool first, SwitchParameter second)
        {
            return first == second._isPresent;
        }

        public static bool operator !=(bool first, SwitchParameter second)
        {
            return first != second._isPresent;
        }

        public override bool Equals(object obj)
        {
            if (obj is bool)
            {
                return _isPresent == (bool)obj;
            }

            if (obj is SwitchParameter)
            {
                return _isPresent == ((SwitchParameter)obj)._isPresent;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return _isPresent.GetHashCode();
        }

        public override string ToString()
        {
            return _isPresent.ToString();
        }
    }

    /// <summary>Whether a progress record reports work going on or work finished.</summary>
    public enum ProgressRecordType
    {
        Processing = 0,
        Completed = 1,
    }

    /// <summary>The state of an activity, written with Cmdlet.WriteProgress.</summary>
    [Serializable]
    public class ProgressRecord
    {
        private int _id;
        private int _parentId = -1;
        private string _activity;
        private string _status;
        private string _currentOperation;
        private int _percent = -1;
        private int _secondsLeft = -1;
        private ProgressRecordType _type = ProgressRecordType.Processing;

        public ProgressRecord(int activityId, string activity, string statusDescription)
        {
            if (activityId < 0)
            {
                throw new ArgumentOutOfRangeException("activityId", activityId, "The activity id must not be negative.");
            }

            _id = activityId;
            _activity = NotEmpty(activity, "activity", "activity");
            _status = NotEmpty(statusDescription, "status description", "statusDescription");
        }

        private static string NotEmpty(string value, string what, string paramName)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("The " + what + " cannot be null or empty.", paramName);
            }

            return value;
        }

        public int ActivityId
        {
            get { return _id; }
        }

        public int ParentActivityId
        {
            get { return _parentId; }
            set
            {
                if (value == ActivityId)
                {
                    throw new ArgumentException("An activity cannot be its own parent.", "value");
                }

                _parentId = value;
            }
        }

        public string Activity
        {
            get { return _activity; }
            set { _activity = NotEmpty(value, "activity", "value"); }
        }

        public string StatusDescription
        {
            get { return _status; }
            set { _status = NotEmpty(value, "status description", "value"); }
        }

        public string CurrentOperation
        {
            get { return _currentOperation; }
            set { _currentOperation = value; }
        }

        /// <summary>0 to 100, or -1 (the default) when not known. Values above 100 are refused.</summary>
        public int PercentComplete
        {
            get { return _percent; }
            set
            {
                if (value > 100)
                {
                    throw new ArgumentOutOfRangeException("value", value, "The percent complete cannot be more than 100.");
                }

                _percent = value;
            }
        }

        public int SecondsRemaining
        {
            get { return _secondsLeft; }
            set { _secondsLeft = value; }
        }

        public ProgressRecordType RecordType
        {
            get { return _type; }
            set { _type = value; }
        }

        public override string ToString()
        {
            return string.Format(
                CultureInfo.CurrentCulture,
                "parent = {0} id = {1} act = {2} stat = {3} cur = {4} pct = {5} sec = {6} type = {7}",
                _parentId, _id, _activity, _status, _currentOperation, _percent, _secondsLeft, _type);
        }
    }
}
