' Declares the COM contract between the host and the reporting apps: the host application hands
' out the reporting registry, apps and file formats register with it, files open into
' IReportingFile, and a template exposes its entities, bands and data documents. Tags tie template
' entities to data objects. IReportingFile.GetTags takes a template's entity list and returns a
' TagList whose ITag items receive the output file in PrepareOutput and expose Produce, and
' dataset tags walk rows by First and Next. Output settings come back as the memberless
' IFileFormatProperties and are reached by casting to the capability interfaces below it. Every
' interface is IUnknown-based, so members are called by vtable slot in declaration order.
Imports System.Runtime.InteropServices

Namespace JaldaRex.Reporting.Interfaces

    ' The reporting contract between the host (registry, engine, data side) and the reporting apps.
    ' Each interface has its own fixed GUID: JaldaRex.Reporting maps interfaces by Type.GUID.

    <ComImport, Guid("94FC3868-E9AB-48E9-A302-19EDC5B52CBD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IBaseList
        ''' <summary>
        ''' Lists that inherit this redeclare Count with Shadows so it also occupies a slot in their
        ''' own vtable.
        ''' </summary>
        ReadOnly Property Count As Integer
    End Interface

    ' ---- Host and registry ----

    <ComImport, Guid("4435996A-053F-4245-B559-85434DCCDB16"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IApplication
        ''' <summary>
        ''' Returns the Reporting interface, whose CoClass attribute also lets a caller construct
        ''' one directly.
        ''' </summary>
        Function GetReporting() As Reporting
        Function GetTemporaryPath() As String
    End Interface

    ''' <summary>
    ''' Adds no slots; members used through an App reference are dispatched on IApplication after a
    ''' QueryInterface for its Guid.
    ''' </summary>
    <ComImport, Guid("1C0D9F07-83E4-41AC-BACA-5A4DB238FD76"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface App
        Inherits IApplication
    End Interface

    <ComImport, Guid("C5A3E9EA-3657-485F-B9A9-0CFCF0A5A314"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IReporting
        Sub RegisterApp(App As IReportingApp)
        ''' <summary>
        ''' Three ways to register a format, each returning the IFileFormat handle: extension and
        ''' name strings, an IFileFormatEx2 object supplying its own values, or a FileFormatInfo
        ''' structure passed by value.
        ''' </summary>
        Function RegisterFileFormat(Extension As String, Name As String, EnableFilter As Boolean) As IFileFormat
        Function RegisterFileFormatEx(FileFormat As IFileFormatEx2, EnableFilter As Boolean) As IFileFormat
        Function RegisterFileFormatInfo(Info As FileFormatInfo, EnableFilter As Boolean) As IFileFormat
        Function GetFileFormat(Extension As String) As IFileFormat
        ''' <summary>
        ''' Needs an IFileFormat, so a caller resolves one first, for example from GetFileFormat or
        ''' a Register call.
        ''' </summary>
        Function OpenFile(Filename As String, Format As IFileFormat) As IReportingFile
        ''' <summary>
        ''' Takes the template format as well as the output format, and returns the clonable variant
        ''' of the properties, unlike IReportingApp.GetOutputFormatProperties, which returns the
        ''' plain base interface.
        ''' </summary>
        Function GetOutputFormatProperties(TemplateFormat As IFileFormat, OutputFormat As IFileFormat, Values As IPropertyValueList) As IFileFormatPropertiesClonable
    End Interface

    ''' <summary>
    ''' With CoClass, VB lets New Reporting() create an instance of the class named in the attribute
    ''' and hands it back typed as this interface.
    ''' </summary>
    <ComImport, Guid("8E97EA43-D785-48FB-828D-452A4083E410"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), CoClass(GetType(ReportingClass))>
    Public Interface Reporting
        Inherits IReporting
    End Interface

    ' ---- Apps and files ----

    <ComImport, Guid("0DE17181-3086-413F-8B15-FD1B74D3F58F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IReportingApp
        Function CanOpenFile(Filename As String) As Boolean
        Function CanOpenExtension(Extension As String) As Boolean
        Function NewFile() As IReportingFile
        Function OpenFile(Filename As String) As IReportingFile
        ''' <summary>
        ''' Takes the template itself, so the offered list can differ per template; the returned
        ''' list is indexed by an Object argument, marshaled as a VARIANT, that can carry a position
        ''' or a string.
        ''' </summary>
        Function GetOutputFormats(Template As ITemplate) As IFileFormatList
        ''' <summary>
        ''' FileFormatBaseProperties is an interface despite its name. The result is the memberless
        ''' base, which callers cast to a capability interface such as
        ''' IFileFormatPropertiesCompression. Each cast is a QueryInterface and throws
        ''' InvalidCastException if the object lacks that interface.
        ''' </summary>
        Function GetOutputFormatProperties(OutputFormat As IFileFormat, FileFormatBaseProps As FileFormatBaseProperties) As IFileFormatProperties
    End Interface

    <ComImport, Guid("750DF2CB-857A-4046-8077-D687CCD526AA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IReportingFile
        Function Clone() As IReportingFile
        ''' <summary>
        ''' The template's entity list goes in and a TagList of ITag objects comes out.
        ''' </summary>
        Function GetTags(TemplateEntities As ITemplateEntityList) As TagList
        Sub SaveTo(Filename As String)
        ''' <summary>
        ''' SaveToEx adds an output format and its properties; SaveTo takes only a filename.
        ''' </summary>
        Sub SaveToEx(OutputName As String, OutputFormat As IFileFormat, Properties As IFileFormatProperties)
    End Interface

    ' ---- File formats ----

    <ComImport, Guid("AF13F4FB-EAF8-472B-94BE-4A150B114282"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormat
        ReadOnly Property Extension As String
        ReadOnly Property Name As String
    End Interface

    <ComImport, Guid("085EDD17-404D-4117-A4FC-147B4F0DF042"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatEx
        Inherits IFileFormat
        ''' <summary>
        ''' Extension and Name are redeclared first and in IFileFormat's order, so this vtable
        ''' starts with the same two getters and a pointer to it lines up with IFileFormat's layout.
        ''' </summary>
        Shadows ReadOnly Property Extension As String
        Shadows ReadOnly Property Name As String
        ReadOnly Property GroupName As String
        ReadOnly Property HasIconStream As Boolean
        ''' <summary>
        ''' Returns Object, which marshals as a VARIANT, so its concrete type is set by the
        ''' implementation; HasIconStream is exposed as a separate flag beside it.
        ''' </summary>
        Function GetIconStream() As Object
        ReadOnly Property TemplateIsFile As Boolean
        ReadOnly Property Kind As FileFormatKind
    End Interface

    <ComImport, Guid("E2B01C89-4DD4-4C48-9AC3-9439EF590D54"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatEx2
        Inherits IFileFormatEx
        ''' <summary>
        ''' All seven IFileFormatEx members are repeated in order before the two new ones, giving
        ''' slots 3 Extension, 4 Name, 5 GroupName, 6 HasIconStream, 7 GetIconStream, 8
        ''' TemplateIsFile, 9 Kind, 10 CustomShortName and 11 SortName after IUnknown's 0 to 2.
        ''' </summary>
        Shadows ReadOnly Property Extension As String
        Shadows ReadOnly Property Name As String
        Shadows ReadOnly Property GroupName As String
        Shadows ReadOnly Property HasIconStream As Boolean
        Shadows Function GetIconStream() As Object
        Shadows ReadOnly Property TemplateIsFile As Boolean
        Shadows ReadOnly Property Kind As FileFormatKind
        ReadOnly Property CustomShortName As String
        ReadOnly Property SortName As String
    End Interface

    <ComImport, Guid("F2026117-5772-4F2B-B504-6681E060A7AE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatList
        ReadOnly Property Count As Integer
        Default ReadOnly Property Items(IndexOrExtension As Object) As IFileFormat
    End Interface

    ''' <summary>
    ''' Value counterpart of IFileFormatEx2 used by RegisterFileFormatInfo: it holds Extension,
    ''' Name, GroupName, CustomShortName, SortName and Kind but no icon or TemplateIsFile data.
    ''' </summary>
    Public Structure FileFormatInfo
        Public Extension As String
        Public Name As String
        Public GroupName As String
        Public CustomShortName As String
        Public SortName As String
        Public Kind As FileFormatKind
    End Structure

    <ComImport, Guid("7D0ECC97-5486-45E9-B897-DDF12129FDB4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface FileFormatBaseProperties
        ''' <summary>
        ''' Returns a raw IntPtr, so the runtime creates no wrapper and manages no reference count
        ''' for it; the receiver converts it itself, for example with Marshal.GetObjectForIUnknown.
        ''' </summary>
        Function GetPropertiesStub(PropertiesIID As Guid) As IntPtr
    End Interface

    <ComImport, Guid("CC91B425-1894-4F05-94A4-19BB683BB927"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatProperties
    End Interface

    <ComImport, Guid("8543EB79-94C2-43EB-8E1D-F438E025DC74"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatPropertiesClonable
        Inherits IFileFormatProperties
        ''' <summary>
        ''' Clone returns the clonable type again, so a clone can itself be cloned or passed on as
        ''' IFileFormatProperties.
        ''' </summary>
        Function Clone() As IFileFormatPropertiesClonable
    End Interface

    <ComImport, Guid("09905AD1-033C-467B-BA01-E1C8D9E99FF2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatPropertiesCompression
        Inherits IFileFormatProperties
        ''' <summary>
        ''' Level uses FileFormatCompressionLevel, where Medium and Normal are the same value 3.
        ''' </summary>
        Property Level As FileFormatCompressionLevel
    End Interface

    <ComImport, Guid("BF2E6475-99FB-4BCB-A3E2-BE42EEEE1A02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatPropertiesEncryption
        Inherits IFileFormatProperties
        Property Enabled As Boolean
        Property Password As String
        Property Use As FileFormatEncryptionUse
    End Interface

    ''' <summary>
    ''' Repeats Enabled, Password and Use in the same order as IFileFormatPropertiesEncryption and
    ''' appends PasswordWrite. It inherits only IFileFormatProperties, though, so it has its own
    ''' Guid and a successful cast to one interface does not imply the other.
    ''' </summary>
    <ComImport, Guid("B0A119F1-0150-4FD1-8E88-94090EF2C19C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatPropertiesEncryptionWrite
        Inherits IFileFormatProperties
        Property Enabled As Boolean
        Property Password As String
        Property Use As FileFormatEncryptionUse
        Property PasswordWrite As String
    End Interface

    <ComImport, Guid("3EFD0FF6-C1CC-47BF-A1B9-B54695637F19"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatPropertiesColoration
        Inherits IFileFormatProperties
        Property ColorDept As FileFormatColoration
    End Interface

    <ComImport, Guid("DC546970-0837-4E93-BF0B-736F1A96E100"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatPropertiesMultipaging
        Inherits IFileFormatProperties
        Property EnableMultipage As Boolean
    End Interface

    <ComImport, Guid("798BCF4A-E993-4A7B-B2C3-13E380BF6E22"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatPropertiesDelimitationCharacter
        Inherits IFileFormatProperties
        Property Separator As String
    End Interface

    <ComImport, Guid("EB62D980-A756-4224-A3D8-1F5E5B870D66"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatPropertiesCustomPages
        Inherits IFileFormatProperties
        Property PageRange As String
    End Interface

    ' ---- Tags ----

    <ComImport, Guid("4D4C09D0-5F6C-4EC3-A55C-679423012130"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITag
        ''' <summary>
        ''' Produce takes no arguments, so it works only from state the tag object already holds.
        ''' </summary>
        Sub PrepareOutput(Output As IReportingFile)
        Sub Produce()
    End Interface

    <ComImport, Guid("1CBB5AE2-D6F8-4429-9EEF-53D3E16A0C6C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITagList
        ''' <summary>
        ''' Add comes first in this vtable, ahead of Count and the default Items property, whose
        ''' Object index marshals as a VARIANT.
        ''' </summary>
        Sub Add(Tag As ITag)
        Shadows ReadOnly Property Count As Integer
        Default ReadOnly Property Items(IndexOrID As Object) As ITag
    End Interface

    ''' <summary>
    ''' TagList is the type GetTags, ITemplate.GetBands and ITagGroup.Tags return; it adds no slots,
    ''' so its members are dispatched on ITagList.
    ''' </summary>
    <ComImport, Guid("A09F0C3E-09AA-41C4-9590-456CD00707F9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface TagList
        Inherits ITagList
    End Interface

    <ComImport, Guid("673FD3F2-8D2F-45B9-A087-02C9C85C08AF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITagGroup
        ReadOnly Property Tags As TagList
        Sub PostPrepareOutput()
        Sub FinalizeOutput()
    End Interface

    <ComImport, Guid("556514F7-BBCD-4295-89D2-402DC34F0B1B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITagTemplateEntity
        ReadOnly Property TemplateEntity As ITemplateEntity
    End Interface

    <ComImport, Guid("E3A3EE1B-01E6-4664-A72A-A1AE16A437FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITagDataset
        ReadOnly Property Dataset As IDataDataset
        ReadOnly Property TemplateEntity As ITemplateEntity
        ''' <summary>
        ''' First takes a RowCount here, while IDataDatasetCursor.First takes none and exposes
        ''' RowCount as a property instead.
        ''' </summary>
        Sub First(RowCount As Integer)
        Sub [Next]()
    End Interface

    <ComImport, Guid("0071E159-0016-4522-B026-F04E63A369B1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITagField
        ReadOnly Property DataObj As IDataObj
        ReadOnly Property TemplateEntity As ITemplateEntity
        ''' <summary>
        ''' Optimize takes an IDataSingleValue, the same type IDataDatasetCursor.TryOptimizeTag
        ''' returns through its Out parameter, so that result can be handed straight in.
        ''' </summary>
        Sub Optimize(OptimizedSingleValue As IDataSingleValue)
    End Interface

    <ComImport, Guid("9B903EE9-340F-4DC3-BD61-DEF44591E3D2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITagTemplateImage
        ReadOnly Property TemplateEntity As ITemplateEntity
        ''' <summary>
        ''' Fallback and KeepAspectRatio use enums with alias names; for example
        ''' KeepAspectRatio.FitInside, Both and KeepLeftDown all arrive as 1.
        ''' </summary>
        ReadOnly Property Fallback As FallbackOperation
        ReadOnly Property KeepAspectRatio As KeepAspectRatio
        ReadOnly Property WidthMM As Double
        ReadOnly Property HeightMM As Double
        ReadOnly Property Zoom As Double
        ReadOnly Property DefaultDpi As Integer
    End Interface

    ' ---- Template side ----

    <ComImport, Guid("56E71A2F-265B-4635-8827-8147612F6D4E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplate
        ''' <summary>
        ''' Template exposes the file object read-only while TemplateFile is a read-write string, so
        ''' the interface has a getter and a setter slot for the string but only a getter for the
        ''' object.
        ''' </summary>
        ReadOnly Property Template As IReportingFile
        Property TemplateFile As String
        ReadOnly Property Format As IFileFormat
        ReadOnly Property Entities As ITemplateEntityList
        Function GetBands() As TagList
        Function GetDataDocs() As ITemplateDataDocList
        Sub BeginProduce()
        Sub EndProduce()
    End Interface

    <ComImport, Guid("605AC08B-681B-4E94-9937-24AE5F32A05F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateDataDocList
        Sub BeginProduce()
        Sub EndProduce()
    End Interface

    <ComImport, Guid("3101550D-9BE6-43AB-A494-F2A2869ACD3E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateEntityList
        ReadOnly Property Count As Integer
        Default ReadOnly Property Items(IndexOrID As Object) As ITemplateEntity
    End Interface

    <ComImport, Guid("01274859-2B97-44FE-B3AE-4FE857F9C203"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateEntity
        ReadOnly Property Name As String
    End Interface

    <ComImport, Guid("CBAD0684-231C-45F3-BAA1-C593765F656C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateSingleValue
        Inherits ITemplateEntity
        ''' <summary>
        ''' Redeclares nothing from ITemplateEntity, so Name is called through that interface; the
        ''' only own slot is the DataSingleValue getter.
        ''' </summary>
        ReadOnly Property DataSingleValue As IDataSingleValue
    End Interface

    <ComImport, Guid("2AFD9A50-1530-459A-A7B0-2E6CEEF05E5A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateDataObjEntity
        Inherits ITemplateEntity
        ReadOnly Property DataObj As IDataObj
    End Interface

    <ComImport, Guid("C30FBB24-7367-4455-A9FA-1C1F57377D76"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateDataset
        Inherits ITemplateEntity
        ReadOnly Property DataDataset As IDataDataset
        ''' <summary>
        ''' Fields returns ITemplateFieldList, whose default Items property yields ITemplateField.
        ''' </summary>
        ReadOnly Property Fields As ITemplateFieldList
    End Interface

    <ComImport, Guid("DAB3B181-5565-4396-B0B7-CB9CEC1555E8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateField
        Inherits ITemplateEntity
        ''' <summary>
        ''' Format and KeepSourceFormats are read-only here, though the IDataField behind DataField
        ''' exposes both as read-write.
        ''' </summary>
        ReadOnly Property DataField As IDataField
        ReadOnly Property DataObj As IDataObj
        ReadOnly Property Format As String
        ReadOnly Property KeepSourceFormats As Boolean
    End Interface

    <ComImport, Guid("75C034C8-E6E0-42B4-A878-4FFCD0C4709B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateTable
        Inherits ITemplateEntity
        ReadOnly Property DataTable As IDataTable
        ''' <summary>
        ''' Columns is typed as the general ITemplateEntityList, not a column list, so items come
        ''' back as ITemplateEntity and need a cast to ITemplateColumn.
        ''' </summary>
        ReadOnly Property Columns As ITemplateEntityList
        ReadOnly Property KeepSourceFormats As Boolean
    End Interface

    <ComImport, Guid("0A05AF28-D814-4DA6-971C-1AACA9BEDBDF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateColumn
        Inherits ITemplateEntity
        ReadOnly Property DataColumn As IDataColumn
        ''' <summary>
        ''' Each column holds a reference back to its ITemplateTable, which in turn lists its
        ''' columns.
        ''' </summary>
        ReadOnly Property Table As ITemplateTable
        ReadOnly Property Format As String
        ReadOnly Property KeepSourceFormats As Boolean
    End Interface

    <ComImport, Guid("63BA2F11-8E18-43C0-B5A6-7614C88AD593"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateCell
        Inherits ITemplateEntity
        ReadOnly Property DataCell As IDataCell
        ReadOnly Property Format As String
        ReadOnly Property KeepSourceFormats As Boolean
    End Interface

    <ComImport, Guid("AAD714F5-3959-42BD-82D9-144030E7A160"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateImage
        Inherits ITemplateEntity
        ReadOnly Property DataImage As IDataImage
    End Interface

    ' ---- Data side ----

    <ComImport, Guid("A60FB6D3-9EF3-4679-9AE6-29B930E5F116"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataObj
        ReadOnly Property DataDoc As IDataDoc
    End Interface

    <ComImport, Guid("1BDB3828-E480-4518-95F1-BBA96AE9724A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataEntity
        Inherits IDataObj
        ''' <summary>
        ''' DataDoc is redeclared first so this vtable starts like IDataObj's.
        ''' </summary>
        Shadows ReadOnly Property DataDoc As IDataDoc
        ReadOnly Property ID As String
        ReadOnly Property Name As String
        ReadOnly Property Label As String
        ReadOnly Property IsSystem As Boolean
    End Interface

    <ComImport, Guid("F42B6544-CEB7-437C-8D49-D6C1626C55DC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataSingleValue
        ''' <summary>
        ''' Value returns Object, marshaled as a VARIANT, with DisplayValue as a string alongside
        ''' it.
        ''' </summary>
        ReadOnly Property Value As Object
        ReadOnly Property DisplayValue As String
    End Interface

    ''' <summary>
    ''' Inherits IDataFieldList but redeclares none of its members, and also exposes Fields, so
    ''' fields are reachable both through Fields and by casting the dataset itself.
    ''' </summary>
    <ComImport, Guid("0F94DC45-CE18-4360-A088-110BFF3A9B7E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataDataset
        Inherits IDataFieldList
        ''' <summary>
        ''' VB compiles the defaults into the caller: HasFields() sends NumberOfFields 1 and AtLeast
        ''' True.
        ''' </summary>
        Function HasFields(Optional NumberOfFields As Integer = 1, Optional AtLeast As Boolean = True) As Boolean
        ReadOnly Property Fields As IDataFieldList
        Function GetCursor() As IDataDatasetCursor
    End Interface

    <ComImport, Guid("1B66A08C-2DA5-4DB8-9903-DB2CF685DE70"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataDatasetCursor
        Sub First()
        Sub [Next]()
        Sub Reset()
        ReadOnly Property EOF As Boolean
        ReadOnly Property RowCount As Integer
        Sub AddChildDataset(ChildCursor As IDataDatasetCursor)
        ''' <summary>
        ''' The Out attribute makes the ByRef argument flow only from callee to caller, so whatever
        ''' the caller had in it is not sent; the Boolean result is returned separately.
        ''' </summary>
        Function TryOptimizeTag(Tag As ITag, <Out> ByRef OptimizedSingleValue As IDataSingleValue) As Boolean
        Function TryOptimizeSingleValue(DataField As IDataField, <Out> ByRef DataSingleValue As IDataSingleValue) As Boolean
    End Interface

    <ComImport, Guid("87CA4930-0F55-406E-82E4-B4D1C81217FF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataTable
        Inherits IDataColumnList
        ReadOnly Property Columns As IDataColumnList
        ''' <summary>
        ''' Unlike IDataDataset.HasFields, HasColumns has no Optional defaults, so both arguments
        ''' are always required.
        ''' </summary>
        Function HasColumns(NumberOfColumns As Integer, AtLeast As Boolean) As Boolean
        ReadOnly Property IsEmpty As Boolean
        Property KeepSourceFormats As Boolean
    End Interface

    <ComImport, Guid("E9BC3FF9-CDD5-4B82-813F-11ACC31EDA01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataColumnList
        Inherits IDataEntityList
        Shadows ReadOnly Property Count As Integer
        Shadows Default ReadOnly Property Items(Index As Object) As IDataColumn
    End Interface

    <ComImport, Guid("6BFEE13E-05A5-47B4-BF12-9C734C5F1047"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataColumn
        Inherits IReadEntity, IExportToBiff, IExportToCsv
        ''' <summary>
        ''' Only ID is redeclared; ExportToBiff and ExportToCsv are dispatched on their own
        ''' interfaces, each after a QueryInterface, and IExportToFile is not among the bases.
        ''' </summary>
        Shadows ReadOnly Property ID As String
        Property Format As String
        Property KeepSourceFormats As Boolean
        ReadOnly Property DataTable As IDataTable
        ReadOnly Property Index As Integer
    End Interface

    <ComImport, Guid("943D2A5A-1D7B-4ABE-B6F3-D111E77A468E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataCells
        ''' <summary>
        ''' A cell returned here carries Row, Column and its IDataCells container, so it can be
        ''' traced back to where it came from.
        ''' </summary>
        Function GetDataCell(Row As Integer, Column As Integer) As IDataCell
    End Interface

    <ComImport, Guid("9F4DC721-AA0B-42CB-9F1F-26678593B2A1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataCell
        ReadOnly Property ID As String
        Property Format As String
        Property KeepSourceFormats As Boolean
        ReadOnly Property Row As Integer
        ReadOnly Property Column As Integer
        ReadOnly Property DataCells As IDataCells
    End Interface

    <ComImport, Guid("44C37980-FEC6-4BB9-AB22-58322FAEDFD6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataImage
    End Interface

    <ComImport, Guid("E52508D4-05D0-4B37-8667-DCD3D37E697F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IExportToBiff
        Function ExportToBiff() As String
    End Interface

    <ComImport, Guid("E7A00842-6D4F-493E-A8C3-11BEE6ED2362"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IExportToCsv
        Function ExportToCsv() As String
    End Interface

    <ComImport, Guid("1E213912-B646-4FBB-91E1-1D10E5E44E46"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IExportToFile
        Function ExportToFile() As String
    End Interface

    ' ---- Custom properties ----

    <ComImport, Guid("BAB52900-F8D6-47C4-9E62-971EB724AE95"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPropertyValueList
        ReadOnly Property Count As Integer
        ''' <summary>
        ''' Contains and GetValue take a PropertyType next to the key; GetValue also takes a
        ''' DefaultValue, and both that argument and the result marshal as VARIANTs.
        ''' </summary>
        Function Contains(Key As String, ValueType As PropertyType) As Boolean
        Function GetValue(Key As String, ValueType As PropertyType, DefaultValue As Object) As Object
        ''' <summary>
        ''' A Sub with no result: its output goes into the list passed in.
        ''' </summary>
        Sub CloneTo(OtherList As IPropertyValueList)
        ''' <summary>
        ''' Typed parameterized properties, one per PropertyType member; a setter call such as
        ''' Integers("n") = 5 passes both the key and the value to the put slot.
        ''' </summary>
        Property Bools(Key As String) As Boolean
        Property Integers(Key As String) As Integer
        Property Floats(Key As String) As Double
        Property Strings(Key As String) As String
        ReadOnly Property Values(Key As String) As Object
    End Interface

    <ComImport, Guid("6F09C160-9756-4CEA-A5E0-DC648CA5A854"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPropertyDef
        Property Value As Object
    End Interface

    <ComImport, Guid("E79F0278-2025-4053-8724-4D7D7E027942"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPropertyDefList
        Default ReadOnly Property Items(IndexOrName As Object) As IPropertyDef
    End Interface

    <ComImport, Guid("6319EDFA-EB54-4621-9895-7A83F5F780F3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPropertyDefListEvents
        Sub OnListChange()
    End Interface

    <ComImport, Guid("4501A659-E4E0-48A9-A4FE-DBC3D1E9CB0C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPropertyDefValueList
        ReadOnly Property Count As Integer
        ''' <summary>
        ''' Descriptions and Values are parallel Integer-indexed properties sharing Count.
        ''' </summary>
        ReadOnly Property Descriptions(Index As Integer) As String
        ReadOnly Property Values(Index As Integer) As Object
    End Interface

    <ComImport, Guid("BA6145A6-87CA-42C4-AC99-F311AE1627F4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPropertyDefLink
    End Interface

    <ComImport, Guid("2C2144D5-DD8B-4B0A-A03C-666A875D8B1E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPropertyDefUtility
    End Interface

End Namespace
