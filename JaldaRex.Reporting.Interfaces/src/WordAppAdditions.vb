Imports System.Runtime.InteropServices

Namespace JaldaRex.Reporting.Interfaces

    ' What the Word app (028) calls beyond the rest of the contract: the base properties seen
    ' through IFileFormatBaseProperties, and tag lists walked as IBaseList (Helper.AsEnumerable).

    <ComImport, Guid("2F6A1D3B-8C4E-4B7A-9E15-6D0C3A9B7F21"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)>
    Public Interface IFileFormatBaseProperties
        Function GetPropertiesStub(PropertiesIID As Guid) As IntPtr
    End Interface

    Partial Public Interface ITagList
        Inherits IBaseList
    End Interface

    Partial Public Class OutputFormatProperties
        Implements IFileFormatBaseProperties

        Private Function GetPropertiesStubOfBase(PropertiesIID As Guid) As IntPtr Implements IFileFormatBaseProperties.GetPropertiesStub
            Return GetPropertiesStub(PropertiesIID)
        End Function
    End Class

End Namespace
