/*
 * Signals a license failure; because it derives from ArgumentException, any handler that catches
 * ArgumentException also catches it.
 */
using System;
using System.Runtime.Serialization;

namespace Engine.Navigator.IxroRa.Exceptions
{
    public class InvalidIxroRaLicenseException : ArgumentException
    {
        public InvalidIxroRaLicenseException(string message)
            : base(message)

        {
        }

        /// <summary>
        /// Serialization constructor, which lets the exception be deserialized.
        /// </summary>
        protected InvalidIxroRaLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
