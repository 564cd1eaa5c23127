namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// Specifies where an object and its reconstructed properties belong to.
    /// </summary>
    public enum IxroRaObjectLocation
    {
        /// <summary>
        /// Values are explicit; User is 0, so it is the default of an unset field.
        /// </summary>
        User = 0,
        Document = 1,
        Server = 2,
    }
}
