' Declares the COM interop contracts of the data side: apps that test and open data files, a
' registry of those apps, document descriptors, opened documents with their entity, field and
' dataset lists, and the template-side field lists that wrap data fields. The signatures set the
' path. A filename becomes an IDataDocInfo through OpenDocInfo. That descriptor, or one derived
' from it, goes to Open with credentials and gives an IDataDoc. IDataDoc.Objects then yields the
' entity list that GetListOf narrows. Every interface is IUnknown-based and ComImport, so the
' runtime calls members by vtable slot in declaration order after the three IUnknown slots.
Imports System.Runtime.InteropServices

Namespace JaldaRex.Reporting.Interfaces

    ' The data side: data apps open data documents whose entities feed the template entities.

    <ComImport, Guid("578650FF-4A75-4913-8DD6-CC1340AED199"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IEntity
        ''' <summary>
        ''' As a read-write property, ID takes two vtable slots, getter then setter, while the
        ''' read-only ID of IReadEntity takes one, so the two interfaces share a member name but not
        ''' a slot layout.
        ''' </summary>
        Property ID As String
    End Interface

    <ComImport, Guid("8018D789-D4A5-43B6-9C31-2519B214C043"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IReadEntity
        ReadOnly Property ID As String
    End Interface

    ''' <summary>
    ''' Slots after IUnknown follow this exact order, starting with the Version getter; inserting,
    ''' removing or moving a member shifts every later slot and makes existing implementations
    ''' answer the wrong call.
    ''' </summary>
    <ComImport, Guid("0CAE3797-350F-434E-A65E-230E88F23EE7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataApp
        ReadOnly Property Version As String
        ReadOnly Property DataAppFormat As IFileFormat
        Function CanOpen(Filename As String) As Boolean
        Function CanOpenInfo(DocInfo As IDataDocInfo) As Boolean
        Function CanDeriveDocInfo(DocInfo As IDataDocInfo) As Boolean
        Function DeriveDocInfo(DocInfo As IDataDocInfo) As IDataDocInfo
        Function OpenDocInfo(Filename As String) As IDataDocInfo
        ''' <summary>
        ''' Open takes a descriptor rather than a filename, so a caller first obtains one from
        ''' OpenDocInfo or DeriveDocInfo; the credentials travel as separate arguments even though
        ''' IDataDocInfo also carries Username and Password.
        ''' </summary>
        Function Open(DocInfo As IDataDocInfo, Username As String, Password As String) As IDataDoc
        Function GetDataDocByDocInfo(DocInfo As IDataDocInfo) As IDataDoc
        Sub Run()
        ''' <summary>
        ''' Boolean parameters on these interfaces marshal by default as VARIANT_BOOL, so True
        ''' crosses as -1 and False as 0.
        ''' </summary>
        Sub Disconnect(Quit As Boolean)
    End Interface

    <ComImport, Guid("22A717B8-F2ED-4805-8530-9A8A64457E63"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataAppList
        ReadOnly Property Count As Integer
    End Interface

    <ComImport, Guid("D3F338FA-A33A-471A-AF5F-543E77FE418D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataApps
        ReadOnly Property DataApps As IDataAppList
        Sub RegisterDataApp(App As IDataApp)
        Function GetDataAppByIID(IID As Guid) As IDataApp
        Function OpenDocInfo(Filename As String) As IDataDocInfo
        ''' <summary>
        ''' Takes and returns IDataDocInfo, the same shape as IDataApp.DeriveDocInfo, so its result
        ''' can be passed straight to Open.
        ''' </summary>
        Function OpenDerivedDocInfo(DocInfo As IDataDocInfo) As IDataDocInfo
        Function Open(DocInfo As IDataDocInfo, Username As String, Password As String) As IDataDoc
        Function GetDataDocByDocInfo(DocInfo As IDataDocInfo) As IDataDoc
        Function GetDataDocByID(ID As String) As IDataDoc
        Sub DisconnectAll(QuitWherePossible As Boolean)
    End Interface

    ''' <summary>
    ''' Declares no members of its own: a ComImport interface's vtable holds only what it declares,
    ''' so calls through a DataApps reference are dispatched on IDataApps, which the runtime obtains
    ''' with a QueryInterface for that Guid.
    ''' </summary>
    <ComImport, Guid("47C97276-565B-4FE4-A8D7-8B8D86ED3977"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface DataApps
        Inherits IDataApps
    End Interface

    <ComImport, Guid("828ABD6E-1FAE-4154-AB67-755454620F5F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataDocInfo
        Property ID As String
        ReadOnly Property Filename As String
        Property Username As String
        Property Password As String
        Property Label_ As String
        ''' <summary>
        ''' Read-only here; SetCacheFile is the only member of this interface that takes a cache
        ''' date, and it takes the file and the date together. Date crosses COM as an OLE Automation
        ''' DATE.
        ''' </summary>
        ReadOnly Property CurrentCacheDate As Date
        Function IsValid() As Boolean
        Function DocSupports(IID As Guid) As Boolean
        Function CanConvertEntityNameToID(IID As Guid) As Boolean
        Function ConvertEntityNameToID(IID As Guid, EntityName As String) As String
        ''' <summary>
        ''' The validator interface declares no members, so a caller can only hold the returned
        ''' reference or cast it to another interface.
        ''' </summary>
        Function GetFilterValueValidator(EntityID As String) As IDataFilterValueValidator
        Sub SetCacheFile(CacheFile As String, CacheDate As Date)
    End Interface

    <ComImport, Guid("376085AB-700A-4935-B1A6-A325B38FBCDF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataFilterValueValidator
    End Interface

    <ComImport, Guid("E215533D-FDF1-4180-86B6-5BEAC3D03E1E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataDoc
        ReadOnly Property DocInfo As IDataDocInfo
        ReadOnly Property Objects As IDataEntityList
    End Interface

    <ComImport, Guid("6A6459F0-6F03-4424-9DA2-4A02612BEF92"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataEntityList
        Inherits IBaseList
        ''' <summary>
        ''' Redeclared with Shadows so Count gets its own slot in this vtable; without it the
        ''' inherited IBaseList.Count would be reachable only through a separate QueryInterface for
        ''' IBaseList.
        ''' </summary>
        Shadows ReadOnly Property Count As Integer
        ''' <summary>
        ''' Default property taking Object, which marshals as a VARIANT: entities(0) sends a VT_I4
        ''' and entities("x") a VT_BSTR, and the implementation has to branch on that type.
        ''' </summary>
        Default ReadOnly Property Items(IndexOrID As Object) As IDataEntity
        Function GetListOf(IID As Guid) As IDataEntityList
    End Interface

    <ComImport, Guid("B6D79CF8-2CA6-4A1C-806F-54444C5BA48F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataDocCustomDataset
        Inherits IDataDoc
        ''' <summary>
        ''' IDataDoc's members are not redeclared here, so this interface's only own slot is
        ''' CreateCustomDataset; DocInfo and Objects are called through IDataDoc.
        ''' </summary>
        Function CreateCustomDataset() As IDataCustomDataset
    End Interface

    <ComImport, Guid("0948EE34-B6B2-49FF-BD01-6C3FE58109DD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataDocFormula
        Function CreateFormula() As IDataFormula
        Function Evaluate(Formula As String) As FilterValue
    End Interface

    Public Structure FilterValue
    End Structure

    <ComImport, Guid("47ED4E2C-E973-43A0-83DF-B8FFBE16FA9F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataFormula
        Inherits IDataSingleValue
        Property Formula As String
    End Interface

    Partial Public Interface IDataTitle
        Inherits IDataSingleValue
    End Interface

    <ComImport, Guid("CCF42042-84E5-45C1-BCA5-0A2946CC1D49"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataCustomPropertiesEntity
        ''' <summary>
        ''' Definitions come back as an IPropertyDefList indexed by an Object argument, while values
        ''' go in as an IPropertyValueList keyed by string, so the two directions use different list
        ''' types.
        ''' </summary>
        Function GetCustomProperties() As IPropertyDefList
        Sub SetCustomPropertiesValues(Values As IPropertyValueList)
    End Interface

    <ComImport, Guid("79E3EB9B-1E3A-40F5-BE5D-FE58814536FB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataSomething
    End Interface

    <ComImport, Guid("296800C1-C53F-4D15-A073-4703D1F24298"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataField
        Inherits IReadEntity
        Shadows ReadOnly Property ID As String
        ReadOnly Property DataType As DataType
        ''' <summary>
        ''' Format and KeepSourceFormats are read-write here, each taking a getter and a setter
        ''' slot, but read-only on ITemplateField.
        ''' </summary>
        Property Format As String
        Property KeepSourceFormats As Boolean
    End Interface

    <ComImport, Guid("014CD611-7193-42C7-A55C-DC03DAC23B5B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataFieldList
        Inherits IDataEntityList
        Shadows ReadOnly Property Count As Integer
        ''' <summary>
        ''' Only Count and Items are redeclared, now typed to IDataField; GetListOf stays reachable
        ''' only through IDataEntityList.
        ''' </summary>
        Shadows Default ReadOnly Property Items(Index As Object) As IDataField
    End Interface

    <ComImport, Guid("7F4B5F5D-AB92-4D7F-A69F-E3BB5E35C110"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataCustomDataset
        Inherits IDataDataset
        Shadows ReadOnly Property Fields As IDataFieldList
        ''' <summary>
        ''' Redeclared without the Optional defaults that IDataDataset.HasFields has, so a call
        ''' through this interface must pass both arguments.
        ''' </summary>
        Shadows Function HasFields(NumberOfFields As Integer, AtLeast As Boolean) As Boolean
        Sub AddField(Field As IDataField)
        Shadows Function GetCursor() As IDataDatasetCursor
    End Interface

    ' ---- Template entities of the engine side ----

    <ComImport, Guid("1D3924D4-E61F-4F8B-A3BD-F8884F1F6E49"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateFieldList
        Inherits IBaseList
        Shadows ReadOnly Property Count As Integer
        Default ReadOnly Property Items(Index As Object) As ITemplateField
    End Interface

    <ComImport, Guid("ED74443D-B23A-43AB-BAAE-3A51895C3F12"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateCustomFieldList
        Inherits ITemplateFieldList
        Shadows ReadOnly Property Count As Integer
        ''' <summary>
        ''' The ITemplateField returned here is the type Remove accepts, so a field created through
        ''' NewDataField can later be passed back to Remove.
        ''' </summary>
        Function NewDataField(DataField As IDataField) As ITemplateField
        Sub Remove(TemplateField As ITemplateField)
    End Interface

    <ComImport, Guid("63CF8FEF-794E-47DB-BFFC-F88AE2B368DE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateCustomDataset
        Inherits ITemplateDataset
        Shadows ReadOnly Property DataDataset As IDataDataset
        ''' <summary>
        ''' Only DataDataset and Fields are redeclared; Name from ITemplateEntity is not in this
        ''' vtable.
        ''' </summary>
        Shadows ReadOnly Property Fields As ITemplateFieldList
    End Interface

    <ComImport, Guid("CE581435-2AC6-48F5-97A7-1468BF4F315C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateEntityArray
        ReadOnly Property Count As Integer
        ''' <summary>
        ''' Same members as ITemplateEntityList but a different Guid, so an object that implements
        ''' one need not answer QueryInterface for the other.
        ''' </summary>
        Default ReadOnly Property Items(IndexOrID As Object) As ITemplateEntity
    End Interface

    <ComImport, Guid("89F1A5C2-27D2-4C8E-A5CE-37F2C25C00F3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateDataEntity
        Inherits ITemplateEntity
    End Interface

    <ComImport, Guid("DA98767F-A9E5-4728-8F58-437F59CABC80"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateFormula
        Inherits ITemplateEntity
    End Interface

    <ComImport, Guid("C81FACA7-3325-4F3B-8872-5A9B0F1C4BE8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ITemplateSomething
        Inherits ITemplateEntity
    End Interface

    <ComImport, Guid("15DFAD8B-19FB-4779-BFBF-932C683BD596"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatEx2Editable
        Inherits IFileFormatEx2, IReadEntity
    End Interface

    <ComImport, Guid("6C3A995E-3CD0-46B4-BEC4-44FB4FA2AECF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataFiltersBackup
    End Interface

    <ComImport, Guid("CD2F4BA7-050A-4B8F-B0D0-526CC0D73500"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataFilterList
    End Interface

    <ComImport, Guid("2AD44245-C146-4D38-AD5F-B9110AE4CE7B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataAppGenerator
    End Interface

    ' ---- Host services the engine side's App names ----

    <ComImport, Guid("72E82351-C845-4792-923F-90B3BF41FD02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface ILoggerEx
    End Interface

    <ComImport, Guid("751F8696-90F8-450E-82D2-6EC52EBDA32F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IPdfPrinter
    End Interface

    Public Structure PdfPrinterSettings
    End Structure

End Namespace
