using System;
using System.Collections.Generic;
using System.Linq;
using App = JaldaRex.Reporting.ReportingApp.PixelPerfect.Base.App;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Support
{
    partial class FileFormatList<A> where A : App
    {
        /// <summary>
        /// The registered formats whose extensions are listed, in the listed order; extensions are
        /// matched without their leading dot and case; unregistered ones are left out.
        /// </summary>
        private FileFormatList(A app, IEnumerable<Interfaces.IFileFormat> registeredFormats, IEnumerable<string> extensions)
            : this(app, extensions
                .Select(ext => registeredFormats.FirstOrDefault(ff => string.Equals(ff.Extension.TrimStart('.'), ext.TrimStart('.'), StringComparison.OrdinalIgnoreCase)))
                .Where(ff => ff != null)
                .ToList())
        {
        }
    }
}
