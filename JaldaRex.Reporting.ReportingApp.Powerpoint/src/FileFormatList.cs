/*
 * Keeps the registered file formats both in insertion order and keyed by extension, so callers can
 * fetch one by position or by extension text.
 */
using JaldaRex.Reporting.Interfaces;
using System.Collections.Generic;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
    sealed class FileFormatList : JaldaRex.Reporting.Interfaces.IFileFormatList
    {
        public int Count
        {
            get
            {
                return elements.Count;
            }
        }
        public IFileFormat this[object IndexOrExtension]
        {
            get
            {
                // A string key looks up the extension and yields null when none matches. Any other
                // key is cast to int and indexes the list, so a non-int key throws.
                if (IndexOrExtension is string)
                {
                    IFileFormat res;
                    if (ids.TryGetValue((string)IndexOrExtension, out res))
                        return res;
                    else
                        return null;
                }
                else
                    return elements[(int)IndexOrExtension];
            }
        }
        private List<IFileFormat> elements = new List<IFileFormat>();
        private Dictionary<string, IFileFormat> ids = new Dictionary<string, IFileFormat>();

        public void Add(IFileFormat format)
        {
            elements.Add(format);
            // Adding a second format with the same extension keeps both in the list, but the
            // dictionary then returns only the newer one. Count counts the list.
            ids[format.Extension] = format;
        }
    }
}
