/*
 * Declares the shared base of the sheet-object wrappers, along with small row-pairing holders and
 * a comparer for column ids. The comparer treats ids as equal when they match after their
 * sheet-object prefix is made uniform.
 */
using System;
using System.Collections.Generic;
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;

	internal abstract partial class IxroRaSheetObject : IxroRaGraphicalObject<INPSheetObjectProperties>, ISheetObject
	{
		/// <summary>
		/// Pairs a tuple of text and optional number with a row index.
		/// </summary>
		private class TupleAndRow
		{
			internal Tuple<string, double?> Tuple;

			internal int Row;
		}

		/// <summary>
		/// Pairs a field value with a row index.
		/// </summary>
		private class IxroRaFieldValueAndRow
		{
			internal Engine.Navigator.SolriRex.IxroRaFieldValue Value;

			internal int Row;
		}

		public class ColumnIdEqualityComparer : EqualityComparer<string>
		{
			private static readonly EqualityComparer<string> Comparer = EqualityComparer<string>.Default;

			private static readonly ColumnIdEqualityComparer _default = new ColumnIdEqualityComparer();

			public static ColumnIdEqualityComparer Default
			{
				get
				{
					return _default;
				}
			}

			/// <summary>
			/// For example, "X" and prefix + "X" both normalise to prefix +
			/// NormalizeIxroRaObjectLocation("X"), so they compare equal and hash alike. A null id
			/// stays null.
			/// </summary>
			private static string GetNormalizedId(string id)
			{
				if (id == null)
				{
					return null;
				}

				var prefix = Engine.Navigator.IxroRa.Constants.SheetObjectIdPrefix;

				if (!id.StartsWith(prefix))
				{
					return prefix + IxroRaObjectLocationExtensions.NormalizeIxroRaObjectLocation(id);
				}

				return prefix + IxroRaObjectLocationExtensions.NormalizeIxroRaObjectLocation(id.Substring(prefix.Length));
			}

			public override bool Equals(string x, string y)
			{
				return Comparer.Equals(GetNormalizedId(x), GetNormalizedId(y));
			}

			public override int GetHashCode(string obj)
			{
				return Comparer.GetHashCode(GetNormalizedId(obj));
			}
		}
	}
}
