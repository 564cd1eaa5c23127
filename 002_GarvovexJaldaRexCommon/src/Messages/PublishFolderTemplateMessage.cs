using Garvovex.Printing;
using Garvovex.Reporting.Common.AutomatedTask;

namespace Garvovex.JaldaRex.Common.Messages
{
    /// <summary>
    /// Message describing an attempt to publish a FolderTemplatePublishDestination
    /// </summary>
    public class PublishFolderTemplateMessage : PublishReportFragmentMessage<string>
    {
    }
}
