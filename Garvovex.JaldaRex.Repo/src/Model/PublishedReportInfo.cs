/*
 * Pairs a published report with its optional document size and page count.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public class PublishedReportInfo
    {
        public PublishedReport Report { get; set; }
        public virtual long? DocSize { get; set; }
        public virtual int? DocPageCount { get; set; }
    }
}
