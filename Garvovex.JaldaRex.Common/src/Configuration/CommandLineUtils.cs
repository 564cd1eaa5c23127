/*
 * Strips surrounding spaces and double quotes from command-line option values.
 */
using System;
namespace Garvovex.JaldaRex.Common.Configuration
{
    public class CommandLineUtils
    {
        public static string Unquote(string value)
        {
            return value.Trim(' ','\"');
        }
    }
}
