/*
 * File format list bound to an App. It can be built from formats or from extension strings, and
 * the string form also passes along the host's registered formats. Its object indexer takes a
 * position, an extension, or another IFileFormat, which is matched by its extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldaRex.Reporting.Interfaces;
using App = JaldaRex.Reporting.ReportingApp.PixelPerfect.Base.App;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Support
{
    partial class FileFormatList<A> : BaseList<A, Interfaces.IFileFormat>, Interfaces.IFileFormatList where A : App
    {
        #region Constructors
        public FileFormatList(A app) : base(app) { }
        public FileFormatList(A app, IEnumerable<Interfaces.IFileFormat> collection)
            : base(app, collection)
        { }
        public FileFormatList(A app, params Interfaces.IFileFormat[] collection)
            : this(app, (IEnumerable<Interfaces.IFileFormat>)collection)
        { }
        /// <summary>
        /// Hands the host's registered formats along with the given extensions to another
        /// constructor overload.
        /// </summary>
        public FileFormatList(A app, params string[] collection)
            : this(app, app.ProcessApp.GetReporting().RegisteredFormats, collection)
        { }
        #endregion

        #region Properties
        int Interfaces.IFileFormatList.Count
        {
            get { return this.Count; }
        }

        /// <summary>
        /// Equals does an exact, case-sensitive comparison, so ".NPX" does not match ".npx";
        /// returns null when nothing matches.
        /// </summary>
        protected Interfaces.IFileFormat this[string extension]
        {
            get { return this.FirstOrDefault(ff => ff.Extension.Equals(extension)); }
        }
        #endregion

        #region Methods
        Interfaces.IFileFormat Interfaces.IFileFormatList.this[object IndexOrExtension]
        {
            get
            {
                if (IndexOrExtension is string)
                {
                    return this[(string)IndexOrExtension];
                }
                // An IFileFormat is looked up again by its extension, so the result is this list's
                // entry, not the argument; any other value is unboxed as int, and a non-int throws
                // InvalidCastException.
                return IndexOrExtension.UnknownIs<Interfaces.IFileFormat>() ? this[IndexOrExtension.UnknownAs<Interfaces.IFileFormat>().Extension] : base[(int)IndexOrExtension];
            }
        }
        #endregion
    }
}
