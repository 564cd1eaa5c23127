using System;

namespace Garvovex.Printing
{
    /// <summary>
    /// A request that an engine answers by producing a report file.
    /// </summary>
    public partial interface IReportProductionRequest : IContentRequest
    {
    }

    /// <summary>
    /// The answer to an IReportProductionRequest.
    /// </summary>
    public partial interface IReportProductionResponse : IContentResponse
    {
    }

    /// <summary>
    /// A request to generate a report from a template and its content tree.
    /// </summary>
    public partial interface IReportRequest : IContentNodeRequest
    {
    }

    /// <summary>
    /// Told when a content request gets no answer in time.
    /// </summary>
    public partial interface IContentTimeoutHandler
    {
        void OnTimeout(IContentRequest request);
    }

    /// <summary>
    /// The connection and field that a report cycles over.
    /// </summary>
    public class RootCycleProperties
    {
        public Guid ConnectionId { get; set; }
        public string FieldId { get; set; }
    }

    /// <summary>
    /// One resolved value of the cycle field, for naming the file of that cycle.
    /// </summary>
    public class CycleValueBag
    {
        public Guid ConnectionId { get; set; }
        public string TemplateId { get; set; }
        public string FieldName { get; set; }
        public string DisplayValue { get; set; }
    }

    /// <summary>
    /// A produced file: its name and content.
    /// </summary>
    public class FileBag
    {
        public string FileName { get; set; }
        public byte[] FileContent { get; set; }
    }

    /// <summary>
    /// What a report composer produced: the file extension and media type of the output.
    /// </summary>
    public class CompositionMeta
    {
        public string FileExtension { get; set; }
        public string MediaType { get; set; }
    }
}
