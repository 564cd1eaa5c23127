using System;
using System.Collections.Generic;
using System.Linq;

using Garvovex.IxroRa11;

using Engine.Navigator.IxroRa.QV11.Exceptions;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Engine.Navigator.SolriRex;

using Newtonsoft.Json.Linq;

using NPLogging;

namespace Engine.Navigator.IxroRa.QV11
{
	/// <summary>
	/// Base class for sheet objects in the in-process object model.
	/// </summary>
	internal abstract partial class IxroRaSheetObject : IxroRaGraphicalObject<INPSheetObjectProperties>, ISheetObject
	{	
		/// <summary>
		/// Retrieve the values for a given column, for all rows
		/// </summary>
		/// <param name="column">The column to retrieve values for</param>
		/// <param name="pageStart">Starting point, zero-based, for which rows should be retrieved</param>
		/// <param name="pageLength">The number of rows to return</param>
		/// <returns></returns>
		private ParallelQuery<Tuple<string, double?>> GetColumnValues(IxroRaColumn column, int pageStart, int pageLength)
		{
			// The text block (true) and the numeric block (false) are read separately for the same
			// page. Both must report the same row count before they are combined.
			IReturn2 stringvbPage = SheetObject.DbGetTableData(column.DbTableColumnIndex, true,  pageStart, pageLength);
			IReturn2 doublevbPage = SheetObject.DbGetTableData(column.DbTableColumnIndex, false, pageStart, pageLength); 
			Int32 NRows = stringvbPage.Default;
			if (NRows != doublevbPage.Default)
				throw ExceptionManager.ColumnNotSupportedForDatasetNode(column);

			// An empty page returns here, before the blocks are copied or decoded.
			if (NRows == 0)	return ParallelEnumerable.Empty<Tuple<string, double?>>();
			// Make a copy of the data arrays, to operate on from now on
			// (the return value from DbGetTableData is a read-only item).
			Func<object, byte[]> copyBlob = (obj) =>
			{
				var data = (object[])obj;
				var copy = new Byte[data.Length];
				Array.Copy(data, copy, copy.Length);
				return copy;
			};
			Byte[] stringBlobValues = copyBlob(stringvbPage.Data);
			Byte[] doubleBlobValues = copyBlob(doublevbPage.Data);
			
			// Both blocks having exactly one byte per row is treated as carrying no decodable cell
			// data. The cells are then either all null or have to be read one at a time.
			if (stringBlobValues.Length == doubleBlobValues.Length
				&& stringBlobValues.Length == stringvbPage.Default)
			{
				if (column.HasTrueNulls() == true)
				{
					// Just produce the correct number of empty cells
					return ParallelEnumerable.Repeat<Tuple<string, double?>>(null, NRows);
				}
				else
				{
					// Cell indexes are offset by FirstDataRowCellIndex, so row 0 of page 100 is
					// cell 100 + FirstDataRowCellIndex. AsOrdered keeps the per-cell lookups in
					// row order.
					return ParallelEnumerable.Range(pageStart + FirstDataRowCellIndex, NRows).AsOrdered()
									 .Select((row) => GetCellValueInCaseWeCantTrustNulls(row, column));
				}
			}

			var strings = ConvertBlobToStrings(stringBlobValues, NRows);
			var doubles = ConvertBlobToDoubles(stringBlobValues, NRows);
			var doublesAlternative = ConvertBlobToStrings(doubleBlobValues, NRows);
			var doublesAlternativeStrings = ConvertBlobToDoubles(doubleBlobValues, NRows);

			Int32 BlobType = CheckTrueBlobType<string>(column, pageStart, ref strings, ref doubles);
			Int32 BlobTypeAlternative = CheckTrueBlobType<double>(column, pageStart, ref doublesAlternative, ref doublesAlternativeStrings);
			// Packs both block classifications into one byte: the text-block type in the high
			// nibble, the numeric-block type in the low nibble. For example, type 1 and type 2
			// give 0x12, so each case label below names one pairing.
			int columnBlobInfo =  BlobType * 16 + BlobTypeAlternative;
			
			IEnumerable<Tuple<string, double?>> columnAsType;
			
			switch (columnBlobInfo)
			{
				// Neither block yielded a usable type, so the column cannot be read as a dataset.
				case 0x00:
					throw ExceptionManager.ColumnNotSupportedForDatasetNode(column);
				
				case 0x01:
				case 0x10:
				case 0x11:
					// A null number marks an empty cell and stays null so the caller can tell
					// empty from zero.
					columnAsType = (doublesAlternativeStrings ?? doubles).Select(d =>
					{
						if (d == null) return null;
						return Tuple.Create<string, double?>(null, d);
					});
					if (!column.HasTrueNulls())
					{
						int cellPageStart = pageStart + FirstDataRowCellIndex;
						// A null here is ambiguous when the column has no true nulls, so the cell
						// itself is read to decide. The row index comes from Select's position, so
						// this must run before any reordering.
						columnAsType = columnAsType.Select((tuple, row) => tuple ?? GetCellValueInCaseWeCantTrustNulls(cellPageStart + row, column));
					}
					break;
				
				case 0x02:
				case 0x20:
				case 0x22:
					columnAsType = (strings ?? doublesAlternative).Select(s =>
					{
						if (s == null) return null;
						return Tuple.Create<string, double?>(s, null);
					});
					break;
				
				case 0x12:
				case 0x21:
					// Zip pairs text and numbers by position, so both sequences must be in row
					// order and of equal length. A cell with neither a text nor a number becomes
					// null.
					columnAsType = (strings ?? doublesAlternative).Zip((doubles ?? doublesAlternativeStrings), (s, d) =>
					{
						if (s != null || d.HasValue)
							return Tuple.Create(s, d);
						return null;
					});
					break;
				
				default:
					throw new NotSupportedException("Something went wrong in the above code");
			}

			// Here an empty string is real data and is passed on unchanged.
			if (column.HasTrueEmptyStrings())
			{
				// Treat all empty strings as a Value
				return columnAsType.AsParallel().AsOrdered();
			}

			// now, to be really sure, we need to check if we indeed do not have any empty cells
			if (!column.GetField().ContainsEmptyStrings(true))
			{
				return columnAsType.AsParallel().AsOrdered().Select(v =>
				{
					// Only text-only cells with an empty string can be turned into null. Numeric
					// cells and nulls pass through.
					if (v == null || v.Item2.HasValue) return v;

					return Equals(v.Item1, String.Empty) ? null : v;
				});
			}

			// we have to check each individual cell
			int cellStart = pageStart + FirstDataRowCellIndex;
			return columnAsType.AsParallel().AsOrdered().Select((v, row) =>
			{
				if (v == null || v.Item2.HasValue) return v;

				// An empty string counts as a value only if the rendered cell text is also empty.
				// Otherwise the cell is treated as missing.
				if (Equals(v.Item1, String.Empty))
				{
					IRCCell cell = GetCell(cellStart + row, column);
					if (!Equals(cell?.Text, String.Empty))
						return null;
				}

				return v;
			});
		}	

