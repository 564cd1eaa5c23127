/*
 * Converts a filter field value into an IxroRaFieldValue.
 */
using System;
using Garvovex.Printing.Filters;

namespace Engine.Navigator.SolriRex
{
  public static class FilterFieldValueExtensions
  {
    public static IxroRaFieldValue ToIxroRaFieldValue(this FilterFieldValue @this)
    {
      // An existing IxroRaFieldValue is returned as is, not copied.
      if (@this is IxroRaFieldValue ixroRaFieldValue) return ixroRaFieldValue;
      if (@this.IsEvaluateType) throw new NotSupportedException();
      if (@this.Value is string stringValue) return new IxroRaFieldValue(stringValue);
      // Any non-string value must be a boxed double; unboxing another type throws
      // InvalidCastException.
      return new IxroRaFieldValue((double)@this.Value, null);
    }
  }
}
