/*
 * Turns an ArgumentException raised while handling a connection into a ServiceException whose code
 * depends on the exception's ParamName. Every path in the method throws, so despite its
 * ServiceException return type it never returns a value.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Utils
{
    internal static class ConnectionExceptionManager
    {
        /// <summary>
        /// Names compared with ArgumentException.ParamName; only DocumentPath, Identity and
        /// ProxyUrl are matched below.
        /// </summary>
        private const string ParameterNavigator = "Navigator";
        private const string ParameterIdentity = "Identity";
        private const string ParamterDocumentPath = "DocumentPath";
        private const string ParameterUsername = "Username";
        private const string ParameterPassword = "Password";
        private const string ParameterEncryptedPassword = "EncryptedPassword";
        private const string ParamterProxyUrl = "ProxyUrl";
        private const string ParameterAppId = "AppId";

        public static ServiceException ConnectionException(ArgumentException e)
        {
            // A null exception still produces a ServiceException, with GenericError and no inner
            // exception.
            if (e == null)
                throw new ServiceException("Something went wrong", ServiceExceptionCode.GenericError);

            // Matching is an exact, case-sensitive string comparison. Any other name, including a
            // null ParamName, falls through to GenericError, with the original exception kept as
            // the inner exception.
            switch (e.ParamName)
            {
                case ParamterDocumentPath:
                    throw new ServiceException("Invalid document path", ServiceExceptionCode.InvalidConnectionDocumentPath, e);
                case ParameterIdentity:
                    throw new ServiceException("Invalid Identity", ServiceExceptionCode.InvalidConnectionIdentity, e);
                case ParamterProxyUrl:
                    throw new ServiceException("Invalid Identity", ServiceExceptionCode.InvalidSenseProxyUrl, e);
            }
            throw new ServiceException("Something went wrong", ServiceExceptionCode.GenericError, e);
        }
    }
}
