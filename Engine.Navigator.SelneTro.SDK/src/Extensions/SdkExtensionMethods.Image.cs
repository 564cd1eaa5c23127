using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvovex.Engine;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Engine.Navigator.SelneTro.SDK.Extensions
{
    public static partial class SdkExtensionMethods
    {
        /// <summary>
        /// Renders the object at its size on the sheet, at 96 dpi and no zoom.
        /// </summary>
        public static Stream ExportToImage(this IGenericObject sheetObject, SenseApp app, Dictionary<string, object> propertyValues, KeepAspectRatioStrategy keepAspectRatioStrategy)
        {
            return sheetObject.ExportToImage(app, propertyValues, 0, 0, 96, 1.0, keepAspectRatioStrategy, FallbackStrategy.ReturnActualSizeRender);
        }

        /// <summary>
        /// An order is valid when it is a permutation of the positions 0..count-1.
        /// </summary>
        private static bool IsValidOrder(int count, int[] order)
        {
            return order.Length == count && order.OrderBy(i => i).SequenceEqual(Enumerable.Range(0, count));
        }
    }
}
