using System;

namespace Garvovex.Printing
{
    /// <summary>
    /// The id of the tree transformation a node request belongs to; a node response carries it back.
    /// </summary>
    public partial interface IContentNodeRequest
    {
        Guid TransformationId { get; }
    }

    public partial interface IContentNodeResponse
    {
        Guid TransformationId { get; set; }
    }

    public abstract partial class BaseContentNodeRequest
    {
        public Guid TransformationId { get; set; }
    }

    public abstract partial class BaseContentNodeResponse
    {
        public Guid TransformationId { get; set; }
    }
}
