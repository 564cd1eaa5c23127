namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// Specifies the mode of a container object.
    /// </summary>
    internal enum ContainerMode
    {
        /// <summary>
        /// Values are explicit, so a new mode needs its own unused number.
        /// </summary>
        SingleObject = 0,
        Grid = 1,
    }
}
