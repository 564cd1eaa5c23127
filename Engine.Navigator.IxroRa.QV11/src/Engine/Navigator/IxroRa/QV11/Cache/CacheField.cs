/*
 * Presents one field's definition, taken from the document layout properties, through the QE.Field
 * interface. An instance wraps a single DocLayoutAllPropertiesFieldProperties object given to the
 * CacheBase constructor. GetDescription and GetProperties both hand back that very object, so the
 * description and the properties a caller receives are one and the same instance. Every interface
 * member is implemented explicitly, so callers must hold the object as a QE.Field to reach them; a
 * CacheField variable does not expose them.
 */
using System;
using QE = Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    internal class CacheField : CacheBase<Definitions.DocLayoutAllPropertiesFieldProperties>, QE.Field
    {
        /// <summary>
        /// Hands the layout field properties straight to CacheBase, without copying or checking
        /// them here.
        /// </summary>
        public CacheField(Definitions.DocLayoutAllPropertiesFieldProperties properties)
            : base(properties)
        {
        }

        int QE.Field.GetNoOfNumericValues()
        {
            throw new NotImplementedException();
        }

        QE.FieldBg QE.Field.GetBackgroundColor(int _TextColor)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.CanLock()
        {
            throw new NotImplementedException();
        }

        bool QE.Field.CanUnlock()
        {
            throw new NotImplementedException();
        }

        bool QE.Field.Clear()
        {
            throw new NotImplementedException();
        }

        bool QE.Field.ClearAllButThis(bool _SoftLock)
        {
            throw new NotImplementedException();
        }

        void QE.Field.DistributeInputFieldValue(object _Elements_ArrayOfInt, string _Value, QE.IInputDistribution _Dist)
        {
            throw new NotImplementedException();
        }

        QE.IArrayOfFieldValue QE.Field.GetAlternativeValues(int _MaxNoOfValues, bool _UseDefaultSortOrder)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.GetAndMode()
        {
            throw new NotImplementedException();
        }

        int QE.Field.GetCardinal()
        {
            throw new NotImplementedException();
        }

        QE.ISortCriteria QE.Field.GetDefaultSortCriteria()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the properties object itself, typed as a description. The layout properties
        /// class implements QE.IFieldDescription, so no conversion or copy takes place.
        /// </summary>
        QE.IFieldDescription QE.Field.GetDescription()
        {
            return properties;
        }

        QE.IArrayOfFieldValue QE.Field.GetDeselectedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder)
        {
            throw new NotImplementedException();
        }

        QE.IArrayOfFieldValue QE.Field.GetExcludedSelectedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder)
        {
            throw new NotImplementedException();
        }

        QE.IArrayOfFieldValue QE.Field.GetExcludedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder)
        {
            throw new NotImplementedException();
        }

        QE.IFieldFlags QE.Field.GetFieldFlags(bool _SupressOnlyAndHasInfo)
        {
            throw new NotImplementedException();
        }

        string QE.Field.GetFractile(double _FractileValue)
        {
            throw new NotImplementedException();
        }

        double QE.Field.GetGrandMemberValue(short _MemberId)
        {
            throw new NotImplementedException();
        }

        long QE.Field.GetHighestFrequency()
        {
            throw new NotImplementedException();
        }

        object QE.Field.GetInfo(object _ElemList_ArrayOfInt)
        {
            throw new NotImplementedException();
        }

        object QE.Field.GetInfoPaths(bool _ValueName)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.GetLocked()
        {
            throw new NotImplementedException();
        }

        string QE.Field.GetLongest(QE.IFieldAttributes _Attr, QE.IBaseFont _Font)
        {
            throw new NotImplementedException();
        }

        long QE.Field.GetLowestFrequency()
        {
            throw new NotImplementedException();
        }

        string QE.Field.GetMember(short _MemberId)
        {
            throw new NotImplementedException();
        }

        string QE.Field.GetMemberErr(short _MemberId)
        {
            throw new NotImplementedException();
        }

        double QE.Field.GetMemberValue(short _MemberId)
        {
            throw new NotImplementedException();
        }

        QE.IArrayOfFieldValue QE.Field.GetNoValues()
        {
            throw new NotImplementedException();
        }

        QE.IArrayOfFieldValue QE.Field.GetOptionalValues(int _MaxNoOfValues, bool _UseDefaultSortOrder)
        {
            throw new NotImplementedException();
        }

        QE.IArrayOfFieldValue QE.Field.GetPossibleValues(int _MaxNoOfValues, bool _UseDefaultSortOrder)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the same object that GetDescription returns, so a change made through one view
        /// shows in the other.
        /// </summary>
        QE.IFieldProperties QE.Field.GetProperties()
        {
            return properties;
        }

        QE.IArrayOfFieldValue QE.Field.GetSelectedValues(int _MaxNoOfValues, bool _UseDefaultSortOrder)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.GetSemantic()
        {
            throw new NotImplementedException();
        }

        string QE.Field.GetStateName()
        {
            throw new NotImplementedException();
        }

        long QE.Field.GetTotalFrequency()
        {
            throw new NotImplementedException();
        }

        int QE.Field.GetValueCount(short _State)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.HasInfo()
        {
            throw new NotImplementedException();
        }

        bool QE.Field.Lock()
        {
            throw new NotImplementedException();
        }

        string QE.Field.Name()
        {
            throw new NotImplementedException();
        }

        void QE.Field.ParetoSelect(string _Expression, double _Percentage, bool _SelectComplement)
        {
            throw new NotImplementedException();
        }

        void QE.Field.ResetInputFieldValues(short _ResetMode, object _Elements_ArrayOfInt)
        {
            throw new NotImplementedException();
        }

        object QE.Field.SearchFor(string _Match, bool _IncludeExcluded, int _MaxNoOfMatches)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.Select(string _Match, bool _SoftLock, int _ExcludedValuesMode)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.SelectAll(bool _SoftLock)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.SelectAndValues(QE.IArrayOfFieldValue _FieldValues, QE.IArrayOfFieldValue _FieldNotValues, bool _SoftLock)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.SelectExcluded(bool _SoftLock)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.SelectPossible(bool _SoftLock)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.SelectValues(QE.IArrayOfFieldValue _FieldValues, bool _ToggleMode, bool _SoftLock)
        {
            throw new NotImplementedException();
        }

        void QE.Field.ServerSideExport(string _Path, string _Separator, int _CodePage, bool _Append)
        {
            throw new NotImplementedException();
        }

        void QE.Field.ServerSideExportEx(string _Path, string _Separator, int _Mode, int _CodePage, bool _Append)
        {
            throw new NotImplementedException();
        }

        void QE.Field.SetDefaultSortCriteria(QE.ISortCriteria _SortCriteria)
        {
            throw new NotImplementedException();
        }

        void QE.Field.SetInputFieldValue(int _offset, string _Value)
        {
            throw new NotImplementedException();
        }

        void QE.Field.SetProperties(QE.IFieldProperties _Properties)
        {
            throw new NotImplementedException();
        }

        void QE.Field.SetRawInputFieldVector(int _offset, QE.IArrayOfFieldValue _Values)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.ToggleSelect(string _Match, bool _SoftLock, int _ExcludedValuesMode)
        {
            throw new NotImplementedException();
        }

        void QE.Field.TopSelect(string _Expression, int _SelectCount, bool _SelectBottom)
        {
            throw new NotImplementedException();
        }

        bool QE.Field.Unlock()
        {
            throw new NotImplementedException();
        }
    }
}
