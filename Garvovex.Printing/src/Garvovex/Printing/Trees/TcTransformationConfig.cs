using System;
using System.Collections.Generic;
using Garvovex.Printing.Producer;

namespace Garvovex.Printing.Trees
{
    /// <summary>
    /// What a template tree is turned into content with: the connection string of each connection
    /// id, the execution, the output settings and what to do with empty content.
    /// </summary>
    public partial class TcTransformationConfig
    {
        public TcTransformationConfig()
        {
            ConnectionStrings = new Dictionary<Guid, string>();
        }

        public Dictionary<Guid, string> ConnectionStrings { get; set; }

        public Guid ExecutionId { get; set; }

        public OutputSettings OutputSettings { get; set; }

        public ContentNodeEmptyStrategy EmptyStrategy { get; set; }

        public string DefaultEmptyContentText { get; set; }
    }
}
