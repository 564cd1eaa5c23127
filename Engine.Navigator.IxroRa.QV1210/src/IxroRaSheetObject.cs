namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// An object placed on a sheet.
    /// </summary>
    internal abstract partial class IxroRaSheetObject : IxroRaGraphicalObject, QV.IIxroRaSheetObject
    {
    }
}
