/*
 * Classifies a sheet object as an IxroRaEntityType. The raw type code from GetObjectType is cast
 * to IxroRaObjectType. It is then looked up in a table built once, at type initialization, from
 * every value of that enum. Many chart-like kinds collapse into etChart, and values the switch
 * does not name map to etUnknown. An etUnknown object that is a GraphBasics is reported as
 * etWebExtension instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
	internal static class SheetObjectExtensions
	{
		/// <summary>
		/// Built once from every IxroRaObjectType value, so the lookup in GetEntityType never
		/// misses on a defined enum value.
		/// </summary>
		private readonly static Dictionary<IxroRaObjectType, IxroRaEntityType> SheetObjectTypeToSheetObjectEntityType = Enum.GetValues(typeof(IxroRaObjectType)).OfType<IxroRaObjectType>().
			ToDictionary(v => v, v =>
			{
				// The mapping is many-to-one. Bar, line, pie, radar, grid, combo, map, scatter,
				// UiddObject, TreeView, KpiObject and Mekko all give etChart, so the entity type
				// alone cannot tell those kinds apart.
				switch (v)
				{
					case IxroRaObjectType.ListBox:
						{
							return IxroRaEntityType.etListBox;
						}
					case IxroRaObjectType.MultiBox:
						{
							return IxroRaEntityType.etMultiBox;
						}
					case IxroRaObjectType.StatisticsBox:
						{
							return IxroRaEntityType.etStatisticsBox;
						}
					case IxroRaObjectType.TableBox:
						{
							return IxroRaEntityType.etTableBox;
						}
					case IxroRaObjectType.Button:
						{
							return IxroRaEntityType.etButton;
						}
					case IxroRaObjectType.TextArea:
						{
							return IxroRaEntityType.etTextArea;
						}
					case IxroRaObjectType.CurrentSelectionBox:
						{
							return IxroRaEntityType.etCurrentSelectionBox;
						}
					case IxroRaObjectType.InputBox:
						{
							return IxroRaEntityType.etInputBox;
						}
					case IxroRaObjectType.LineArrow:
						{
							return IxroRaEntityType.etLineArrow;
						}
					case IxroRaObjectType.PivotTable:
						{
							return IxroRaEntityType.etPivotTable;
						}
					case IxroRaObjectType.StraightTableBox:
						{
							return IxroRaEntityType.etStraightTableBox;
						}
					case IxroRaObjectType.BarChart:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.LineChart:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.PieChart:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.RadarChart:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.GridChart:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.CustomObject:
						{
							return IxroRaEntityType.etCustomObject;
						}
					case IxroRaObjectType.BookmarkObject:
						{
							return IxroRaEntityType.etBookmarkObject;
						}
					// SliderObject and Slider both map to etSlider.
					case IxroRaObjectType.SliderObject:
						{
							return IxroRaEntityType.etSlider;
						}
					case IxroRaObjectType.Combo:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.MapChart:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.ScatterChart:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.UiddObject:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.Sheet:
						{
							return IxroRaEntityType.etSheet;
						}
					case IxroRaObjectType.Tabrow:
						{
							return IxroRaEntityType.etTabrow;
						}
					// The document-properties object is classed as the document itself.
					case IxroRaObjectType.DocProp:
						{
							return IxroRaEntityType.etDocument;
						}
					case IxroRaObjectType.TreeView:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.KpiObject:
						{
							return IxroRaEntityType.etChart;
						}
					case IxroRaObjectType.BlocInternalLayout:
						{
							return IxroRaEntityType.etInternal_Layout;
						}
					case IxroRaObjectType.BlocTransfer:
						{
							return IxroRaEntityType.etInter_Sheet_Transfer;
						}
					case IxroRaObjectType.SearchObject:
						{
							return IxroRaEntityType.etSearchObject;
						}
					case IxroRaObjectType.Bookmark:
						{
							return IxroRaEntityType.etBookmark;
						}
					// Snapshots are classed as reports.
					case IxroRaObjectType.SnapShot:
						{
							return IxroRaEntityType.etReport;
						}
					case IxroRaObjectType.Slider:
						{
							return IxroRaEntityType.etSlider;
						}
					case IxroRaObjectType.Calendar:
						{
							return IxroRaEntityType.etCalendar;
						}
					case IxroRaObjectType.ContainerObject:
						{
							return IxroRaEntityType.etContainer;
						}
					case IxroRaObjectType.MekkoChart:
						{
							return IxroRaEntityType.etChart;
						}
					// Any enum member without its own case lands here as etUnknown, which
					// GetEntityType may refine further.
					default:
						{
							return IxroRaEntityType.etUnknown;
						}
				}
			});

		/// <summary>
		/// The enum cast does no range check, so an undefined code passes through as a bare numeric
		/// value.
		/// </summary>
		public static IxroRaObjectType GetObjectType2(this SheetObject @this)
		{
      return (IxroRaObjectType)@this.GetObjectType();
    }

		/// <summary>
		/// Looks up the mapped entity type. The GraphBasics check runs only when the table gives
		/// etUnknown, so a known kind is never overridden.
		/// </summary>
		public static IxroRaEntityType GetEntityType(this SheetObject @this)
		{
			// A type code outside IxroRaObjectType has no key here and throws
			// KeyNotFoundException.
			var ixroRaEntityType = SheetObjectTypeToSheetObjectEntityType[@this.GetObjectType2()];
			if ((ixroRaEntityType == IxroRaEntityType.etUnknown) && (@this is GraphBasics))
			{
				return IxroRaEntityType.etWebExtension;
			}
			return ixroRaEntityType;
		}
	}
}
