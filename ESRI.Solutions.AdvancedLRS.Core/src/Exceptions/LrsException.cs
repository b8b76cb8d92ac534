/*
 * Serves as the COM-visible base of the LRS exception types and adds only convenience constructors
 * to Exception. The format overloads run string.Format on the caller's arguments before the base
 * call, so a malformed format throws FormatException while the exception is being built. The
 * protected constructor restores the exception during deserialization.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core.Exceptions
{
    [Serializable]
    [ComVisible(true)]
    public class LrsException : Exception
    {
        public LrsException()
        {
        }

        public LrsException(string message) : base(message)
        {
        }

        public LrsException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        public LrsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The format arguments come after innerException because a params parameter must be last.
        /// </summary>
        public LrsException(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        }

        protected LrsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
