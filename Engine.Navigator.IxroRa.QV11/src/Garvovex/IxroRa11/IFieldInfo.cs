/*
 * Read-only description of a field: its name, a numeric flag, source table names and tags.
 */
#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    internal interface IFieldInfo
    {
        string Name { get; }

        bool IsNumeric { get; }

        string[] SrcTables { get; }

        string[] Tags { get; }
    }
}