		/// <summary>
		/// Retrieves a data page for a given expression
		/// </summary>
		/// <param name="expression">The expression for which the data should be retrieved</param>
		/// <param name="pageStart">Starting point, zero-based, for which rows should be retrieved</param>
		/// <param name="pageLength">The number of rows to return</param>
		/// <returns></returns>
		private ParallelQuery<IxroRaFieldValue> GetExpressionDataPage(IxroRaExpression expression,
																		int pageStart, int pageLength)
		{
			var pageValues = GetColumnValues(expression, pageStart, pageLength);
			
			// Converts page-relative rows to cell indexes for the correction lookups.
			int cellPageStart = pageStart + FirstDataRowCellIndex;
			return 
				pageValues
					.Select((vt, row) => GetCorrectedFieldValue(expression, cellPageStart + row, vt));
		}

		/// <summary>
		/// Retrieves a data page for a given calculated dimension, delivering a single string for each fielddata
		/// </summary>
		/// <param name="calculateDimension">The calculated dimension for which the data should be calculated</param>
		/// <param name="pageStart">Starting point, zero-based, for which rows should be retrieved</param>
		/// <param name="pageLength">The number of rows to return</param>
		/// <returns></returns>
		private ParallelQuery<IxroRaFieldValue> GetCalculatedDimensionDataPage(IxroRaDimension calculateDimension,
																				 int pageStart, int pageLength)
		{
			var pageValues = GetColumnValues(calculateDimension, pageStart, pageLength);
			
			int cellPageStart = pageStart + FirstDataRowCellIndex;
			return pageValues
					.Select((vt, row) => GetCorrectedFieldValue(calculateDimension, cellPageStart + row, vt));
		}

