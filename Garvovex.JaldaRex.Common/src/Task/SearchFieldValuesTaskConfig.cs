using System;

namespace Garvovex.JaldaRex.Common.Task
{
    /// <summary>
    /// Input of the field value search task: the id of the cached search request.
    /// </summary>
    public class SearchFieldValuesTaskConfig : TaskIdConfig
    {
        public Guid SearchId { get; set; }
    }
}
