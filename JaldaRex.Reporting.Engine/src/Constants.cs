/*
 * Holds the output format extension that means printing; the engine compares formats against it so
 * that it can skip resolving an output file path.
 */
#region using directives

using JaldaRex.Reporting.Interfaces;

#endregion

namespace JaldaRex.Reporting.Engine
    {
    public static class Constants
        {
        #region Output formats

        public const string
            OutputFormatPrint = "print"
                                ;

        #endregion
        }
    }
