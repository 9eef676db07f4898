// Stand-in for the PowerShell engine (System.Management.Automation): error records and the
// exceptions the engine throws (RuntimeException and its subclasses).

using System.Runtime.Serialization;

namespace System.Management.Automation
{
    /// <summary>The category of an error, as in PowerShell.</summary>
    public enum ErrorCategory
    {
        NotSpecified = 0,
        OpenError = 1,
        CloseError = 2,
        DeviceError = 3,
        DeadlockDetected = 4,
        InvalidArgument = 5,
        InvalidData = 6,
        InvalidOperation = 7,
        InvalidResult = 8,
        InvalidType = 9,
        MetadataError = 10,
        NotImplemented = 11,
        NotInstalled = 12,
        ObjectNotFound = 13,
        OperationStopped = 14,
        OperationTimeout = 15,
        SyntaxError = 16,
        ParserError = 17,
        PermissionDenied = 18,
        ResourceBusy = 19,
        ResourceExists = 20,
        ResourceUnavailable = 21,
        ReadError = 22,
        WriteError = 23,
        FromStdErr = 24,
        SecurityError = 25,
        ProtocolError = 26,
        ConnectionError = 27,
        AuthenticationError = 28,
        LimitsExceeded = 29,
        QuotaExceeded = 30,
        NotEnabled = 31,
    }

    /// <summary>The category and related information of an ErrorRecord.</summary>
    [Serializable]
    public class ErrorCategoryInfo
    {
        private readonly ErrorRecord _record;

        internal ErrorCategoryInfo(ErrorRecord record)
        {
            _record = record;
        }

        public ErrorCategory Category
        {
            get { return _record.Category; }
        }

        public string Reason
        {
            get { return _record.Exception != null ? _record.Exception.GetType().Name : string.Empty; }
        }

        public string TargetName
        {
            get { return _record.TargetObject != null ? _record.TargetObject.ToString() : string.Empty; }
        }

        public string TargetType
        {
            get { return _record.TargetObject != null ? _record.TargetObject.GetType().Name : string.Empty; }
        }

        /// <summary>
        /// In this stub Activity is a plain property that stays null unless something sets it. In
        /// PowerShell the getter falls back to the name of the command in the record's
        /// InvocationInfo. Here ToString therefore shows an empty activity for records that nothing
        /// has set.
        /// </summary>
        public string Activity { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: ({1}:{2}) [{3}], {4}", Category, TargetName, TargetType, Activity, Reason);
        }
    }

    /// <summary>A replacement message for an error record.</summary>
    [Serializable]
    public class ErrorDetails
    {
        public ErrorDetails(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }

        public string RecommendedAction { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }

    /// <summary>Describes one error: the exception, an id, a category and the object it concerns.</summary>
    [Serializable]
    public class ErrorRecord : ISerializable
    {
        private ErrorCategoryInfo _categoryInfo;

        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            Exception = exception;
            FullyQualifiedErrorId = errorId ?? string.Empty;
            Category = errorCategory;
            TargetObject = targetObject;
        }

        public ErrorRecord(ErrorRecord errorRecord, Exception replaceParentContainsErrorRecordException)
        {
            if (errorRecord == null)
            {
                throw new ArgumentNullException("errorRecord");
            }

            Exception = replaceParentContainsErrorRecordException ?? errorRecord.Exception;
            FullyQualifiedErrorId = errorRecord.FullyQualifiedErrorId;
            Category = errorRecord.Category;
            TargetObject = errorRecord.TargetObject;
            InvocationInfo = errorRecord.InvocationInfo;
            ErrorDetails = errorRecord.ErrorDetails;
        }

        protected ErrorRecord(SerializationInfo info, StreamingContext context)
        {
            Exception = (Exception)info.GetValue("Exception", typeof(Exception));
            FullyQualifiedErrorId = info.GetString("FullyQualifiedErrorId");
            Category = (ErrorCategory)info.GetInt32("Category");
            TargetObject = info.GetValue("TargetObject", typeof(object));
            InvocationInfo = (InvocationInfo)info.GetValue("InvocationInfo", typeof(InvocationInfo));
            ErrorDetails = (ErrorDetails)info.GetValue("ErrorDetails", typeof(ErrorDetails));
        }

        public Exception Exception { get; private set; }

        public string FullyQualifiedErrorId { get; private set; }

        public object TargetObject { get; private set; }

        public ErrorCategoryInfo CategoryInfo
        {
            get { return _categoryInfo ?? (_categoryInfo = new ErrorCategoryInfo(this)); }
        }

        public ErrorDetails ErrorDetails { get; set; }

        /// <summary>Where in the script the error happened; null when it is not known.</summary>
        public InvocationInfo InvocationInfo { get; internal set; }

        internal ErrorCategory Category { get; private set; }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Exception", Exception);
            info.AddValue("FullyQualifiedErrorId", FullyQualifiedErrorId);
            info.AddValue("Category", (int)Category);
            object target = TargetObject;
            if (target != null && !target.GetType().IsSerializable)
            {
                target = target.ToString();
            }

