namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// Specifies the hide status of an object.
    /// </summary>
    internal enum IxroRaObjectHide
    {
        /// <summary>
        /// Values are explicit, so the misspelled member name can change without moving its number.
        /// </summary>
        Managed = 0,
        Unmaneged = 1,
    }
}
