' Presents output format settings as COM-visible properties that read and write one shared
' property value list under fixed "FileFormat.*" keys, so the object holds no settings of its own.
' Each getter calls GetValue with the key, the expected PropertyType and a fallback per property,
' and each setter writes through the list's typed indexer (Bools, Integers or Strings). Both
' encryption interfaces are implemented by the same Enabled, Password and Use members, so either
' view changes the same entries. GetPropertiesStub returns a raw COM pointer to this same object
' seen through the requested interface.
Imports System.Linq
Imports System.Runtime.InteropServices

Namespace JaldaRex.Reporting.Interfaces

    ''' <summary>
    ''' Output format properties kept in a property value list under the "FileFormat.*" keys. The
    ''' registry hands it to the app as its FileFormatBaseProperties (each stub is this object seen
    ''' through the asked interface) and to SaveToEx as the properties.
    ''' </summary>
    <ComVisible(True), ClassInterface(ClassInterfaceType.None)>
    Public NotInheritable Class OutputFormatProperties
        Implements FileFormatBaseProperties, IFileFormatPropertiesClonable,
            IFileFormatPropertiesEncryption, IFileFormatPropertiesEncryptionWrite, IFileFormatPropertiesCompression,
            IFileFormatPropertiesColoration, IFileFormatPropertiesMultipaging,
            IFileFormatPropertiesDelimitationCharacter, IFileFormatPropertiesCustomPages

        ''' <summary>
        ''' Enabled, Password and Use of both encryption views use these first three keys, while the
        ''' write password has its own key.
        ''' </summary>
        Private Const EncryptionEnabled = "FileFormat.Encryption.Enabled"
        Private Const EncryptionPassword = "FileFormat.Encryption.Password"
        Private Const EncryptionUse = "FileFormat.Encryption.Use"
        Private Const EncryptionPasswordWrite = "FileFormat.EncryptionWrite.PasswordWrite"
        Private Const CompressionLevel = "FileFormat.Compression.Level"
        Private Const ColorationKey = "FileFormat.Coloration.Coloration"
        Private Const MultiPagingEnabled = "FileFormat.MultiPaging.EnableMultiPaging"
        Private Const SeparatorKey = "FileFormat.DelimitationCharacter.Separator"
        Private Const PageRangeKey = "FileFormat.CustomPages.PageRange"

        Private ReadOnly _app As IReportingApp
        Private ReadOnly _outputFormat As IFileFormat
        Private ReadOnly _values As IPropertyValueList

        Public Sub New(app As IReportingApp, outputFormat As IFileFormat, values As IPropertyValueList)
            _app = app
            _outputFormat = outputFormat
            _values = values
        End Sub

        ''' <summary>Passwords are stored with the same character mask the engine side uses.</summary>
        Private Shared Function EncodeDecode(text As String) As String
            ' An unset password stays Nothing through both directions instead of failing in
            ' Select.
            If text Is Nothing Then Return Nothing
            ' XORs each UTF-16 code unit with one fixed constant; because (x Xor k) Xor k = x, the
            ' same function masks in the setters and unmasks in the getters, and
            ' EncodeDecode(EncodeDecode(s)) returns s.
            Return New String(text.Select(Function(c) ChrW(5911 Xor AscW(c))).ToArray())
        End Function

        Public Function GetPropertiesStub(PropertiesIID As Guid) As IntPtr Implements FileFormatBaseProperties.GetPropertiesStub
            ' GetIUnknownForObject adds a reference, so the Finally block releases it whether or
            ' not the interface query succeeds.
            Dim unknown = Marshal.GetIUnknownForObject(Me)
            Try
                Dim stub As IntPtr
                ' QueryInterface returns 0 on success and hands back a pointer that holds its own
                ' reference for the caller; an IID this class does not implement yields
                ' IntPtr.Zero.
                Return If(Marshal.QueryInterface(unknown, PropertiesIID, stub) = 0, stub, IntPtr.Zero)
            Finally
                Marshal.Release(unknown)
            End Try
        End Function

        Public Function Clone() As IFileFormatPropertiesClonable Implements IFileFormatPropertiesClonable.Clone
            ' The clone is given the same value list object, so a write through the clone is seen
            ' by the original.
            Return New OutputFormatProperties(_app, _outputFormat, _values)
        End Function

        Public Property Enabled As Boolean Implements IFileFormatPropertiesEncryption.Enabled, IFileFormatPropertiesEncryptionWrite.Enabled
            Get
                ' Reads False while the key holds no Boolean.
                Return CBool(_values.GetValue(EncryptionEnabled, PropertyType.Boolean, False))
            End Get
            Set(value As Boolean)
                _values.Bools(EncryptionEnabled) = value
            End Set
        End Property

        Public Property Password As String Implements IFileFormatPropertiesEncryption.Password, IFileFormatPropertiesEncryptionWrite.Password
            Get
                ' The list holds the masked form, and the getter unmasks it before returning.
                Return EncodeDecode(CStr(_values.GetValue(EncryptionPassword, PropertyType.String, Nothing)))
            End Get
            Set(value As String)
                _values.Strings(EncryptionPassword) = EncodeDecode(value)
            End Set
        End Property

        Public Property Use As FileFormatEncryptionUse Implements IFileFormatPropertiesEncryption.Use, IFileFormatPropertiesEncryptionWrite.Use
            Get
                ' The enum is stored as its Integer value; CType does no range check, so a stored
                ' integer with no matching member comes back unchanged.
                Return CType(_values.GetValue(EncryptionUse, PropertyType.Integer, CInt(FileFormatEncryptionUse.None)), FileFormatEncryptionUse)
            End Get
            Set(value As FileFormatEncryptionUse)
                _values.Integers(EncryptionUse) = CInt(value)
            End Set
        End Property

        Public Property PasswordWrite As String Implements IFileFormatPropertiesEncryptionWrite.PasswordWrite
            Get
                Return EncodeDecode(CStr(_values.GetValue(EncryptionPasswordWrite, PropertyType.String, Nothing)))
            End Get
            Set(value As String)
                _values.Strings(EncryptionPasswordWrite) = EncodeDecode(value)
            End Set
        End Property

        Public Property Level As FileFormatCompressionLevel Implements IFileFormatPropertiesCompression.Level
            Get
                ' Reads Medium while no level has been stored.
                Return CType(_values.GetValue(CompressionLevel, PropertyType.Integer, CInt(FileFormatCompressionLevel.Medium)), FileFormatCompressionLevel)
            End Get
            Set(value As FileFormatCompressionLevel)
                _values.Integers(CompressionLevel) = CInt(value)
            End Set
        End Property

        Public Property ColorDept As FileFormatColoration Implements IFileFormatPropertiesColoration.ColorDept
            Get
                ' Reads Colored while no coloration has been stored.
                Return CType(_values.GetValue(ColorationKey, PropertyType.Integer, CInt(FileFormatColoration.Colored)), FileFormatColoration)
            End Get
            Set(value As FileFormatColoration)
                _values.Integers(ColorationKey) = CInt(value)
            End Set
        End Property

        Public Property EnableMultipage As Boolean Implements IFileFormatPropertiesMultipaging.EnableMultipage
            Get
                Return CBool(_values.GetValue(MultiPagingEnabled, PropertyType.Boolean, False))
            End Get
            Set(value As Boolean)
                _values.Bools(MultiPagingEnabled) = value
            End Set
        End Property

        Public Property Separator As String Implements IFileFormatPropertiesDelimitationCharacter.Separator
            Get
                ' Unlike the passwords, the separator is stored and returned without masking.
                Return CStr(_values.GetValue(SeparatorKey, PropertyType.String, Nothing))
            End Get
            Set(value As String)
                _values.Strings(SeparatorKey) = value
            End Set
        End Property

        Public Property PageRange As String Implements IFileFormatPropertiesCustomPages.PageRange
            Get
                ' The page range text is passed through as is; this class does not parse or check
                ' it.
                Return CStr(_values.GetValue(PageRangeKey, PropertyType.String, Nothing))
            End Get
            Set(value As String)
                _values.Strings(PageRangeKey) = value
            End Set
        End Property
    End Class

End Namespace
