/*
 * Short-backed sheet object kinds, numbered from 0 in declaration order, with Unknown first and
 * Mekkochart last at 37.
 */
using System.Xml.Serialization;
using System.ComponentModel;


namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
	/// <summary>
	/// No member has an explicit value, so inserting one shifts the code of every later member.
	/// </summary>
	internal enum SheetObjectGetObjectType: short 
	{
		/// <summary>
		/// As the zero member, Unknown is also the default value of this type.
		/// </summary>
		Unknown,
		Listbox,
		Multibox,
		Statisticsbox,
		Tablebox,
		Button,
		Textarea,
		Currentselectionbox,
		Inputbox,
		Linearrow,
		Pivottable,
		Straighttablebox,
		Barchart,
		Piechart,
		Scatterchart,
		Linechart,
		Combochart,
		Customobject,
		Bookmarkobject,
		Slider_Derived,
		Gridchart,
		Radarchart,
		Gaugechart,
		Chart_Derived,
		Sheet,
		Tabrow,
		Document,
		Blockchart,
		Funnelchart,
		Internal_Layout,
		Inter_Sheet_Transfer,
		Searchobject,
		Bookmark,
		Report,
		Slider,
		Calendar,
		Container,
		Mekkochart
	}
}
