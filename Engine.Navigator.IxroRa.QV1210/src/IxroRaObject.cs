namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// Base of the IxroRa objects of an opened document (sheets, sheet objects, columns, groups).
    /// </summary>
    internal abstract partial class IxroRaObject : QV.IIxroRaObject
    {
        /// <summary>
        /// The object's id in its document.
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// The properties of an object of kind TProperties, read and changed in one go through
        /// ModifyProperties.
        /// </summary>
        public interface IObjectProperties<TProperties> where TProperties : IObjectProperties<TProperties>
        {
        }
    }
}
