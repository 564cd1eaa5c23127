/*
 * Numbers the SelneTro object kinds from 100 upward. The values 100 to 116 are the Sense-prefixed
 * kinds, with 100 for unknown, and 117 to 125 are a second set of general kinds.
 */
namespace Engine.Navigator.SelneTro
{
    public enum SelneTroObjectType
    {
        /// <summary>
        /// Explicit values keep each member's number fixed even if members are reordered.
        /// </summary>
        SenseUnknown = 100,

        SenseListbox = 101,

        SenseTable = 102,

        SenseTextImage = 103,

        SensePivottable = 104,

        SenseBarchart = 105,

        SensePiechart = 106,

        SenseScatterplot = 107,

        SenseLinechart = 108,

        SenseCombochart = 109,

        SenseKpi = 110,

        SenseGauge = 111,

        SenseFilterpane = 112,

        SenseSheet = 113,

        SenseMap = 114,

        SenseWidget = 115,

        SenseTreemap = 116,

        // The object type names the repository's condition filters list.
        Chart = 117,
        Table = 118,
        FilterPane = 119,
        DataViewer = 120,
        Image = 121,
        TextImage = 122,
        BookmarkList = 123,
        KPI = 124,
        Annotation = 125,
    }
}
