/*
 * Pairs a published report with an optional document size and page count. Id mirrors the report's
 * id, or is Guid.Empty when Report is null.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class PublishedReportInfo
    {
        public PublishedReport Report { get; set; }

        public long? DocSize { get; set; }

        public int? DocPageCount { get; set; }

        public Guid Id { get { return Report != null ? Report.Id : Guid.Empty; } }
    }
}
