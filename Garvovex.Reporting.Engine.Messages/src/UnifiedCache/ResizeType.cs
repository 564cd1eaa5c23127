/*
 * Resize options as flags, so KeepAspectRatio can combine with Resize.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    [Flags]
    public enum ResizeType
    {
        None = 0,
        KeepAspectRatio = 1,
        Free = 2,
        Resize = 4
    }
}
