Imports System.Collections.Generic
Imports System.Runtime.InteropServices

Namespace JaldaRex.Reporting.Interfaces

    ' What the PixelPerfect app (031) calls beyond the rest of the contract: an image exported to a
    ' file, the title marker of single values, a column's data type, and the registered formats.

    <ComImport, Guid("4855731B-2D16-49AD-886F-EDE5733B6B61"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IExportToImage
        Function ExportToImage() As String
    End Interface

    <ComImport, Guid("D98FFB14-F8C6-4476-BE84-3F1B8CEBE1D1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IDataTitle
    End Interface

    Partial Public Interface IDataColumn
        ReadOnly Property DataType As DataType
    End Interface

    Partial Public Interface IReporting
        ReadOnly Property RegisteredFormats As IEnumerable(Of IFileFormat)
    End Interface

    Partial Public Class ReportingClass

        ''' <summary>A snapshot of the registered formats.</summary>
        Public ReadOnly Property RegisteredFormats As IEnumerable(Of IFileFormat) Implements IReporting.RegisteredFormats
            Get
                SyncLock SyncRoot
                    Return New List(Of IFileFormat)(Formats.Values)
                End SyncLock
            End Get
        End Property
    End Class

End Namespace
