/*
 * Two short-backed input styles: slider is 0 and calendar 1.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
	internal enum ISliderLayoutInputStyle : short
	{
		INPUT_STYLE_SLIDER=0,
		INPUT_STYLE_CALENDAR
	}
}
