/*
 * A read-only list of file formats that can be reached by position or by extension. Both
 * constructors feed formats through Add, which fills an ordered list and an extension lookup side
 * by side. The indexer picks one of the two from the key's type.
 */
using System.Collections.Generic;
using System.Linq;
using Interfaces = JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Html.Commons
{
    internal sealed class HtmlFormatList : Interfaces.IFileFormatList
    {
        List<Interfaces.IFileFormat> elements = new List<Interfaces.IFileFormat>();
        /// <summary>
        /// Keyed by extension with the default comparer, so lookups must match case exactly. A
        /// repeated extension appears twice in elements, but ids keeps only the last one.
        /// </summary>
        Dictionary<string, Interfaces.IFileFormat> ids = new Dictionary<string, Interfaces.IFileFormat>();

        private void InitList(IEnumerable<Interfaces.IFileFormat> Formats)
        {
            foreach (Interfaces.IFileFormat format in Formats)
                Add(format);
        }

        public HtmlFormatList(IEnumerable<Interfaces.IFileFormat> Formats)
        {
            InitList(Formats);
        }

        public HtmlFormatList(IEnumerable<string> Extensions)
        {
            var FbxApp = new Interfaces.ReportingClass();
            // Each extension is resolved through a fresh ReportingClass, and extensions it returns
            // null for are dropped.
            InitList(Extensions.Select(e => ((Interfaces.IReporting)FbxApp).GetFileFormat(e)).Where(f => f != null));
        }


        public int Count
        {
            get { return elements.Count; }
        }
 
        public Interfaces.IFileFormat this[object IndexOrExtension]
        {
            get
            {
                // A string key returns null when the extension is unknown. Any other key is
                // unboxed to int, so a key that is not an int throws, and an index outside
                // 0..Count-1 throws.
                if (IndexOrExtension is string)
                {
                    Interfaces.IFileFormat outVal;
                    return ids.TryGetValue((string)IndexOrExtension, out outVal) ? outVal : null;
                }
                else
                    return elements[(int)IndexOrExtension];
            }
        }

        private void Add(Interfaces.IFileFormat format)
        {
            elements.Add(format);
            ids[format.Extension] = format;
        }

        #region IFileFormatList Members

        Interfaces.IFileFormat Interfaces.IFileFormatList.this[object e]
        {
            get { return this[e]; }
        }

        #endregion
    }
}
