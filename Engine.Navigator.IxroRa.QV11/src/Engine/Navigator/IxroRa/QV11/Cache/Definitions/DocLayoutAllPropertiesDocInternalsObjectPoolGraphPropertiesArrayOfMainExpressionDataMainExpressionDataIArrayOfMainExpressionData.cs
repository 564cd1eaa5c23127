/*
 * Wraps a cached array of MainExpressionData elements as IArrayOfMainExpressionData. The base
 * CacheArrayOf class, typed with the element class and its interface, holds the Elements storage
 * that the two-level wrapper sets for each row.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using Garvovex.IxroRa11;

    /// <summary>
    /// Implementation of the IArrayOfMainExpressionData interface for the
    /// DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionData array-of type
    /// </summary>
    internal class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataIArrayOfMainExpressionData : CacheArrayOf<DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionData, IMainExpressionData>, IArrayOfMainExpressionData {
        public void CopyFrom(IArrayOfMainExpressionData _From) {
            throw new System.NotImplementedException();
        }
    }
}
