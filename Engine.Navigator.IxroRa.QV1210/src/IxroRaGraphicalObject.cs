namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// An object with a layout on screen (sheet or sheet object).
    /// </summary>
    internal abstract partial class IxroRaGraphicalObject : IxroRaObject
    {
    }
}
