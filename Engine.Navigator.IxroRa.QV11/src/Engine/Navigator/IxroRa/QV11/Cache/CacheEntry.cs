/*
 * One cache index record: the normalized document name, the Guid that names its cache file, and
 * when that cache was generated.
 */
using System;
using System.Xml.Serialization;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    public class CacheEntry
    {
        public string Filename { get; set; }
        public Guid EntryID { get; set; }
        public DateTime CacheGeneratedOn { get; set; }
    }
}
