/*
 * Response that sends a request back to be queued again. It copies the request's identity,
 * connection details and metadata, and raises its priority.
 */
using System;
using Garvovex.Printing;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class RequeueResponse : IContentResponse
    {
        protected IContentRequest Request;
        /// <summary>
        /// This priority is used until a requeued request or a priority is assigned.
        /// </summary>
        private int _priority = 5;

        [JsonConstructor]
        public RequeueResponse() { }

        public RequeueResponse(IContentRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            this.RequeuedRequest = request;
        }

        public IContentRequest RequeuedRequest 
        {
            get { return Request; } 
            set 
            { 
                this.Request = value;
                // The setter reads from value directly, so assigning null throws; the constructor
                // checks for null first to give a clearer exception.
                this.RequestId = value.RequestId;
                this.ConnectionId = value.ConnectionId;
                this.ConnectionString = value.ConnectionString;
                // Each requeue raises the priority by one within the clamp, so priority 4 becomes
                // 5 and priority 10 stays 10.
                this.Priority = value.Priority + 1;
                this.ResponseMetadata = value.ResponseMetadata ?? new ContentReqestMetadata();            
            }
        }

        public Guid RequestId { get; private set; }
        public Guid EngineId { get; set; }
        public Guid ConnectionId { get; set; }
        public Guid ExecutionId { get; set; }
        public string ConnectionString { get; set; }
        public int Priority {
            get { return this._priority; }
            // Values are clamped to 0..10; for example, -3 becomes 0 and 12 becomes 10.
            set { this._priority = Math.Max(0, Math.Min(value, 10)); }
        }
        public RequestPerformance Performance { get; set; }
        public ContentReqestMetadata ResponseMetadata { get; set; }
        
    }
}
