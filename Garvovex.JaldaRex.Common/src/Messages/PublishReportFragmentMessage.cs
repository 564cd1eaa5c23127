using System;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Messages
{
    /// <summary>
    /// Represents the base message for the publishing of a arc/part of a generated report
    /// </summary>
    /// <typeparam name="TP">Type of the structure that will be carried by this message</typeparam>
    public abstract class PublishReportFragmentMessage<TP>
    {
        /// <summary>
        /// Whether the media content was generated correctly. 
        /// <seealso cref="Error"/>
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// If the media content was not correctly generated
        /// <seealso cref="Success"/>
        /// The error message will be transfered here
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Content of the fragment
        /// </summary>
        public TP Content { get; set; }

        /// <summary>
        /// Contains a list of destinations where the message should be sent to
        /// </summary>
        /// <remarks>
        /// The message content should be sent only in one destination, but the others
        /// might need to receive specific data
        /// </remarks>
        public ReportDestination[] Destinations { get; set; }
    }
}
