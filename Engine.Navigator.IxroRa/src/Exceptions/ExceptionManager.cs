/*
 * Builds exceptions for connection string and license failures without throwing them, so callers
 * write throw with one of these calls and the message text lives in one place. Bad or missing
 * parameters become ArgumentException with ParamName set. Unsupported connection kinds and
 * password encryption become NotSupportedException, and license failures become
 * InvalidIxroRaLicenseException.
 */
using System;

namespace Engine.Navigator.IxroRa.Exceptions
{
    internal static class ExceptionManager
    {
        /// <summary>
        /// For parameterName "Port" and value "abc", the message reads "Invalid connection string
        /// parameter Port: abc", and ArgumentException's Message also reports the ParamName.
        /// </summary>
        public static ArgumentException InvalidConnectionStringParameter(string parameterName, string parameterValue)
        {
            return new ArgumentException(
                string.Format("Invalid connection string parameter {0}: {1}", parameterName, parameterValue),
                parameterName);
        }

        public static ArgumentException MissingConnectionStringParameter(string parameterName)
        {
            return new ArgumentException(
                string.Format("Missing connection string parameter {0}", parameterName),
                parameterName);
        }

        public static NotSupportedException ConnectionStringIsNotClusterIxroRaConnection()
        {
            return new NotSupportedException("ConnectionString does not represent a cluster IxroRa connection");
        }

        public static NotSupportedException ConnectionStringIsNotServerIxroRaConnection()
        {
            return new NotSupportedException("ConnectionString does not represent a server IxroRa connection");
        }


        public static NotSupportedException ConnectionStringIsNotIxroRaConnection()
        {
            return new NotSupportedException("ConnectionString does not represent a IxroRa connection");
        }

        public static NotSupportedException ConnectionStringPasswordEncryptDecryptNotSupproted()
        {
            return new NotSupportedException("ConnectionString does not support encryption and decryption of password");
        }

        public static InvalidIxroRaLicenseException LicenseExpired()
        {
            return new InvalidIxroRaLicenseException("IxroRa license expired");
        }

        public static InvalidIxroRaLicenseException LicenseNotInstalled()
        {
            return new InvalidIxroRaLicenseException("IxroRa not licensed");
        }
    }
}
