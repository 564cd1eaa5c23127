namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// Specifies the status of a IxroRa object window.
    /// Implements: <see cref="IIxroRaSheetObject.WindowStatus"/>
    /// </summary>
    internal enum IxroRaSheetObjectWindowStatus
    {
        /// <summary>
        /// Values are explicit and run 0 to 2, with Normal as the default.
        /// </summary>
        Normal = 0,
        Minimized = 1,
        Maximized = 2,
    }
}
