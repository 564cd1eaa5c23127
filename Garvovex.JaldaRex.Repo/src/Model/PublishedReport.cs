using Garvovex.JaldaRex.Common.Model;
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Yet published report that resulted from a successful execution of a PublishTask, stored in db.
    /// </summary>   
    public class PublishedReport : IHasLastUpdate
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>        
        public virtual Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the version number.
        /// </summary>
        public virtual int Version { get; set; }

        /// <summary>
        /// Gets or sets the resulting report title. 
        /// This acquires the final value of the title 
        /// from the rendered report if the template
        /// has placeholders for title.
        /// </summary>        
        public virtual string Title { get; set; }

        /// <summary>
        /// Gets or sets the resulting report description.        
        /// This acquires the final value of the description 
        /// from the rendered report if the template
        /// has placeholders for description.
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// Gets or sets the report template that was used for publishing.
        /// </summary>        
        public virtual Report Report { get; set; }

        /// <summary>
        /// Gets or sets the publish report task user, which was the cause of this report.
        /// </summary>        
        public virtual User User { get; set; }

        /// <summary>
        /// Gets or sets the task's identifier.
        /// </summary>
        public virtual Guid TaskId { get; set; }

        /// <summary>
        /// Gets or sets the creation timestamp.
        /// </summary>
        public virtual DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the time stamp when the task has last been updated.
        /// </summary>
        public virtual DateTime LastUpdate { get; set; }

        /// <summary>
        /// Gets or sets the publish report task status.
        /// </summary>        
        public virtual string Status { get; set; }

        /// <summary>
        /// Gets or sets the output format of generated report.
        /// </summary>  
        public virtual ReportOutputFormatId OutputFormat { get; set; }

        /// <summary>
        /// Gets or sets the error message this task produced during execution.        
        /// </summary>        
        public virtual string Error { get; set; }

        /// <summary>
        /// Gets or sets the report size in kB.
        /// </summary>        
        public virtual int? Size { get; set; }

        /// <summary>
        /// Gets or sets the report pages.
        /// </summary>        
        public virtual int? Pages { get; set; }

        /// <summary>
        /// Gets or sets if it has been read by the recipients.
        /// </summary>
        public virtual bool Read { get; set; }

        /// <summary>
        /// Gets or sets if it has been hidden by the recipients.
        /// </summary>
        public virtual bool Hidden { get; set; }

        /// <summary>
        /// Gets or sets if is created as part of a subscription.
        /// </summary>
        public virtual bool IsSubscription { get; set; }

        /// <summary>
        /// Gets or sets the output file that resulted from the reports generation.
        /// </summary>        
        public virtual File File { get; set; }

        /// <summary>
        /// Not mapped in PublishedReportMap, so this mapping never persists or loads it.
        /// </summary>
        public virtual bool Starred { get; set; }

        /// <summary>
        /// Gets or sets the advanced settings.        
        /// </summary>        
        public virtual string AdvancedSettings { get; set; }
    }
}
