using JetBrains.Annotations;

namespace Engine.Navigator.SolriRex
{
    /// <summary>
    /// Identity data that cache ids are built from; ObjectId and IxroRaObjectId may be null, so
    /// id builders must not depend on them alone.
    /// </summary>
    public interface IGarvovexDocumentObject
    {
        string Id { get; }

        [CanBeNull]
        string ObjectId { get; }

        [CanBeNull]
        string IxroRaObjectId { get; }
    }
}
