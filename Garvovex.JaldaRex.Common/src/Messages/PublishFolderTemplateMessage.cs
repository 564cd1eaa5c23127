using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Messages
{
    /// <summary>
    /// Message describing an attempt to publish a FolderTemplatePublishDestination
    /// </summary>
    public class PublishFolderTemplateMessage : PublishReportFragmentMessage<string>
    {
    }
}
