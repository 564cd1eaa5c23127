/*
 * Gives each sheet-object kind a fixed short code from 0 to 37; every value is explicit, so a
 * short holding one of these codes casts straight to the matching member.
 */
namespace Engine.Navigator.IxroRa.QV1210.Cache.Definitions
{
    internal enum SheetObjectGetObjectType : short
    {
        /// <summary>
        /// Zero is the enum's default value, so an unassigned variable of this type reads as
        /// Unknown.
        /// </summary>
        Unknown = 0,
        Listbox = 1,
        Multibox = 2,
        Statisticsbox = 3,
        Tablebox = 4,
        Button = 5,
        Textarea = 6,
        Currentselectionbox = 7,
        Inputbox = 8,
        Linearrow = 9,
        Pivottable = 10,
        Straighttablebox = 11,
        Barchart = 12,
        Piechart = 13,
        Scatterchart = 14,
        Linechart = 15,
        Combochart = 16,
        Customobject = 17,
        Bookmarkobject = 18,
        Slider_Derived = 19,
        Gridchart = 20,
        Radarchart = 21,
        Gaugechart = 22,
        /// <summary>
        /// Chart_Derived (23) is its own code, not a flag combining the individual chart kinds.
        /// </summary>
        Chart_Derived = 23,
        Sheet = 24,
        Tabrow = 25,
        Document = 26,
        Blockchart = 27,
        Funnelchart = 28,
        Internal_Layout = 29,
        Inter_Sheet_Transfer = 30,
        Searchobject = 31,
        Bookmark = 32,
        Report = 33,
        Slider = 34,
        Calendar = 35,
        Container = 36,
        Mekkochart = 37,
    }
}
