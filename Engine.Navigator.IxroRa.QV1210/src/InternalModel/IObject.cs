using Engine.Navigator.IxroRa.QV;

namespace Engine.Navigator.IxroRa.QV1210.InternalModel
{
    /// <summary>
    /// An object of the internal model of an opened document.
    /// </summary>
    internal interface IObject : IIxroRaObject
    {
    }

    /// <summary>
    /// A sheet object of the internal model.
    /// </summary>
    internal interface ISheetObject : IGraphicalObject, IIxroRaSheetObject
    {
    }
}
