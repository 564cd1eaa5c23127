/*
 * Exception that commands throw, after logging the same message, when a step cannot proceed.
 */
using System;

namespace Garvovex.JaldaRex.Manager.Commands
{
    public class InstallationException : Exception
    {
        public InstallationException(string message)
            : base(message)
        {
            
        }
    }
}
