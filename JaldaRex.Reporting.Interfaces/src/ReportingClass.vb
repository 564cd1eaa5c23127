Imports System.Collections.Generic
Imports System.Runtime.InteropServices

Namespace JaldaRex.Reporting.Interfaces

    ''' <summary>
    ''' The process registry of reporting apps and file formats. The apps' ModuleInitializer.Run
    ''' registers into it; the engine side looks formats up, opens templates through the app that
    ''' takes their extension and asks that app for output format properties. Every instance works
    ''' on the same process-wide lists.
    ''' </summary>
    <ComVisible(True), Guid("5E0B7C41-2D6A-4F0E-9B3C-71A2C4D8E6F0"), ClassInterface(ClassInterfaceType.None)>
    Public Class ReportingClass
        Implements Reporting

        Private Shared ReadOnly SyncRoot As New Object()
        Private Shared ReadOnly Apps As New List(Of IReportingApp)()
        Private Shared ReadOnly Formats As New Dictionary(Of String, RegisteredFileFormat)()

        ''' <summary>"XLSX", ".xlsx" and " xlsx" all become "xlsx".</summary>
        Friend Shared Function NormalizeExtension(extension As String) As String
            Dim e = If(extension, "").Trim()
            If e.StartsWith(".") Then e = e.Substring(1)
            Return e.Trim().ToLowerInvariant()
        End Function

        Public Sub RegisterApp(App As IReportingApp) Implements IReporting.RegisterApp
            If App Is Nothing Then Throw New ArgumentNullException(NameOf(App))
            SyncLock SyncRoot
                If Not Apps.Contains(App) Then Apps.Add(App)
            End SyncLock
        End Sub

        Public Function RegisterFileFormat(Extension As String, Name As String, EnableFilter As Boolean) As IFileFormat Implements IReporting.RegisterFileFormat
            Return Register(New RegisteredFileFormat(NormalizeExtension(Extension), Name, 0))
        End Function

        Public Function RegisterFileFormatEx(FileFormat As IFileFormatEx2, EnableFilter As Boolean) As IFileFormat Implements IReporting.RegisterFileFormatEx
            If FileFormat Is Nothing Then Throw New ArgumentNullException(NameOf(FileFormat))
            Return Register(New RegisteredFileFormat(NormalizeExtension(FileFormat.Extension), FileFormat.Name, 2))
        End Function

        Public Function RegisterFileFormatInfo(Info As FileFormatInfo, EnableFilter As Boolean) As IFileFormat Implements IReporting.RegisterFileFormatInfo
            Return Register(New RegisteredFileFormat(NormalizeExtension(Info.Extension), Info.Name, 1))
        End Function

        ''' <summary>
        ''' An extension registered again keeps its first entry unless the new one is richer (display
        ''' info over a plain extension, a format object over both); a nameless one is named after its extension.
        ''' </summary>
        Private Shared Function Register(format As RegisteredFileFormat) As IFileFormat
            If format.Extension = "" Then Throw New ArgumentException("A file format needs an extension.")
            SyncLock SyncRoot
                Dim existing As RegisteredFileFormat = Nothing
                If Formats.TryGetValue(format.Extension, existing) AndAlso existing.Rank >= format.Rank Then Return existing
                Formats(format.Extension) = format
                Return format
            End SyncLock
        End Function

        Public Function GetFileFormat(Extension As String) As IFileFormat Implements IReporting.GetFileFormat
            Dim format As RegisteredFileFormat = Nothing
            SyncLock SyncRoot
                If Formats.TryGetValue(NormalizeExtension(Extension), format) Then Return format
            End SyncLock
            Throw New ArgumentException(String.Format("No file format is registered for '{0}'.", Extension), NameOf(Extension))
        End Function

        ''' <summary>The first registered app that takes ".ext" opens the file.</summary>
        Private Shared Function GetApp(format As IFileFormat) As IReportingApp
            If format Is Nothing Then Throw New ArgumentNullException(NameOf(format))
            Dim dotted = "." & NormalizeExtension(format.Extension)
            SyncLock SyncRoot
                For Each app In Apps
                    If app.CanOpenExtension(dotted) Then Return app
                Next
            End SyncLock
            Throw New NotSupportedException(String.Format("No reporting app is registered for '{0}'.", dotted))
        End Function

        Public Function OpenFile(Filename As String, Format As IFileFormat) As IReportingFile Implements IReporting.OpenFile
            Return GetApp(Format).OpenFile(Filename)
        End Function

        ''' <summary>
        ''' The app of the template's format decides whether the output format takes properties
        ''' (Nothing when it takes none); the properties read and write the given values.
        ''' </summary>
        Public Function GetOutputFormatProperties(TemplateFormat As IFileFormat, OutputFormat As IFileFormat, Values As IPropertyValueList) As IFileFormatPropertiesClonable Implements IReporting.GetOutputFormatProperties
            Dim app = GetApp(TemplateFormat)
            Dim properties = New OutputFormatProperties(app, OutputFormat, Values)
            Return If(app.GetOutputFormatProperties(OutputFormat, properties) Is Nothing, Nothing, properties)
        End Function

        Private NotInheritable Class RegisteredFileFormat
            Implements IFileFormat

            Public ReadOnly Rank As Integer
            Private ReadOnly _extension As String
            Private ReadOnly _name As String

            Public Sub New(extension As String, name As String, rank As Integer)
                _extension = extension
                _name = If(String.IsNullOrWhiteSpace(name), extension, name.Trim())
                Me.Rank = rank
            End Sub

            Public ReadOnly Property Extension As String Implements IFileFormat.Extension
                Get
                    Return _extension
                End Get
            End Property

            Public ReadOnly Property Name As String Implements IFileFormat.Name
                Get
                    Return _name
                End Get
            End Property
        End Class
    End Class

End Namespace
