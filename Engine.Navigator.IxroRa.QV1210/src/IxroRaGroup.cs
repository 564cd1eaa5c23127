namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// A cyclic or drill-down group of fields.
    /// </summary>
    internal abstract partial class IxroRaGroup : IxroRaObject
    {
    }
}
