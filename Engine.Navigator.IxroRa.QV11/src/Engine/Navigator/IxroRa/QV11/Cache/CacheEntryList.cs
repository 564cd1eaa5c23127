/*
 * List type that XmlSerializer reads and writes as the whole cache index.
 */
using System.Collections.Generic;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    public class CacheEntryList : List<CacheEntry>
    {
    }
}
