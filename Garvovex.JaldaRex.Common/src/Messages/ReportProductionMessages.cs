/*
 * Wraps a report production request and its response as message bodies; neither class adds any
 * logic.
 */
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Messages
{
    public class ReportProductionResponseMessage
    {
        #region Properties
        public IReportProductionResponse Response { get; set; }
        #endregion

        #region Constructors

        public ReportProductionResponseMessage()
        {
        }

        #endregion
    }

    public class ReportProductionRequestMessage
    {
        public IReportProductionRequest ReportRequest { get; set; }
    }
}
