namespace JaldaRex.Reporting.ReportingApp.Excel.Base
{
    /// <summary>
    /// Defines the expected actions to be taken when resizing images after a template tag action.
    /// </summary>
    public enum ExcelImageTagStretchAction
    {
        /// <summary>
        /// The operation does not take any resize action.
        /// </summary>
        None = 0,

        /// <summary>
        /// The image is resized to fit inside its area.
        /// </summary>
        FitInside,

        /// <summary>
        /// The image is resized to fit the width of its area.
        /// </summary>
        FitWidth,

        /// <summary>
        /// The image is resized to fit the height of its area.
        /// </summary>
        FitHeight,

        /// <summary>
        /// The image is stretched vertically and horizontally.
        /// </summary>
        Stretch
    }

    /// <summary>
    /// Defines where the column headers will be placed.
    /// </summary>
    public enum ExcelTableTagShowHeader
    {
        /// <summary>
        /// No headers will be shown.
        /// </summary>
        Hide,

        /// <summary>
        /// The headers will be inserted on the current cell location, replacing the existing values.
        /// </summary>
        ShowOnFirstRow,

        /// <summary>
        /// The headers will be inserted on the row above the current cell, without overriding any upper row
        /// value.
        /// </summary>
        ShowOnUpperRow
    }
}
