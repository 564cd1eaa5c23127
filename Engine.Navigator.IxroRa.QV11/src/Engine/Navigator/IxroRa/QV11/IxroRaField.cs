/*
 * Wraps a backend Field as a document object and exposes its flags, values, selections and number
 * format. Most settings are read through caching or lazy wrappers that pull from the backend field
 * on demand. The nested FieldProperties reads and writes number-presentation settings either on a
 * held properties snapshot or, when it holds none, on the live field by fetching, changing and
 * saving the whole property set. That read-modify-write runs under a lock object shared by every
 * FieldProperties of the same field. Value reads, filtering and selection call straight into the
 * backend field; GetFiltredValues replaces the document's current selections as it runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Engine.Navigator.SolriRex;
using Engine.Navigator.SolriRex.Cache;
using Engine.Navigator.SolriRex.Expressions;
using Engine.Navigator.SolriRex.SetAnalysis;
using Engine.Navigator.IxroRa.QV11.Expressions;
using Garvovex;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.IxroRa11;
using Garvovex.Reporting.Engine.Messages;

namespace Engine.Navigator.IxroRa.QV11
{
    internal partial class IxroRaField : IxroRaObject.Object<IxroRaField.FieldProperties>, IGarvovexField<
        IxroRaExpressions, IxroRaDocument, IxroRaField>, IGarvovexField
    {
        #region Variables
        /// <summary>
        /// Lock handed to each FieldProperties built for this field, so that their MultipleChange
        /// calls on this field run one at a time.
        /// </summary>
        private readonly object _propertiesSync = new object();
        private readonly Field _field;
        private readonly IReadWriteProperty<bool> _oneAndOnlyOne;
        private readonly IReadProperty<bool> _canChangeFormat;
        private readonly IReadProperty<bool> _hasNumbers;
        private readonly Lazy<bool> _isSystem;
        private readonly Lazy<ColumnType> _dataType;
        private readonly IReadProperty<IxroRaFieldSortBy[]> _sortBy;
        private readonly IReadProperty<bool> _requireNaturalSort;
        private readonly IReadProperty<string[]> _naturalSortFormats;
        #endregion

        #region Constructors & destructors
        public IxroRaField(IxroRaDocument ixroRaDocument, 
            string fieldId, Field field)
            : base(ixroRaDocument, 'F', fieldId, fieldId, false)
        {
            _field = field;

            // The delegates fetch a properties object from the field, read or set the flag on it,
            // and store it back with SetProperties.
            _oneAndOnlyOne =
                // CachingProperty operates with IFieldProperties only. Then FieldProperties object 
                // will be create temporary and property indirectly will avoid any synchronization
                IxroRaCachingProperty.New<IFieldProperties, bool>(
                    // NewContext
                    newContext: () => _field.GetProperties(),

                    // GetFromContext
                    getFromContext: props => props.OneAndOnlyOne,

                    // SetInContext
                    setInContext: (props, value) => { props.OneAndOnlyOne = value; },

                    // SaveContext
                    saveContext: props => _field.SetProperties(props)
                );

            // True when the backend reports at least one numeric value; a count of zero gives
            // false.
            _hasNumbers = IxroRaCachingProperty.New<bool>(
                // Get
                get: () => _field.GetNoOfNumericValues() > 0
            );

            // Formats can be changed only when the field's Means is NORMAL; any other value gives
            // false.
            _canChangeFormat = IxroRaCachingProperty.New<bool>(
                // Get
                get: () => _field.GetProperties().Means == FieldMeans.NORMAL
            );

            // ExecutionAndPublication makes concurrent first reads run the description lookup only
            // once.
            _isSystem = new Lazy<bool>(
                // ValueFactory
                valueFactory: () => _field.GetDescription().IsSystem,

                mode: System.Threading.LazyThreadSafetyMode.ExecutionAndPublication
            );

            // Derived once from the number-presentation type on first read; the Lazy keeps that
            // value for the life of this object.
            _dataType = new Lazy<ColumnType>(
                // ValueFactory
                valueFactory: () => _field.GetProperties().NumberPresentation.GetTypeEx().ToColumnType()
            );

            _requireNaturalSort = IxroRaCachingProperty.New<bool>(
                // Get
                get: () =>
                {
                    // The background is queried with the default font color, and its IsNumeric
                    // flag decides the result: natural sort is needed only when the field is not
                    // all numeric.
                    FieldBg background = _field.GetBackgroundColor(GlobalSettings.DefaultFont.Color);
                    // If field is all-numeric, we don't need natural sort
                    return !background.IsNumeric;
                }
            );

            _sortBy = IxroRaCachingProperty.New<IxroRaFieldSortBy[]>(
                // Get
                get: () =>
                {
                    FieldBg fieldBg = _field.GetBackgroundColor(GlobalSettings.DefaultFont.Color);

                    // Turns the backend sort mask into an ordered array of sort flags.
                    IxroRaFieldSortBy[] sortBy = IxroRaFieldSortByExtensions.FromMask(fieldBg.SortBy);

                    // Reads the other cached property, so the natural-sort decision is shared with
                    // RequireNaturalSort.
                    bool naturalSort = _requireNaturalSort.Value;

                    // Modify Text sortings
                    return sortBy.Select(o => (o.HasFlag(IxroRaFieldSortBy.Text) ?
                        (naturalSort ? o | IxroRaFieldSortBy.NaturalText : o) :
                        o)).ToArray();
                }
            );

            _naturalSortFormats = IxroRaCachingProperty.New<string[]>(
                // Get
                get: () => _field.GetProperties().GetNaturalSortFormats()
            );
        }
        #endregion

        #region Public methods
        public override void InitializeObject()
        {
        }
        #endregion

        #region Public properties
        public Field Field { get { return _field; } }

        public bool OneAndOnlyOne
        {
            get { return _oneAndOnlyOne.Value; }
            set { _oneAndOnlyOne.Value = value; }
        }

        public bool CanChangeFormat
        {
            get { return _canChangeFormat.Value; }
        }

        public bool RequireNaturalSort
        {
            get { return _requireNaturalSort.Value; }
        }

        public string[] NaturalSortFormats
        {
            get { return _naturalSortFormats.Value; }
        }

        public bool HasNumbers()
        {
            return _hasNumbers.Value;
        }

        public bool IsSystem
        {
            get { return _isSystem.Value; }
        }

        public ColumnType DataType
        {
            get { return _dataType.Value; }
        }
        #endregion

        #region Values access
        /// <summary>
        /// Object id quoted by the helper so it can be placed in an expression as a field name.
        /// </summary>
        public string IxroRaExpressionId { get { return IxroRaHelper.QuoteFieldAndVariableName(IxroRaObjectId); } }

        public IxroRaArrayOfFieldValue GetPossibleValues()
        {   
            // Asks for NoOfValues entries so that all possible values come back in one call.
            return new IxroRaArrayOfFieldValue(_field.GetPossibleValues(
                _field.GetProperties().NoOfValues, true));
        }

        public IxroRaFieldValue GetValue()
        {
            // Requests at most one possible value; the result is returned only when exactly one
            // comes back, so an empty result throws.
            IArrayOfFieldValue fieldValues = _field.GetPossibleValues(1, true);
            if (fieldValues.Count == 1)
            {
                return fieldValues[0].ToIxroRaFieldValue();
            }
            else
            {
                throw new NotSupportedException();
            }            
        }

        /// <summary>
        /// Clears the whole document's selections first, and on return leaves the filter-text
        /// selection on this field in place.
        /// </summary>
        public List<FieldMetadataValue> GetFiltredValues(string filterText)
        {
            // Make sure no selections are in place
            Document.ClearSelections();

            // Select matching values (SelectPossible is not sufficient because of alternative states maintained)
            this._field.Select(filterText,
                toggleMode: true,
                noEvents: 0
                );

            // Uses the cardinality as the count limit so that every selected value fits in one
            // call.
            int cardinality = this._field.GetCardinal();
            IArrayOfFieldValue fieldValues = this._field.GetSelectedValues(cardinality, true);

            // AsOrdered keeps the backend's value order through the parallel projection; a
            // non-numeric value gets a null NumericValue.
            List<FieldMetadataValue> results = ParallelEnumerable.Range(0, fieldValues.Count).AsOrdered().Select((int j) =>
            {
                IFieldValue fieldValue = fieldValues[j];
                return new FieldMetadataValue()
                {
                    DisplayValue = fieldValue.Text,
                    NumericValue = fieldValue.IsNumeric ? fieldValue.Number : (double?)null
                };
            }).ToList();

            return results;
        }

        public void ClearSelections()
        {
            // Clear reports failure by returning false, which is turned into an exception whose
            // message is the method name.
            if (!_field.Clear())
            {
                throw new InvalidOperationException(nameof(ClearSelections));
            }
        }
        #endregion

        #region Selecting

        public IxroRaArrayOfFieldValue CreateEmptyArrayOfFieldValue()
        {
            // An empty value array from the backend field, used as the container when converting
            // other inputs for SelectValues.
            return new IxroRaArrayOfFieldValue(_field.GetNoValues());
        }

        public void SelectValues(IEnumerable<FilterFieldValue> values)
        {
            // IxroRaArrayofFieldValue could be very slow to initilize, so we
            // allow to reduce this initialization time by passing 
            // directly IxroRaArrayOfFieldValue.
            IxroRaArrayOfFieldValue fieldValue = values as IxroRaArrayOfFieldValue;
            // Other enumerables are copied into a new array one converted value at a time.
            if (fieldValue == null)
            {
                fieldValue = CreateEmptyArrayOfFieldValue();
                fieldValue.AddRange(values.Select(v => v.ToIxroRaFieldValue()));
            }

            // Sends the whole array in one call, with softLock off and events suppressed.
            _field.SelectValues(fieldValue.Array, softLock: false, noEvents: true);
        }
        #endregion

        #region Setting setting and change temporarily
        public void ChangeSettings(Action<Field> modifyField,
            Action<Func<IFieldProperties>> setProperties, Action code)
        {
            // Wraps the Action in a function returning null, so both overloads go through the same
            // generic base method with this field's getter and setter.
            base.ChangeSettings<object, Field, IFieldProperties>(
                modifyField, setProperties, () => { code(); return null; },
                _field, _field.GetProperties, _field.SetProperties);
        }

        public T ChangeSettings<T>(Action<Field> modifyField,
            Action<Func<IFieldProperties>> setProperties, Func<T> code)
        {
            return base.ChangeSettings(
                modifyField, setProperties, code,
                _field, _field.GetProperties, _field.SetProperties);
        }
        #endregion

        #region Properties
        /// <summary>
        /// A null snapshot means each get and set goes to the live field; a non-null snapshot means
        /// changes stay on it until MultipleChange saves it.
        /// </summary>
        public class FieldProperties : IxroRaObject.IObjectProperties<FieldProperties>
        {
            #region Variables
            private readonly IxroRaField _field;
            private readonly IFieldProperties _properties;
            private readonly object _sync;

            private readonly IReadWriteProperty<IxroraFormatType> _formatType;
            private readonly IReadWriteProperty<string> _format;
            private readonly IReadWriteProperty<string> _thousandSeparator;
            private readonly IReadWriteProperty<string> _decimalSeparator;
            #endregion

            #region Constructors & destructors
            protected FieldProperties(IxroRaField field, IFieldProperties properties)
            {
                _field = field;
                _properties = properties;
                _sync = _field._propertiesSync; // share synchronization object

                _formatType = IxroRaCachingProperty.New<IxroraFormatType>(
                    // Get
                    get: () => (IxroraFormatType)GetProperty(props => props.NumberPresentation.Type),

                    // Set
                    set: formatType =>
                        SetProperty(props => { props.NumberPresentation.Type = (short)formatType; })
                );

                _format = IxroRaCachingProperty.New<string>(
                    // Get
                    get: () => GetProperty(props => props.NumberPresentation.Fmt),

                    // Set
                    set: format => SetProperty(props => { props.NumberPresentation.Fmt = format; })
                );

                _decimalSeparator = IxroRaCachingProperty.New<string>(
                    // Get
                    get: () => GetProperty(props => props.NumberPresentation.Dec),

                    // Set
                    set: decimalSeparator =>
                        SetProperty(props => { props.NumberPresentation.Dec = decimalSeparator; })
                );

                _thousandSeparator = IxroRaCachingProperty.New<string>(
                    // Get
                    get: () => GetProperty(props => props.NumberPresentation.Thou),

                    // Set
                    set: thousandSeparator =>
                        SetProperty(props => { props.NumberPresentation.Thou = thousandSeparator; })
                );
            }
            #endregion

            #region Private methods
            protected IFieldProperties GetProperties()
            {
                return _field._field.GetProperties();
            }

            protected void SetProperties(IFieldProperties properties)
            {
                _field._field.SetProperties(properties);
            }

            private void SetProperty(Action<IFieldProperties> code)
            {
                // With a snapshot, the change is made only on the snapshot. Without one, it opens
                // a MultipleChange, which fetches, changes and saves a full property set, so each
                // live setter costs one round trip.
                if (_properties != null)
                {
                    code(_properties);
                }
                else
                {
                    // The callback runs on the snapshot-backed instance made by MultipleChange, so
                    // it takes the first branch and does not recurse.
                    MultipleChange(props => code(props._properties));
                }
            }

            private T GetProperty<T>(Func<IFieldProperties, T> code)
            {
                // Without a snapshot, each read fetches a fresh property set from the field.
                return code(_properties ?? GetProperties());
            }
            #endregion

            #region Public methods
            public void MultipleChange(Action<FieldProperties> code)
            {
                MultipleChange(prop => { code(prop); return (object)null; });
            }

            public T MultipleChange<T>(Func<FieldProperties, T> code)
            {
                // Uses the lock shared with the owning field; Monitor lets the same thread enter
                // again, so nested MultipleChange calls do not deadlock.
                lock (_sync)
                {
                    // Wraps a freshly fetched property set in a snapshot-backed instance, so that
                    // all of the code's changes build up on that one object.
                    var backup = new FieldProperties(_field, GetProperties());
                    T result = code(backup);
                    // The snapshot is saved back only if the code returns normally; if it throws,
                    // none of its changes are written.
                    SetProperties(backup._properties);
                    return result;
                }
            }
            #endregion

            #region FieldProperties
            public IxroraFormatType FormatType
            {
                get { return _formatType.Value; }
                set { _formatType.Value = value; }
            }

            public string Format
            {
                get { return _format.Value; }
                set { _format.Value = value; }
            }

            public string DecimalSeparator
            {
                get { return _decimalSeparator.Value; }
                set { _decimalSeparator.Value = value; }
            }

            public string ThousandSeparator
            {
                get { return _thousandSeparator.Value; }
                set { _thousandSeparator.Value = value; }
            }
            #endregion
        }

        #region RuntimeFieldProperties
        private class RuntimeFieldProperties : FieldProperties, IxroRaObject.IBackuppableObjectProperties<FieldProperties>
        {
            /// <summary>
            /// Passes no snapshot, so every property access on this type reaches the live field.
            /// </summary>
            public RuntimeFieldProperties(IxroRaField field)
                : base(field, null)
            {
            }

            #region IBackuppableObjectProperties
            object IxroRaObject.IBackuppableObjectProperties<FieldProperties>.Backup()
            {
                // The backup is a whole property set fetched from the field, and RestoreBackup
                // writes that same object back in one call.
                return GetProperties();
            }

            void IxroRaObject.IBackuppableObjectProperties<FieldProperties>.RestoreBackup(object backup)
            {
                SetProperties((IFieldProperties)backup);
            }
            #endregion

        }
        #endregion
        public override T ModifyProperties<T>(Func<FieldProperties, T> code)
        {
            // There is no way to change properties temporarily in IxroRa because there is no GetBackup
            return ProtectedProperties(code, () => new RuntimeFieldProperties(this));
        }
        #endregion

        #region Formatting
        public bool ValuesHaveDistinctTextRepresentations(
            string customFormat = null)
        {
            // The flag is true only when a custom format is supplied, and it is passed together
            // with that format.
            return ValuesHaveDistinctTextRepresentations(
                customFormat != null, customFormat);
        }

        #endregion

        #region Search

        public IIxroRaFieldValueArray<IxroRaFieldValue> GetValues(IxroRaFieldValueState states)
        {
            // No set analysis is used, and the values are ordered by the cached sort flags built
            // in the constructor.
            return new IxroRaFieldValueArray(this, states, null, null, _sortBy.Value, 1024);
        }

        public IIxroRaFieldValueArray<IxroRaFieldValue> GetValues(
            IxroRaFieldValueState states, GarvovexSetAnalysis<
                IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, 
                IxroRaField, IxroRaVariable, IxroRaCommonHelper>.Identifier setAnalysis)
        {
            // Same as the overload above, but with the given set-analysis identifier.
            return new IxroRaFieldValueArray(this, states, setAnalysis, null, _sortBy.Value, 1024);
        }
        #endregion

        #region Selections
        public bool GetHasSelections()
        {
            // True when this field is among the fields the document lists as currently selected.
            return Document.GetCurrentSelectionsFields().Contains(this);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetHasSelectionsFromBackend()
        {
            // There is a bug in IxroRa, which doesn't provide HAS_SELECTION flag 
            // in case this field is used as state (only). So we need to check it 
            // in different way.
            GarvovexMemberArtifactId myId = Document.Artifacts.GetIdForMember(this);
            // The stored value is kept in the document artifacts under this field's id; on first
            // use, the factory asks the backend for the field flags and takes HasSelection.
            return Document.Artifacts.GetOrAddThreadSafe(myId, () => 
                _field.GetFieldFlags(get_backend: true).HasSelection).Value;
        }

        #endregion
    }
}
