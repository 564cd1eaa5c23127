namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// An opened document, the target of the filter and content resolvers.
    /// </summary>
    internal abstract partial class IxroRaDocument
    {
    }
}
