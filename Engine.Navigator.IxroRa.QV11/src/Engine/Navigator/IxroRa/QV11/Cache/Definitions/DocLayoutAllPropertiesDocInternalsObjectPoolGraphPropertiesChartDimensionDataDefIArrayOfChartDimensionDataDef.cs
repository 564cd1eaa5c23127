/*
 * Exposes cached chart dimension definitions through the array interface, pairing the concrete
 * element type with its interface type via the generic base.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System;

    internal class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefIArrayOfChartDimensionDataDef
        : CacheArrayOf<DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDef, Garvovex.IxroRa11.IChartDimensionDataDef>, Garvovex.IxroRa11.IArrayOfChartDimensionDataDef
    {
        /// <summary>
        /// Every call throws NotSupportedException, so callers cannot fill this array by copying
        /// from another.
        /// </summary>
        public void CopyFrom (Garvovex.IxroRa11.IArrayOfChartDimensionDataDef _From)
        {
            throw new NotSupportedException();
        }
    }
}
