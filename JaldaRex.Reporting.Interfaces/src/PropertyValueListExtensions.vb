' Extension methods that forward to the typed indexers of IPropertyValueList (Bools, Integers,
' Floats, Strings) under the names different callers use. Some pairs are identical, so SetBool and
' SetBooleanValue, or SetInteger and SetIntegerValue, write the same entry. SetValue picks the
' indexer from the runtime type of the value.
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

        ''' <summary>
        ''' Same effect as SetBool.
        ''' </summary>
        <Extension>
        Public Sub SetBooleanValue(list As IPropertyValueList, key As String, value As Boolean)
            list.Bools(key) = value
        End Sub

        <Extension>
        Public Sub SetInteger(list As IPropertyValueList, key As String, value As Integer)
            list.Integers(key) = value
        End Sub

        ''' <summary>
        ''' Same effect as SetInteger.
        ''' </summary>
        <Extension>
        Public Sub SetIntegerValue(list As IPropertyValueList, key As String, value As Integer)
            list.Integers(key) = value
        End Sub

        ''' <summary>Stores the value under the list of its type (Boolean, Integer, Double or String).</summary>
        <Extension>
        Public Sub SetValue(list As IPropertyValueList, key As String, value As Object)
            ' Checks run in this order; a Nothing value fails every TypeOf test and is stored in
            ' Strings as Nothing.
            If TypeOf value Is Boolean Then
                list.Bools(key) = DirectCast(value, Boolean)
            ElseIf TypeOf value Is Integer Then
                list.Integers(key) = DirectCast(value, Integer)
            ElseIf TypeOf value Is Double Then
                list.Floats(key) = DirectCast(value, Double)
            ElseIf value Is Nothing OrElse TypeOf value Is String Then
                list.Strings(key) = DirectCast(value, String)
            Else
                ' GetType cannot hit Nothing here, because the branch above already takes Nothing.
                Throw New ArgumentException("Unsupported property value type " & value.GetType().FullName, NameOf(value))
            End If
        End Sub

        <Extension>
        Public Sub SetString(list As IPropertyValueList, key As String, value As String)
            list.Strings(key) = value
        End Sub

    End Module

End Namespace
