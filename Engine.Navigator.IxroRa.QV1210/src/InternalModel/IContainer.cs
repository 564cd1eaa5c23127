using Engine.Navigator.IxroRa.QV;

namespace Engine.Navigator.IxroRa.QV1210.InternalModel
{
    /// <summary>
    /// Combines child and parent roles, so a container can sit inside another container and also
    /// hold sheet objects of its own.
    /// </summary>
    internal interface IContainer : ISheetObject, IChild, IParent, IIxroRaContainer
    {
        /// <summary>
        /// Gets or sets the active child object of a container object.
        /// </summary>
        Garvovex.IReadWriteProperty<IxroRaSheetObject> ActiveSheetObject { get; }
    }
}
