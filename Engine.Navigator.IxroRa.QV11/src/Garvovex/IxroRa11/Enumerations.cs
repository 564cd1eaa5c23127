/*
 * Declares the enumerations used across these contracts: entity kinds, graph modes, format types
 * and horizontal alignment. Each member maps to a fixed integer, so code that stores or exchanges
 * these numbers depends on them staying unchanged.
 */
namespace Garvovex.IxroRa11
{
    #region IxroRa Types

    /// <summary>
    /// Values run without gaps from 0 to 30, and etUnknown at 0 is what an unset field of this type
    /// reads as.
    /// </summary>
    public enum IxroRaEntityType
    {
        etUnknown = 0,
        etListBox = 1,
        etMultiBox = 2,
        etStatisticsBox = 3,
        etTableBox = 4,
        /// <summary><b>Not</b> Java Buttons</summary>
        etButton = 5,   
        etTextArea = 6,
        etCurrentSelectionBox = 7,
        etInputBox = 8,
        etLineArrow = 9,
        etPivotTable = 10,
        etStraightTableBox = 11,
        etChart = 12,
        etCustomObject = 13,
        etBookmarkObject = 14,
        etSlider = 15,
        etSheet = 16,
        etTabrow = 17,
        etDocument = 18,
        etInternal_Layout = 19,
        etInter_Sheet_Transfer = 20,
        etSearchObject = 21,
        etBookmark = 22,
        etReport = 23,
        etCalendar = 24,
        etContainer = 25,
        etField = 26,
        etColumn = 27,
        etVariable = 28,
        etFormula = 29,
        etWebExtension = 30
    }

    /// <summary>
    /// Members have no explicit values, so they count up from zero in declaration order: gmBarchart
    /// is 0, gmPivottable 2 and gmMekkochart 12. Inserting a member shifts every later value.
    /// </summary>
    internal enum IxroRaGraphMode :int
    {
        gmBarchart,
        gmPiechart,
        gmPivottable,
        gmScatterchart,
        gmLinechart,
        gmStraighttablebox,
        gmCombochart,
        gmRadarchart,
        gmGaugechart,
        gmGridchart,
        gmBlockchart,
        gmFunnelchart,
        gmMekkochart
    }

    /// <summary>
    /// Stored as a short; the numbering jumps from Interval at 6 to Integer at 10, so 7 to 9 are
    /// unassigned.
    /// </summary>
    public enum IxroraFormatType : short
    {
        Mixed = 0,
        Text = 1,
        Real = 2,
        Date = 3,
        Time = 4,
        Timestamp = 5,
        Interval = 6,
        Integer = 10,
        FixedDecimal = 11,
        Money = 12,
    }

    public enum IxroRaHorizontalAlignment : int
    {
        Left = 0,
        Center = 1,
        Right = 2,
        /// <summary>
        /// None is 3 and comes after Right, so an uninitialized alignment reads as Left, not None.
        /// </summary>
        None = 3,
    }

    #endregion
}
