/*
 * Wraps a list of typed custom property values so it can be read both as a list of the base
 * CustomPropertyValue and as a list of its own kind. The non-generic base answers reads through
 * two abstract hooks. The generic class implements those hooks over one private List. That same
 * List also backs an editable collection that adds or removes raw values, converting them through
 * the implicit operator or New. The four sealed classes only fix the pair of type parameters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    /// <summary>
    /// Non-generic view, the type that CustomPropertyValueListSettings.Values is declared with.
    /// </summary>
    public abstract class CustomPropertyValues : IReadOnlyList<CustomPropertyValue>
    {
        /// <summary>
        /// Hooks that let the non-generic indexer and enumerator read the typed list without
        /// knowing its kind.
        /// </summary>
        protected abstract CustomPropertyValue GetCustomPropertyValueAt(int index);

        protected abstract IEnumerator<CustomPropertyValue> GetCustomPropertyValueEnumerator();

        public IEnumerator<CustomPropertyValue> GetEnumerator()
        {
            return GetCustomPropertyValueEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetCustomPropertyValueEnumerator();
        }

        public abstract int Count { get; }

        public CustomPropertyValue this[int index] => GetCustomPropertyValueAt(index);
    }

    /// <summary>
    /// TValueType is the concrete value class and T its raw value type; the constraint lets Add(T)
    /// cast through CustomPropertyValue&lt;T&gt;.
    /// </summary>
    public abstract class CustomPropertyValues<TValueType, T> : CustomPropertyValues, IReadOnlyList<TValueType>, ICollection<TValueType> where TValueType : CustomPropertyValue<T>
    {
        private readonly List<TValueType> _values;

        /// <summary>
        /// Copies the input into a new list, so later changes to the source don't show here; a null
        /// source throws from ToList.
        /// </summary>
        protected CustomPropertyValues(IEnumerable<TValueType> values)
        {
            _values = values.ToList();
        }

        protected CustomPropertyValues(TValueType[] values) : this((IEnumerable<TValueType>) values)
        {
        }

        protected CustomPropertyValues() : this(Enumerable.Empty<TValueType>())
        {
        }

        /// <summary>
        /// this[index] resolves to the typed indexer below, so a bad index throws from the inner
        /// List.
        /// </summary>
        protected override CustomPropertyValue GetCustomPropertyValueAt(int index)
        {
            return this[index];
        }

        protected override IEnumerator<CustomPropertyValue> GetCustomPropertyValueEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Hides the base GetEnumerator with a typed one. The base hook returns this typed
        /// enumerator, so both enumerations walk the same list.
        /// </summary>
        public new IEnumerator<TValueType> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        public void Add(TValueType item)
        {
            _values.Add(item);
        }

        /// <summary>
        /// Matches the same instance only, since the value classes define no Equals of their own.
        /// </summary>
        public bool Contains(TValueType item)
        {
            return _values.Contains(item);
        }

        public void CopyTo(TValueType[] array, int arrayIndex)
        {
            _values.CopyTo(array, arrayIndex);
        }

        public bool Remove(TValueType item)
        {
            return _values.Remove(item);
        }

        public sealed override int Count => _values.Count;

        /// <summary>
        /// Wraps a raw value through the implicit conversion, with no description. Example: on
        /// CustomPropertyInts, Add(4) stores a CustomPropertyInt holding 4.
        /// </summary>
        public void Add(T item)
        {
            Add((TValueType) (CustomPropertyValue<T>) item);
        }

        /// <summary>
        /// Builds the value with New, so the description must be non-empty. New picks the kind that
        /// matches T, including for a null item.
        /// </summary>
        public void Add(string description, T item)
        {
            Add((TValueType) CustomPropertyValue.New(description, item));
        }

        public void Clear()
        {
            _values.Clear();
        }

        /// <summary>
        /// Compares raw values with default equality, so Contains(null) is true when any entry
        /// holds a null value.
        /// </summary>
        public bool Contains(T item)
        {
            return _values.Select(v => v.Value).Contains(item);
        }

        /// <summary>
        /// Removes only the first entry whose raw value equals item and reports whether one was
        /// found; later duplicates stay.
        /// </summary>
        public bool Remove(T item)
        {
            var i = _values.FindIndex(v => Equals(v.Value, item));

            if (i >= 0)
            {
                _values.RemoveAt(i);
                return true;
            }

            return false;
        }

        /// <summary>
        /// False because the list can be changed through Add, Remove and Clear.
        /// </summary>
        public bool IsReadOnly => false;

        public new TValueType this[int index] => _values[index];
    }

    /// <summary>
    /// Each sealed class only fixes the value class and the raw type;
    /// CustomPropertyValueListSettings picks among them by the kind of its items.
    /// </summary>
    public sealed class CustomPropertyBools : CustomPropertyValues<CustomPropertyBool, bool?>
    {
        public CustomPropertyBools(IEnumerable<CustomPropertyBool> values) : base(values)
        {
        }

        public CustomPropertyBools(CustomPropertyBool[] values) : base(values)
        {
        }

        public CustomPropertyBools()
        {
        }
    }

    public sealed class CustomPropertyDoubles : CustomPropertyValues<CustomPropertyDouble, double?>
    {
        public CustomPropertyDoubles(IEnumerable<CustomPropertyDouble> values) : base(values)
        {
        }

        public CustomPropertyDoubles(CustomPropertyDouble[] values) : base(values)
        {
        }

        public CustomPropertyDoubles()
        {
        }
    }

    public sealed class CustomPropertyInts : CustomPropertyValues<CustomPropertyInt, int?>
    {
        public CustomPropertyInts(IEnumerable<CustomPropertyInt> values) : base(values)
        {
        }

        public CustomPropertyInts(CustomPropertyInt[] values) : base(values)
        {
        }

        public CustomPropertyInts()
        {
        }
    }

    public sealed class CustomPropertyStrings : CustomPropertyValues<CustomPropertyString, string>
    {
        public CustomPropertyStrings(IEnumerable<CustomPropertyString> values) : base(values)
        {
        }

        public CustomPropertyStrings(CustomPropertyString[] values) : base(values)
        {
        }

        public CustomPropertyStrings()
        {
        }
    }
}
