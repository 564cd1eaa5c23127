/*
 * Maps each of the three ColumnType values handled here onto the DataType member of the same name.
 */
using System;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Engine.Messages;

namespace Engine.Reporting.Legacy 
{
    internal static class ColumnTypeExtensions
    {
        public static DataType ToDataType(this ColumnType @this)
        {
            switch (@this)
            {
                case ColumnType.Dimension:
                    return DataType.Dimension;
                case ColumnType.Measure:
                    return DataType.Measure;
                case ColumnType.MasterMeasure:
                    return DataType.MasterMeasure;
                default:
                    // Any other ColumnType value, including one outside the enum's declared
                    // members, fails with InvalidCastException rather than falling back to a
                    // default.
                    throw new InvalidCastException("Unsupported type");
            }
        }    
    }
}
