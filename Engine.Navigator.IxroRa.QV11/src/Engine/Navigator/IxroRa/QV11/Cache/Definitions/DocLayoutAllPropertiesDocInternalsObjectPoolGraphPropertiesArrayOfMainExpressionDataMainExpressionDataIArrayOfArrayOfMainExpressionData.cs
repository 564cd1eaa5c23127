/*
 * Exposes a cached two-level array of MainExpressionData elements through the
 * IArrayOfArrayOfMainExpressionData interface. Each inner row is handed to the single-level
 * wrapper class, so callers see nested interface arrays rather than raw element arrays.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using Garvovex.IxroRa11;

    /// <summary>
    /// Implementation of the IArrayOfArrayOfMainExpressionData interface for the
    /// DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionData array-of-array type
    /// </summary>
    internal class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataIArrayOfArrayOfMainExpressionData : CacheArrayOf<DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionData[], IArrayOfMainExpressionData>, IArrayOfArrayOfMainExpressionData {
        IArrayOfMainExpressionData IArrayOfArrayOfMainExpressionData.this[int Index] {
            get {
                // Every read builds a new single-level wrapper around the row at Index, so two
                // reads of the same index return distinct wrapper objects.
                return new DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataIArrayOfMainExpressionData() { Elements = Elements[Index] };
            }
        }


        public void CopyFrom(IArrayOfArrayOfMainExpressionData _From) {
            throw new System.NotImplementedException();
        }
    }
}
