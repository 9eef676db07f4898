/*
 * Exception signalling that an expression is not constant, with a fixed default message and the
 * standard Exception constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace LormeVexServer.DataStorage.Dynamic
{
    [Serializable]
    public class NotConstantExpressionException : Exception
    {
        /// <summary>
        /// Supplies a fixed message, so callers throwing without text still get a readable
        /// explanation.
        /// </summary>
        public NotConstantExpressionException()
            : base("Only constant expressions are supported")
        { }

        public NotConstantExpressionException(string message)
            : base(message)
        { }

        public NotConstantExpressionException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Restores an instance from serialized data for the Serializable attribute above.
        /// </summary>
        protected NotConstantExpressionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
