/*
 * Holds one value of a filter field. Equality and hashing use only Value, DisplayValue, IsNumeric
 * and Evaluate, so two instances with different Id or FilterField still count as equal.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class FilterFieldValue
    {
        public virtual FilterField FilterField { get; set; }
        public virtual Guid Id { get; set; }
        public virtual string Value { get; set; }
        public virtual string DisplayValue { get; set; }
        public virtual bool IsNumeric { get; set; }
        public virtual bool Evaluate { get; set; }

        protected bool Equals(FilterFieldValue other)
        {
            return string.Equals(Value, other.Value)
                   && string.Equals(DisplayValue, other.DisplayValue)
                   && IsNumeric.Equals(other.IsNumeric)
                   && Evaluate.Equals(other.Evaluate);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so an instance of a derived type never equals
            // a plain FilterFieldValue.
            if (obj.GetType() != GetType()) return false;
            return Equals((FilterFieldValue)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Value != null ? Value.GetHashCode() : 0);
                // The weights 1, 2, 3 and 5 keep fields with equal hashes from cancelling out. For
                // example, null Value and DisplayValue with IsNumeric true (hash 1) and Evaluate
                // false (hash 0) give 3. unchecked lets the sum wrap on overflow instead of
                // throwing.
                hashCode = hashCode + 2 * (DisplayValue != null ? DisplayValue.GetHashCode() : 0);
                hashCode = hashCode + 3 * IsNumeric.GetHashCode();
                hashCode = hashCode + 5 * Evaluate.GetHashCode();
                return hashCode;
            }
        }
    }
}