		/// <summary>
		/// Retrieves a data page for a given column that is a pure string column (no empty strings)
		/// </summary>
		/// <param name="column">The column for which the data should be retrieved</param>
		/// <param name="pageStart">Starting point, zero-based, for which rows should be retrieved</param>
		/// <param name="pageLength">The number of rows to return</param>
		/// <returns></returns>
		private ParallelQuery<IxroRaFieldValue> GetPureTextColumnDataPage(IxroRaColumn column, 
																			int pageStart, int pageLength)
		{
			var pageValues = GetColumnValues(column, pageStart, pageLength);
			
			return pageValues.Select(vt => 
			{
				if (vt != null)
					return new IxroRaFieldValue(vt.Item1);
				else 
					return null;
			});
		}

		/// <summary>
		/// Retrieves a data page for a given column that is not a pure string column (no empty strings)
		/// </summary>
		/// <param name="column">The column for which the data should be retrieved</param>
		/// <param name="pageStart">Starting point, zero-based, for which rows should be retrieved</param>
		/// <param name="pageLength">The number of rows to return</param>
		/// <returns></returns>
		private ParallelQuery<IxroRaFieldValue> GetMixedColumnDataPage(IxroRaColumn column, 
																		 int pageStart, int pageLength)
		{
			var hasNumbers = column.GetField().HasNumbers();

			// This is never set to true here, so key 3 is never produced and text-plus-number
			// tuples fall under key 2.
			Boolean trustColumnStrings = false;

			var pageValues = GetColumnValues(column, pageStart, pageLength);
			
			int cellPageStart = pageStart + FirstDataRowCellIndex;

			// Group keys: 0 = null cell, 1 = text only, 2 = has a number, 3 = text and number when
			// the column strings are trusted.
			Func<Tuple<string, double?>, int> tupleGroupKeySelector = (Tuple<string, double?> t) => {
				if (t != null)
				{
					if (t.Item2 != null)
						if (trustColumnStrings && t.Item1 != null)
							return 3;
						else
							return 2;
					else
						return 1;
				}
				return 0;
			};
			
			// Rows are tagged with their page position before grouping so the original order can
			// be restored. Chunks of DbGetTableDataMaxBlobRows are grouped by tuple value, and
			// neighbouring chunks are merged while a chunk still has at least that many distinct
			// values.
			var tuples = LinqExtensions
						.Chunkenize(pageValues.Select((tupleValue, row) => new TupleAndRow() { Tuple = tupleValue, Row = row }), DbGetTableDataMaxBlobRows)
						.Select(chunk => chunk.GroupBy(tupleAndRow => tupleAndRow.Tuple).ToArray())
						.AggregateSelect((thisChunk, nextChunk) => thisChunk.Union(nextChunk).SelectMany<TupleAndRow>().GroupBy(rowValue => rowValue.Tuple).ToArray(), 
						(groupedChunk) => groupedChunk.Length >= DbGetTableDataMaxBlobRows)
						.Select(delegate(IGrouping<Tuple<string, double?>, TupleAndRow>[] groupedChunk)
							{
								// Each set of value groups is split again by kind, so each kind is
								// converted in one pass.
								return groupedChunk.GroupBy(keyValue => tupleGroupKeySelector(keyValue.Key));
							}
						);

			var simpleGroupedValues = GetMixedColumnDataPageIterator(tuples);
			
			var sortedValues = simpleGroupedValues
					.AsParallel()
					.SelectMany(groupedValues => 
					{
						switch (groupedValues.Key)
						{
							case 0: // nulls
								return groupedValues.SelectMany(rowValues => rowValues.Select(rowValue => 
												new IxroRaSheetObject.IxroRaFieldValueAndRow() { Value = null, Row = rowValue.Row }
												));

							case 3: // Text & empty string values
								return groupedValues.SelectMany(rowValues => 
												{
													// One field value is shared by every row with the
													// same tuple.
													var rowIxroRaFieldValue = new IxroRaFieldValue(rowValues.Key.Item1, rowValues.Key.Item2);
													return rowValues.Select(rowValue => 
														new IxroRaSheetObject.IxroRaFieldValueAndRow() 
																			{ Value = rowIxroRaFieldValue, Row = rowValue.Row });
												});

							case 1: // string values
								return GetStringsForMixedColumns(
												groupedValues, 
												column, 
												cellPageStart,
												hasNumbers);

							case 2: // double values
								return GetDoubleForMixedColumns(groupedValues, column, cellPageStart);
							default:
								throw new InvalidOperationException();
						}
					})
					.OrderBy(qvr => qvr.Row).Select(qvr => qvr.Value);
			// The result is put back in row order, because parallel SelectMany does not keep it.
			return sortedValues.AsParallel();
		}
	}
}
