Imports System.Runtime.CompilerServices

Namespace JaldaRex.Reporting.Interfaces

    ''' <summary>Typed shortcuts over IPropertyValueList's indexed values, as its callers name them.</summary>
    Public Module PropertyValueListExtensions

        <Extension>
        Public Function GetBool(list As IPropertyValueList, key As String) As Boolean
            Return list.Bools(key)
        End Function

        <Extension>
        Public Function GetString(list As IPropertyValueList, key As String) As String
            Return list.Strings(key)
        End Function

        <Extension>
        Public Sub SetBool(list As IPropertyValueList, key As String, value As Boolean)
            list.Bools(key) = value
        End Sub

        <Extension>
        Public Sub SetBooleanValue(list As IPropertyValueList, key As String, value As Boolean)
            list.Bools(key) = value
        End Sub

        <Extension>
        Public Sub SetInteger(list As IPropertyValueList, key As String, value As Integer)
            list.Integers(key) = value
        End Sub

        <Extension>
        Public Sub SetIntegerValue(list As IPropertyValueList, key As String, value As Integer)
            list.Integers(key) = value
        End Sub

        <Extension>
        Public Sub SetString(list As IPropertyValueList, key As String, value As String)
            list.Strings(key) = value
        End Sub

    End Module

End Namespace
