/*
 * A ServiceException that also carries an integer Max, which defaults to 0.
 */
using System;
using Garvovex.Reporting.Engine.Messages;

namespace Garvovex.JaldaRex.Repo.Service
{
    /// <summary>
    /// Repository Services exceptions
    /// </summary>
    public class LicenseServiceException : ServiceException
    {
        /// <summary>
        /// Max is stored after the base constructor sets the message and code.
        /// </summary>
        public LicenseServiceException( String message, ServiceExceptionCode exceptionCode, Int32 max = 0 ) : base( message, exceptionCode )
        {
            Max = max;
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public Int32 Max { get; set; }
    }
}
