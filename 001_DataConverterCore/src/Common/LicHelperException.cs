/*
 * Declares an exception type whose constructors all forward to Exception, so it adds no state or
 * behaviour of its own and differs only by its type.
 */
using System;
using System.Runtime.Serialization;

namespace DataConverter.Core.Common
{
    public class LicHelperException : Exception
    {
        public LicHelperException()
        {
        }

        public LicHelperException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Used when deserializing through the runtime's serialization support; it restores the
        /// base message and inner exception from the stored info.
        /// </summary>
        protected LicHelperException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public LicHelperException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
