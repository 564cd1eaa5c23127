/*
 * Covariant read-only list of field values that also reports a page size.
 */
using System.Collections.Generic;
using Engine.Navigator.SolriRex;

namespace Engine.Navigator.IxroRa.QV11
{
	/// <summary>IIxroRaFieldValueArray interface</summary>
	public interface IIxroRaFieldValueArray<out TIxroRaFieldValue> : IReadOnlyList<TIxroRaFieldValue>
		where TIxroRaFieldValue : IxroRaFieldValue
	{
		int PageSize { get; }
	}
}
