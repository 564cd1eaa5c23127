namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// A column (dimension or expression) of a sheet object.
    /// </summary>
    internal abstract partial class IxroRaColumn : IxroRaObject, QV.IIxroRaColumn
    {
        /// <summary>
        /// The properties of a column.
        /// </summary>
        public interface IColumnProperties<TProperties> : IObjectProperties<TProperties> where TProperties : IColumnProperties<TProperties>
        {
        }
    }
}
