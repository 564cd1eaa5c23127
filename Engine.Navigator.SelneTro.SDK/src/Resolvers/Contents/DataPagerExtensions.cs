/*
 * Lazily yields one data fetch task per step of a DataPager until every OutsideEdge flag is true,
 * optionally moving the pager's pages with a transform between steps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garvovex.Engine;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    public static class DataPagerExtensions
    {
        public static IEnumerable<Task<IEnumerable<NxDataPage>>> IteratePagesAsync(this DataPager dataPager, IEnumerable<NxPage> initialPages, System.Func<IEnumerable<NxPage>, IEnumerable<NxPage>> pageTransform)
        {
            // Because this is an iterator, the pages are set only when enumeration begins, not
            // when the method is called.
            dataPager.CurrentPages = initialPages.ToArray();
            if (pageTransform == null)
            {
                while (!dataPager.OutsideEdge.All(b => b))
                {
                    yield return dataPager.GetDataAsync();
                }
            }
            else
            {
                while (!dataPager.OutsideEdge.All(b => b))
                {
                    yield return dataPager.GetDataAsync();
                    // The move runs when the consumer asks for the next task, and it runs before
                    // OutsideEdge is checked again, so the transform drives when the loop ends.
                    dataPager.MoveCurrentPages(pageTransform);
                }
            }
        }
    }
}
