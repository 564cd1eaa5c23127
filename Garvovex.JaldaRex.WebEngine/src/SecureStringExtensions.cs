/*
 * Copies a string into a SecureString one character at a time.
 */
using System.Security;

namespace Garvovex.JaldaRex.WebEngine
{
    public static class SecureStringExtensions
    {
        /// <summary>A read-only SecureString holding the text; null stays null.</summary>
        public static SecureString ToSecureString(this string value)
        {
            if (value == null)
                return null;
            var secure = new SecureString();
            foreach (var c in value)
                secure.AppendChar(c);
            // Once the string is sealed, any later AppendChar call throws
            // InvalidOperationException.
            secure.MakeReadOnly();
            return secure;
        }
    }
}
