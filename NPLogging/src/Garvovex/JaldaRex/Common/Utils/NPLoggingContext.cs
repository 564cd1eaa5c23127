/*
 * Carries up to eight optional GUIDs that identify what a log entry concerns, and converts
 * implicitly through NPLog.MultiGuidsDict so a context can be passed wherever the logger expects
 * its id dictionary.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Common.Utils
{
    public class NPLoggingContext
    {

        /// <summary>
        /// Each id stays null until it is set, and the conversion forwards it as it is, whether
        /// null or not.
        /// </summary>
        public Guid? ConnectionId
        {
            get;
            set;
        }
        public Guid? TaskId
        {
            get;
            set;
        }
        public Guid? ExecutionId
        {
            get;
            set;
        }
        public Guid? ReportId
        {
            get;
            set;
        }
        public Guid? RequestId
        {
            get;
            set;
        }
        public Guid? TransformationId
        {
            get;
            set;
        }
        public Guid? UserId
        {
            get;
            set;
        }
        public Guid? WebEngineRequestId
        {
            get;
            set;
        }

        /// <summary>
        /// The logger's methods take the ids as a dictionary; a context passed there turns into one.
        /// </summary>
        public static implicit operator Dictionary<IdType, string>(NPLoggingContext context)
        {
            // A null context yields a null dictionary instead of throwing. The eight ids are
            // passed in a fixed order, from ConnectionId to WebEngineRequestId.
            return context == null ? null : NPLog.MultiGuidsDict(context.ConnectionId, context.TaskId, context.ExecutionId, context.ReportId,
                context.RequestId, context.TransformationId, context.UserId, context.WebEngineRequestId);
        }
    }
}
