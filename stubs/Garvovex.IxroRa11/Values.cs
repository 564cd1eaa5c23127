// Stands in for the IxroRa BI host's COM interop assembly: value, array and multi-value return
// interfaces of its type library, with the members the JaldaRex IxroRa adapter reads or sets.
using System;

namespace Garvovex.IxroRa11
{
    public partial interface BookmarkObject
    {
    }

    public partial interface CustomObject
    {
    }

    public partial interface IAlert
    {
    }

    public partial interface IAlertAction
    {
    }

    public partial interface IAlfaNumString
    {
    }

    public partial interface IApplicationProperties
    {
    }

    public partial interface IArrayOfActionItemDef
    {
    }

    public partial interface IArrayOfAlert
    {
    }

    public partial interface IArrayOfArrayOfRCCell
    {
    }

    public partial interface IArrayOfBookmark
    {
    }

    public partial interface IArrayOfButtolanvaLixField
    {
    }

    public partial interface IArrayOfCellVariationDef
    {
    }

    public partial interface IArrayOfChartDimensionDataDef
    {
    }

    public partial interface IArrayOfColorAreaDef
    {
    }

    public partial interface IArrayOfDocListEntry
    {
    }

    public partial interface IArrayOfEditorBreakpoint
    {
    }

    public partial interface IArrayOfExpressionType
    {
    }

    public partial interface IArrayOfFieldAttributes
    {
    }

    public partial interface IArrayOfFieldDefEx
    {
    }

    public partial interface IArrayOfFieldDescription
    {
    }

    public partial interface IArrayOfFieldValue
    {
    }

    public partial interface IArrayOfFrameParentDef
    {
    }

    public partial interface IArrayOfLTableColLayout
    {
    }

    public partial interface IArrayOfLineageInfo
    {
    }

    public partial interface IArrayOfMainExpressionData
    {
    }

    public partial interface IArrayOfMultiBoxMemberAttributes
    {
    }

    public partial interface IArrayOfPerFieldSearchResult
    {
    }

    public partial interface IArrayOfRect
    {
    }

    public partial interface IArrayOfReport
    {
    }

    public partial interface IArrayOfReportInfo
    {
    }

    public partial interface IArrayOfReportPage
    {
    }

    public partial interface IArrayOfSortCriteria
    {
    }

    public partial interface IArrayOfStatisticsBoxRow
    {
    }

    public partial interface IArrayOfStringExpr
    {
    }

    public partial interface IArrayOfSubExpressionDataLevel1
    {
    }

    public partial interface IArrayOfTestInfoContainer
    {
    }

    public partial interface IArrayOfVariableDescription
    {
    }

    public partial interface IAttributeExpressions
    {
    }

    public partial interface IAxisDef
    {
    }

    public partial interface IBaseFont
    {
    }

    public partial interface IBookmark
    {
    }

    public partial interface IBookmarkObjectLayout
    {
    }

    public partial interface IBookmarkObjectProperties
    {
    }

    public partial interface ICalculationLimits
    {
    }

    public partial interface ICellImageRepresentation
    {
    }

    public partial interface ICellVariationDef
    {
    }

    public partial interface IChartProperties
    {
    }

    public partial interface IColorAreaDef
    {
    }

    public partial interface ICondDef
    {
    }

    public partial interface ICurrentSelectionLayout
    {
    }

    public partial interface ICustomObjectLayout
    {
    }

    public partial interface ICustomObjectProperties
    {
    }

    public partial interface IDimensionSpacing
    {
    }

    public partial interface IDocLayout
    {
    }

    public partial interface IDocumentUserPermissions
    {
    }

    public partial interface IFastChange
    {
    }

    public partial interface IFieldFlags
    {
    }

    public partial interface IFrame
    {
    }

    public partial interface IGaugeSettingsDef
    {
    }

    public partial interface IGroupDescription
    {
    }

    public partial interface IImagePresentation
    {
    }

    public partial interface IInputBoxLayout
    {
    }

    public partial interface IInputDistribution
    {
    }

    public partial interface ILineArrowLayout
    {
    }

    public partial interface IListBoxLayout
    {
    }

    public partial interface IMiniChartCellSettingsDef
    {
    }

    public partial interface IMiniChartSettingsDef_OBSOLETE
    {
    }

    public partial interface IMoreSearchSettings
    {
    }

    public partial interface IMultiBoxLayout
    {
    }

    public partial interface INumberSeries
    {
    }

    public partial interface IOtherTotalSpecProp
    {
    }

    public partial interface IPopupLayoutDef
    {
    }

    public partial interface IPopupProperties
    {
    }

    public partial interface IPrintResponse
    {
    }

    public partial interface IPrinterOptions
    {
    }

    public partial interface IPublisherSchedule
    {
    }

    public partial interface IRCCell
    {
    }

    public partial interface IRCTableInfo
    {
    }

    public partial interface IRect
    {
    }

    public partial interface IReportBanding
    {
    }

    public partial interface IReportInitialSelection
    {
    }

    public partial interface IReturn10
    {
    }

    public partial interface IReturn11
    {
    }

    public partial interface IReturn12
    {
    }

    public partial interface IReturn13
    {
    }

    public partial interface IReturn2
    {
    }

    public partial interface IReturn3
    {
    }

    public partial interface IReturn4
    {
    }

    public partial interface IReturn5
    {
    }

    public partial interface IReturn6
    {
    }

    public partial interface IReturn7
    {
    }

    public partial interface IReturn8
    {
    }

    public partial interface IReturn9
    {
    }

    public partial interface ISearchObjectProperties
    {
    }

    public partial interface ISheetPermissions
    {
    }

    public partial interface ISliderLayout
    {
    }

    public partial interface ISortCriteria
    {
    }

    public partial interface IStatisticsBoxLayout
    {
    }

    public partial interface IStringValue
    {
    }

    public partial interface ITabAttributes
    {
    }

    public partial interface ITextObjectLayout
    {
    }

    public partial interface IThumbNailSettings
    {
    }

    public partial interface IUserPreferences
    {
    }

    public partial interface IVisualCuesDef
    {
    }

    public partial interface SearchObject
    {
    }

    public partial interface Variable
    {
    }

}
