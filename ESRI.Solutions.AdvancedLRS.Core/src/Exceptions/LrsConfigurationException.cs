/*
 * Marks configuration errors as a separate kind of LrsException. It has one constructor for each
 * LrsException constructor, and each passes its arguments straight to the base. It adds no state
 * of its own, so catching LrsException also catches it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core.Exceptions
{
    [Serializable]
    [ComVisible(true)]
    public class LrsConfigurationException : LrsException
    {
        public LrsConfigurationException()
        {
        }

        public LrsConfigurationException(string message) : base(message)
        {
        }

        /// <summary>
        /// string.Format runs before the base call, so a malformed format or too few args throws
        /// FormatException instead of this exception.
        /// </summary>
        public LrsConfigurationException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        public LrsConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public LrsConfigurationException(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        }

        protected LrsConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

    }
}
