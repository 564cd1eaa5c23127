/*
 * Wraps a group's FieldDefEx array so it can be returned as IArrayOfFieldDefEx.
 * IGroupProperties.FieldDefs builds a new wrapper on every read, setting Elements to that array.
 */
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    internal class DocLayoutAllPropertiesGroupPropertiesFieldDefExIArrayOfFieldDefEx : CacheArrayOf<DocLayoutAllPropertiesGroupPropertiesFieldDefEx, IFieldDefEx>, IArrayOfFieldDefEx
    {
        #region IArrayOfFieldDefEx

        #region Methods

        public void CopyFrom(IArrayOfFieldDefEx _From)
        {
            throw new System.NotImplementedException();
        }

        #endregion // Methods

        #endregion // IArrayOfFieldDefEx
    }
}
