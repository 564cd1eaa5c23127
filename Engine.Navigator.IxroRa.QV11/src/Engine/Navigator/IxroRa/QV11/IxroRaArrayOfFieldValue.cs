/*
 * Adapts a library field-value array to the generic array wrapper through three delegates: one
 * converts the element at an index, one returns the count, and one appends a new slot and fills it
 * from an item.
 */
using System;
using Garvovex.Printing.Filters;
using Engine.Navigator.SolriRex;

// IxroRa_Lib
using Garvovex.IxroRa11;// IxroRa Lib

namespace Engine.Navigator.IxroRa.QV11
{
	public class IxroRaArrayOfFieldValue : IxroRaArray<IxroRaFieldValue, IxroRaArrayOfFieldValue, IArrayOfFieldValue>
	{
		public IxroRaArrayOfFieldValue(IArrayOfFieldValue arrayOfFieldValue)
			: base(arrayOfFieldValue,
				(a, index) => a.Array[index].ToIxroRaFieldValue(),
				a => a.Array.Count,
                (c, item) => {
                    // The count is read before Add, so it indexes the new last slot; with 3
                    // elements the new value lands at index 3.
                    int index = c.Array.Count;
                    c.Array.Add();
                    var newFieldValue = c.Array[index];
                    // Any non-string value is treated as numeric, so it must be a boxed double for
                    // the cast below to succeed.
                    bool bIsNumeric = !(item.Value is string);
                    newFieldValue.IsNumeric = bIsNumeric;
                    if (bIsNumeric)
						newFieldValue.Number = (double)item.Value;
                    else
                        newFieldValue.Text = (string)item.Value;
				}
			) 
		{ 
		} 
	}
}
