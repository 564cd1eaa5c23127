using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.Printing
{
    public partial interface IContentRequest
    {
        /// <summary>
        /// UTC time after which the answer is no longer wanted; null for none.
        /// </summary>
        DateTime? AbsoluteTimeout { get; }
    }

    public partial interface IContentNodeRequest
    {
        /// <summary>
        /// What the engine puts in place of content that comes back empty.
        /// </summary>
        ContentNodeEmptyStrategy EmptyStrategy { get; }
    }

    public abstract partial class BaseContentRequest
    {
        public DateTime? AbsoluteTimeout { get; set; }

        /// <summary>
        /// How long the request may take, from when it is sent.
        /// </summary>
        public TimeSpan MaxRequestDuration { get; set; }
    }

    public abstract partial class BaseContentNodeRequest
    {
        public ContentNodeEmptyStrategy EmptyStrategy { get; set; }
    }
}

namespace Garvovex.Printing.Filters
{
    public partial class Filter
    {
        /// <summary>
        /// This filter split by connection: one filter per connection id, holding that connection's
        /// fields in their order.
        /// </summary>
        public List<Filter> GroupedByConnId()
        {
            return _fields.GroupBy(f => f.QvDataConnectionId).Select(g => new Filter(g)).ToList();
        }
    }
}