            info.AddValue("TargetObject", target);
            info.AddValue("InvocationInfo", InvocationInfo);
            info.AddValue("ErrorDetails", ErrorDetails);
        }

        public override string ToString()
        {
            if (ErrorDetails != null && !string.IsNullOrEmpty(ErrorDetails.Message))
            {
                return ErrorDetails.Message;
            }

            // When the exception's Message is empty, this stub returns that empty string.
            // PowerShell instead falls back to the exception's own ToString(), so an error whose
            // message is blank prints as empty text here.
            return Exception != null ? Exception.Message : base.ToString();
        }
    }

    /// <summary>Implemented by exceptions that carry an ErrorRecord.</summary>
    public interface IContainsErrorRecord
    {
        ErrorRecord ErrorRecord { get; }
    }

    /// <summary>
    /// The base of the engine's errors. Its ErrorRecord tells where in the script it happened
    /// (ErrorRecord.InvocationInfo.PositionMessage).
    /// </summary>
    [Serializable]
    public class RuntimeException : SystemException, IContainsErrorRecord
    {
        private ErrorRecord _errorRecord;
        private string _errorId = "RuntimeException";
        private ErrorCategory _category = ErrorCategory.NotSpecified;
        private object _targetObject;

        public RuntimeException()
        {
        }

        public RuntimeException(string message)
            : base(message)
        {
        }

        public RuntimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public RuntimeException(string message, Exception innerException, ErrorRecord errorRecord)
            : base(message, innerException)
        {
            _errorRecord = errorRecord;
        }

        protected RuntimeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _errorId = info.GetString("ErrorId");
            _category = (ErrorCategory)info.GetInt32("ErrorCategory");
            _errorRecord = (ErrorRecord)info.GetValue("ErrorRecordData", typeof(ErrorRecord));
            WasThrownFromThrowStatement = info.GetBoolean("WasThrownFromThrowStatement");
        }

        /// <summary>
        /// The error record; built on first use from this exception (or its inner exception) when
        /// none was given.
        /// </summary>
        public virtual ErrorRecord ErrorRecord
        {
            get
            {
                if (_errorRecord == null)
                {
                    // In this stub the record built here holds this exception itself as
                    // ErrorRecord.Exception. In PowerShell the lazily built record wraps it in a
                    // ParentContainsErrorRecordException, which keeps the exception from referring
                    // back to its own record. Code that checks the record's Exception by type or
                    // identity can therefore behave differently here than with the real engine.
                    _errorRecord = new ErrorRecord(this, _errorId, _category, _targetObject);
                }

                return _errorRecord;
            }
        }

        /// <summary>True when the script's throw statement raised it.</summary>
        public bool WasThrownFromThrowStatement { get; set; }

        internal void SetErrorId(string errorId)
        {
            _errorId = errorId;
        }

        internal void SetErrorCategory(ErrorCategory category)
        {
            _category = category;
        }

        internal void SetTargetObject(object target)
        {
            _targetObject = target;
        }

        internal void SetErrorRecord(ErrorRecord record)
        {
            _errorRecord = record;
        }

        internal bool HasErrorRecord
        {
            get { return _errorRecord != null; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorId", _errorId);
            info.AddValue("ErrorCategory", (int)_category);
            info.AddValue("ErrorRecordData", _errorRecord);
            info.AddValue("WasThrownFromThrowStatement", WasThrownFromThrowStatement);
        }
    }

    /// <summary>A cmdlet threw: InnerException is what it threw.</summary>
    [Serializable]
    public class CmdletInvocationException : RuntimeException
    {
        public CmdletInvocationException()
        {
        }

        public CmdletInvocationException(string message)
            : base(message)
        {
        }

        public CmdletInvocationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public CmdletInvocationException(ErrorRecord errorRecord)
            : base(errorRecord == null ? string.Empty : errorRecord.ToString(), errorRecord == null ? null : errorRecord.Exception, errorRecord)
        {
        }

        protected CmdletInvocationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>A cmdlet called ThrowTerminatingError.</summary>
    [Serializable]
    public class CmdletProviderInvocationException : CmdletInvocationException
    {
        public CmdletProviderInvocationException()
        {
        }

        public CmdletProviderInvocationException(string message)
            : base(message)
        {
        }

        public CmdletProviderInvocationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CmdletProviderInvocationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>A .NET method called from a script threw: InnerException is what it threw.</summary>
    [Serializable]
    public class MethodException : RuntimeException
    {
        public MethodException()
        {
        }

        public MethodException(string message)
            : base(message)
        {
        }

        public MethodException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MethodException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>A .NET method called from a script threw: InnerException is what it threw.</summary>
    [Serializable]
    public class MethodInvocationException : MethodException
    {
        public MethodInvocationException()
        {
        }

        public MethodInvocationException(string message)
            : base(message)
        {
        }

        public MethodInvocationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MethodInvocationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>Reading or writing a property of a .NET object failed.</summary>
    [Serializable]
    public class ExtendedTypeSystemException : RuntimeException
    {
        public ExtendedTypeSystemException()
        {
        }

        public ExtendedTypeSystemException(string message)
            : base(message)
        {
        }

        public ExtendedTypeSystemException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ExtendedTypeSystemException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>Setting a property of a .NET object failed: InnerException is what the setter threw.</summary>
    [Serializable]
    public class SetValueInvocationException : ExtendedTypeSystemException
    {
        public SetValueInvocationException()
        {
        }

        public SetValueInvocationException(string message)
            : base(message)
        {
        }

        public SetValueInvocationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SetValueInvocationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>Reading a property of a .NET object failed: InnerException is what the getter threw.</summary>
    [Serializable]
    public class GetValueInvocationException : ExtendedTypeSystemException
    {
        public GetValueInvocationException()
        {
        }

        public GetValueInvocationException(string message)
            : base(message)
        {
        }

        public GetValueInvocationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected GetValueInvocationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>A value could not be converted to the type needed.</summary>
    [Serializable]
    public class PSInvalidCastException : InvalidCastException, IContainsErrorRecord
    {
        private ErrorRecord _errorRecord;

        public PSInvalidCastException()
        {
        }

        public PSInvalidCastException(string message)
            : base(message)
        {
        }

        public PSInvalidCastException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PSInvalidCastException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ErrorRecord ErrorRecord
        {
            get { return _errorRecord ?? (_errorRecord = new ErrorRecord(this, "InvalidCastException", ErrorCategory.InvalidArgument, null)); }
        }
    }

    /// <summary>The script text could not be parsed.</summary>
    [Serializable]
    public class ParseException : RuntimeException
    {
        public ParseException()
        {
        }

        public ParseException(string message)
            : base(message)
        {
        }

        public ParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ParseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>Script text ended where more was expected.</summary>
    [Serializable]
    public class IncompleteParseException : ParseException
    {
        public IncompleteParseException()
        {
        }

        public IncompleteParseException(string message)
            : base(message)
        {
        }

        public IncompleteParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected IncompleteParseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>A command name that is neither a cmdlet, a built-in command nor a script file.</summary>
    [Serializable]
    public class CommandNotFoundException : RuntimeException
    {
        public CommandNotFoundException()
        {
        }

        public CommandNotFoundException(string message)
            : base(message)
        {
        }

        public CommandNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CommandNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string CommandName { get; set; }
    }

    /// <summary>The arguments of a command could not be bound to its parameters.</summary>
    [Serializable]
    public class ParameterBindingException : RuntimeException
    {
        public ParameterBindingException()
        {
        }

        public ParameterBindingException(string message)
            : base(message)
        {
        }

        public ParameterBindingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ParameterBindingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string ParameterName { get; internal set; }
    }

    /// <summary>A parameter value failed a Validate* attribute.</summary>
    [Serializable]
    public class ValidationMetadataException : RuntimeException
    {
        public ValidationMetadataException()
        {
        }

        public ValidationMetadataException(string message)
            : base(message)
        {
        }

        public ValidationMetadataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ValidationMetadataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>The pipeline was stopped (Pipeline.Stop or a terminated script).</summary>
    [Serializable]
    public class PipelineStoppedException : RuntimeException
    {
        /// <summary>
        /// In this stub the default constructor only sets the message and keeps the base defaults:
        /// error id "RuntimeException" and category NotSpecified. PowerShell's default constructor
        /// also sets the error id to "PipelineStopped" and the category to OperationStopped, so
        /// records built from this exception differ in those two fields.
        /// </summary>
        public PipelineStoppedException()
            : base("The pipeline has been stopped.")
        {
        }

        public PipelineStoppedException(string message)
            : base(message)
        {
        }

        public PipelineStoppedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PipelineStoppedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>An operation that is not valid in the engine's current state.</summary>
    [Serializable]
    public class PSInvalidOperationException : InvalidOperationException, IContainsErrorRecord
    {
        private ErrorRecord _errorRecord;

        public PSInvalidOperationException()
        {
        }

        public PSInvalidOperationException(string message)
            : base(message)
        {
        }

        public PSInvalidOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PSInvalidOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ErrorRecord ErrorRecord
        {
            get { return _errorRecord ?? (_errorRecord = new ErrorRecord(this, "InvalidOperation", ErrorCategory.InvalidOperation, null)); }
        }
    }

    /// <summary>An argument that is not valid (for example an unknown snap-in name).</summary>
    [Serializable]
    public class PSArgumentException : ArgumentException, IContainsErrorRecord
    {
        private ErrorRecord _errorRecord;

        public PSArgumentException()
        {
        }

        public PSArgumentException(string message)
            : base(message)
        {
        }

        public PSArgumentException(string message, string paramName)
            : base(message, paramName)
        {
        }

        public PSArgumentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected PSArgumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ErrorRecord ErrorRecord
        {
            get { return _errorRecord ?? (_errorRecord = new ErrorRecord(this, "Argument", ErrorCategory.InvalidArgument, null)); }
        }
    }
}
