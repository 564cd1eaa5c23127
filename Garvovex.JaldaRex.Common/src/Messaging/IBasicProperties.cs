/*
 * Message properties for the messaging layer, cloneable through ICloneable. Each of the nine
 * properties has its own Clear method and IsPresent check, so a property can be unset as well as
 * given a value.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Common.Messaging
{
    public interface IBasicProperties : ICloneable
    {
        string ContentEncoding { get; set; }
        string ContentType { get; set; }
        string Expiration { get; set; }
        IDictionary<string, object> Headers { get; set; }
        string MessageId { get; set; }
        byte Priority { get; set; }
        DateTimeOffset Timestamp { get; set; }
        string Type { get; set; }
        string UserId { get; set; }

        void ClearContentEncoding();
        void ClearContentType();
        void ClearExpiration();
        void ClearHeaders();
        void ClearMessageId();
        void ClearPriority();
        void ClearTimestamp();
        void ClearType();
        void ClearUserId();
        bool IsContentEncodingPresent();
        bool IsContentTypePresent();
        bool IsExpirationPresent();
        bool IsHeadersPresent();
        bool IsMessageIdPresent();
        bool IsPriorityPresent();
        bool IsTimestampPresent();
        bool IsTypePresent();
        bool IsUserIdPresent();
    }
}
