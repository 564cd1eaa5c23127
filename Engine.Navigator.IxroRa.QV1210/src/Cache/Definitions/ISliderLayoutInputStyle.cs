namespace Engine.Navigator.IxroRa.QV1210.Cache.Definitions
{
    /// <summary>
    /// Gives information about the input style of IxroRa slider objects.
    /// </summary>
    internal enum ISliderLayoutInputStyle : short
    {
        /// <summary>
        /// Slider is 0 and calendar is 1; these codes follow declaration order.
        /// </summary>
        INPUT_STYLE_SLIDER,
        INPUT_STYLE_CALENDAR,
    }
}
