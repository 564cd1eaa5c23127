using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    internal class DocLayoutAllPropertiesFieldPropertiesIArrayOfFieldDescription : CacheArrayOf<DocLayoutAllPropertiesFieldProperties, IFieldDescription>, IArrayOfFieldDescription
    {
    }
}
