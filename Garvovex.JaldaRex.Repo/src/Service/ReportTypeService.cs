using System;
using System.Collections.Generic;
using Engine.Navigator.IxroRa;
using NHibernate.Util;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    /// <summary>
    /// Service class that tells which ReportOutputFormats are supported by each ReportType
    /// </summary>
    public class ReportTypeService : IReportTypeService
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(ReportTypeService));

        /// <summary>
        /// Get all the supported ReportOutputFormats by a given ReportType and objectType (only for ReportTypeId.Object)
        /// </summary>
        /// <param name="reportType">The ReportType</param>
        /// <param name="objectType">The Type of IxroRa object, used only if ReportType = Object. Valid input:
        ///                          Chart, Listbox, MultiBox, InputFiield or LineObjecy (using IxroRa API naming</param>
        /// <returns>An array of supported ReportOutputFormats by that ReportType and for objectType</returns>
        public static ReportOutputFormatId[] GetSupportedOutputFormats(ReportTypeId reportType, string objectType = null)
        {
            // Each call builds a new array, so callers may modify the result without affecting
            // later calls.
            switch (reportType)
            {
                case ReportTypeId.Document:
                    return new ReportOutputFormatId[]
                    {
                        ReportOutputFormatId.PDF,
                        ReportOutputFormatId.MsWord,
                        ReportOutputFormatId.Excel,
                        ReportOutputFormatId.HTML,
                        ReportOutputFormatId.IxroRa,
                    };
                case ReportTypeId.ExTable:
                    return new ReportOutputFormatId[]
                    {
                        ReportOutputFormatId.HTML,
                        ReportOutputFormatId.CSV
                    };
                case ReportTypeId.TabularReport:
                    return new ReportOutputFormatId[]
                    {
                        ReportOutputFormatId.XLSX,
                        ReportOutputFormatId.Excel
                    };
                case ReportTypeId.Object:
                    // objectType is only read on this branch; every other report type ignores it.
                    if (objectType == null)
                    {
                        // A missing objectType for an Object report yields an empty array rather
                        // than an exception, so callers get no formats instead of a failure.
                        return new List<ReportOutputFormatId>().ToArray();
                    }
                    else
                    {
                        // Enum.Parse is case-sensitive here and throws ArgumentException for a
                        // name that is not a IxroRaObjectType member, so objectType must use
                        // the exact enum spelling.
                        var supportedFormat =
                            IxroRaObjectsFormats.getSupportedFormatsFor((IxroRaObjectType) Enum.Parse(typeof(IxroRaObjectType), objectType));

                        var formatList = new List<ReportOutputFormatId>();
                        // Object type helpers report extensions with a leading dot, for example
                        // ".pdf"; the dot is trimmed and the rest upper-cased before parsing, so
                        // each must match a ReportOutputFormatId name, ignoring case, or Enum.Parse
                        // throws.
                        supportedFormat.ForEach(f => formatList.Add((ReportOutputFormatId) Enum.Parse(typeof(ReportOutputFormatId), f.TrimStart('.').ToUpperInvariant(), true)));
                        return formatList.ToArray();
                    }
                case ReportTypeId.Qvf:
                    return new ReportOutputFormatId[]
                    {
                        ReportOutputFormatId.App,
                        ReportOutputFormatId.Qvw,
                        ReportOutputFormatId.Excel,
                        ReportOutputFormatId.HTML
                    };
                case ReportTypeId.Publisher:
                    return new ReportOutputFormatId[]
                    {
                        ReportOutputFormatId.Excel,
                        ReportOutputFormatId.PDF,
                        ReportOutputFormatId.MsWord,
                        ReportOutputFormatId.HTML,
                        ReportOutputFormatId.XML,
                        ReportOutputFormatId.Text,
                        ReportOutputFormatId.IxroRa,
                        ReportOutputFormatId.PPT
                    };
                // The report types of the reporting apps (016, 028, 029, 038, 031) take the output
                // formats those apps register; their ".print" pseudo format has no output format id.
                case ReportTypeId.Excel:
                    return new[] { ReportOutputFormatId.XLSX, ReportOutputFormatId.HTML, ReportOutputFormatId.PDF, ReportOutputFormatId.XLS, ReportOutputFormatId.TIFF };
                case ReportTypeId.Word:
                    return new[] { ReportOutputFormatId.DOCX, ReportOutputFormatId.DOC, ReportOutputFormatId.HTML, ReportOutputFormatId.PDF };
                case ReportTypeId.Html:
                    return new[] { ReportOutputFormatId.HTML, ReportOutputFormatId.HTM };
                case ReportTypeId.PowerPoint:
                    return new[] { ReportOutputFormatId.PPTX, ReportOutputFormatId.PDF };
                case ReportTypeId.PixelPerfect:
                    return new[]
                    {
                        ReportOutputFormatId.PDF, ReportOutputFormatId.HTML, ReportOutputFormatId.XLS, ReportOutputFormatId.XLSX,
                        ReportOutputFormatId.PNG, ReportOutputFormatId.GIF, ReportOutputFormatId.JPEG, ReportOutputFormatId.TIFF
                    };
                // Any ReportTypeId without a case here, including a newly added one, throws rather
                // than returning no formats.
                default:
                    throw new ArgumentException("Unsupported report type", nameof(reportType));
            }
        }

        /// <summary>
        /// Get all the supported ReportOutputFormats by a given ReportType
        /// </summary>
        /// <param name="reportType">The ReportType</param>
        /// <param name="objectType">The Type of IxroRa object, used only if ReportType = Object. Valid input:
        ///                          Chart, Listbox, MultiBox, InputFiield or LineObjecy (using IxroRa API naming</param>
        /// <returns>An array of supported ReportOutputFormats by that ReportType and for objectType</returns>
       ReportOutputFormatId[] IReportTypeService.GetSupportedOutputFormats(ReportTypeId reportType, string objectType)
       {
           // The interface member forwards to the static method so callers can use either a static
           // call or the injected service.
           return GetSupportedOutputFormats(reportType, objectType);
       }
        
    }
}
