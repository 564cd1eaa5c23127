/*
 * Lists the output formats a report type supports, optionally given an object type.
 */
using Garvovex.JaldaRex.Common.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IReportTypeService
    {
        ReportOutputFormatId[] GetSupportedOutputFormats(ReportTypeId reportType, string objectType = null);
    }
}
