/*
 * Flags for the kinds of entity, one bit each, so a document or entity can report several kinds at
 * once by OR-ing them.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    [Flags]
    public enum EntityType
    {
        None = 0,

        Cell = 1 << 0,
        Column = 1 << 1,
        CustomLevel = 1 << 2,
        DirectExport = 1 << 3,
        Field = 1 << 4,
        Formula = 1 << 5,
        Image = 1 << 6,
        Level = 1 << 7,
        LevelField = 1 << 8,
        Table = 1 << 9,
        Title = 1 << 10,
        Variable = 1 << 11
    }
}
