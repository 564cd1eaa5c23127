/*
 * Flags for export output options, one bit each, so a format can enable several at once.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    [Flags]
    public enum OutputSettings
    {
        None = 0,

        Coloration = 1 << 0,

        Compression = 1 << 1,

        CustomPages = 1 << 2,
        
        DelimitationCharacter = 1 << 3,

        Encryption = 1 << 4,

        EncryptionWrite = 1 << 5,

        Multipaging = 1 << 6
    }
}
