/*
 * Exposes an IArrayOfChartDimensionDataDef, which is read only through Count and an indexer,
 * either as a lazy sequential sequence or as a PLINQ query over its index range.
 */
using System.Collections.Generic;
using System.Linq;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
	internal static class ArrayOfChartDimensionDataDefExtensions
	{
		public static IEnumerable<IChartDimensionDataDef> AsEnumerable(this IArrayOfChartDimensionDataDef @this)
		{
			return GetEnumerable(@this);
		}

		public static ParallelQuery<IChartDimensionDataDef> AsParallel(this IArrayOfChartDimensionDataDef @this)
		{
			return ParallelEnumerable.Range(0, @this.Count).Select(i => @this[i]);
		}

		private static IEnumerable<IChartDimensionDataDef> GetEnumerable(IArrayOfChartDimensionDataDef @this)
		{
			// Count is read once, when enumeration starts, so the loop bound stays fixed for that
			// pass.
			for (int i = 0, l = @this.Count; i < l; ++i)
				yield return @this[i];
		}
	}
}
