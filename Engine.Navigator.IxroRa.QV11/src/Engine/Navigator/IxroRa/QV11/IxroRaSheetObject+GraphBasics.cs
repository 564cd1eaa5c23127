/*
 * Adapts a graph-type sheet object from the host library to the navigator's column model. Total
 * display and header suppression are read from the object's properties on each access, and
 * ChangeSettings passes the object's own property getter and setter to the shared helper.
 * GenerateColumnInfos turns dimensions and expression groups into ordered column groups with
 * unique ids. GenerateCurrentColumnInfos then picks one column per group and maps it to the host
 * table's data and cell positions. GetCorrectedFieldValue reconciles a fetched text/number pair
 * with the displayed cell.
 */
using System;
using System.Linq;
using Garvovex.IxroRa11;
using Engine.Navigator.SolriRex;

namespace Engine.Navigator.IxroRa.QV11
{
    internal abstract partial class IxroRaSheetObject
    {
        public abstract partial class GraphBasics : BaseSheetObject<Garvovex.IxroRa11.GraphBasics, IGraphProperties, GraphBasics> {
	        protected GraphBasics(IxroRaDocument ixroRaDocument, string sheetObjectId, Garvovex.IxroRa11.GraphBasics graphBasics) :
				base(ixroRaDocument, sheetObjectId, graphBasics) { }
			/// <summary>
			/// True once any expression in any group is enabled, not flagged hidden, and uses
			/// partial sums; an empty list gives false.
			/// </summary>
			public override Boolean ShowTotal { get {
				var expressions = SheetObject.GetProperties().Expressions;
				for (int n = expressions.Count, i = 0; i < n; i++) {
					var t = expressions[i];
					for (int m = t.Count, j = 0; j < m; j++) {
						var r = t[j];
						if (!r.Data.ExpressionData.Hidden_OBSOLETE && r.Data.ExpressionData.UsePartialSum && r.Data.ExpressionData.Enable) return true;
					}
				}
				return false;
			}}
	        public override Boolean SuppressHeader { get {
		        return SheetObject.GetProperties().TableProperties.SuppressHeader;
	        }}
			/// <summary>
			/// Current properties are fetched through GetProperties and written back through
			/// SetProperties.
			/// </summary>
			public override T ChangeSettings<T>(System.Action<Garvovex.IxroRa11.GraphBasics> modifySheetObject, System.Action<System.Func<IGraphProperties>> setProperties, System.Func<T> code) {
				return ChangeSettings(modifySheetObject, setProperties, code, SheetObject, SheetObject.GetProperties, prop => SheetObject.SetProperties(prop));
			}	
			public new Garvovex.IxroRa11.GraphBasics SheetObject { get { return base.SheetObject; } }
			protected override IxroRaColumnInfo[][] GenerateColumnInfos() {
				var q = SheetObject.GetPropertiesEx();
				var dims = q.Dimensions;
				var expressions = q.Expressions;
				var dimsCount = dims.Count;
				var exprsCount = expressions.Count;

				// One single-column group per dimension and one group per expression list;
				// AsOrdered keeps source order, so i and j are the original positions.
				var eDims = dims.AsParallel().AsOrdered().Select((dim, i) => new IxroRaColumnInfo[] { new IxroRaDimensionInfo(this, dim, i) }).ToList();
				var eExprss = expressions.AsParallel().AsOrdered().Select((exprs, i) => exprs.AsParallel().AsOrdered().Select((expr, j) => (IxroRaColumnInfo)new IxroRaExpressionInfo(this, expr, i, j)).ToArray()).ToList();
				// DisplayOrder is read as alternating run lengths: even positions take that many
				// dimension groups, odd positions that many expression groups.
				var columnInfos = q.TableProperties.DisplayOrder;

				// The two appended counts sweep up any groups the display order left, dimensions
				// first. Example: order [1,2] with 2 dimensions and 2 expression groups gives
				// dim0, expr0, expr1, dim1. Taken groups are removed, so each appears once; a
				// count of zero or less, or an exhausted list, adds nothing.
				var r = columnInfos.Concat(new[] { dimsCount + exprsCount, dimsCount + exprsCount }).SelectMany((count, index) => {
					var l = (index % 2 == 0) ? eDims : eExprss;
					if (count <= 0) return new IxroRaColumnInfo[0][];
					var c = Math.Min(count, l.Count);
					var elist = l.GetRange(0, c);
					l.RemoveRange(0, c);
					return elist.ToArray();
				}).ToArray();

				// Each column is tagged with its group's position and keyed by id, so every column
				// ends up with a distinct id.
				var ret = r.SelectMany((columnGroup, sortIndex) => columnGroup.Select(column => new { column, sortIndex })).Aggregate(
						new System.Collections.Generic.Dictionary<String, Tuple<Int32, IxroRaColumnInfo>>(),
						(prev, cur) =>
						{
							var id = cur.column.Id;
							if (!prev.ContainsKey(id))
							{
								prev.Add(id, Tuple.Create(cur.sortIndex, cur.column));
							}
							else
							{
								// A repeated id gets the trimmed comment appended in
								// bracket-quoted form; if that is taken too, id plus 0, 1, 2... is
								// tried until free, and the column is cloned under it.
								var uniqueId = id + cur.column.Comment.Trim().Quote('[', ']', '\\', true, new[] { '[' }, true);
								var i = 0;
								while (prev.ContainsKey(uniqueId)) { uniqueId = id + i.ToString(); i++; }
								prev.Add(uniqueId, Tuple.Create(cur.sortIndex, cur.column.Clone(uniqueId)));
							}
							return prev;
						}).Values.GroupBy(c => c.Item1, c => c.Item2).OrderBy(g => g.Key).Select(g => g.OrderBy(column => column.GroupIndex).ToArray()).ToArray();
				return ret;
			}

			protected override IxroRaColumnInfo[] GenerateCurrentColumnInfos(IxroRaColumnInfo[][] allColumnInfos) {
				// Each group shows one column: its dimension (a cyclic or drill-down group's active
				// field is read through the column), or the first enabled expression of the group.
				// A group with no enabled column is not in the object's table.
				var current = allColumnInfos
					.Select(group => group.FirstOrDefault(ci => ci.GetCurrentEnable(Document)))
					.Where(ci => ci != null)
					.Select(ci => new { ci, visible = ci.GetCurrentVisible(Document) })
					.ToArray();
				// Attributes are read by position, so the host table must list at least as many
				// columns as there are current columns.
				var columnAttrs = SheetObject.DbGetTableInfo().ColumnAttrs;

				// Every current column is in the host's data table, in display order; only the
				// visible ones are in its cell grid, so a hidden column has no cell index (-1).
				var shown = current.Where(c => c.visible).Select(c => c.ci).ToList();
				// For visible A, hidden B, visible C this gives (dbIndex, cellIndex) of (0,0),
				// (1,-1), (2,1); the type comes from the attribute at dbIndex.
				return current.Select((c, dbIndex) => {
					var cellIndex = shown.IndexOf(c.ci);
					return c.ci.Clone(c.ci.GetCurrentHeader(Document), columnAttrs[dbIndex].GetTypeEx().ToColumnType(), true, c.visible, dbIndex, cellIndex, cellIndex);
				}).ToArray();
			}

		    protected override Engine.Navigator.SolriRex.IxroRaFieldValue GetCorrectedFieldValue(
		        IxroRaColumn column, int cellRow,
		        System.Tuple<string, double?> obtainedValues) {
		        
                // No fetched value means no field value; a pair with both parts null is rejected.
                if (obtainedValues == null) {
                    return null;
                }

                if (obtainedValues.Item1 == null && obtainedValues.Item2 == null) {
                    throw new ArgumentException("obtainedValues");
                }

		        var cell = this.GetCell(cellRow, column);

		        if (obtainedValues.Item2 != null) {
                    // 数値型のフィールド
                    return new IxroRaFieldValue(cell.Text, obtainedValues.Item2);
                }
		        
                if (object.Equals(obtainedValues.Item1, string.Empty)) {
                    // 非数値型のフィールドでヌルまたは空文字

                    if (cell.IsNull) {
                        return null;
                    }

                    var text = cell.Text;
                    if (object.Equals(text, string.Empty)) {
                        if (cell.IsNum) {
                            // 残念な話だが、数値ではあるが十分に大きく無限に近い大きさの実数は、QVではvalueに含まれずnumberのみに含まれる場合がある
                            // この場合は Text = "" だが、通常の数値フィールドとしての表示状態になるので、ヌル扱いせずフィールド値を渡す
                            return new IxroRaFieldValue(text, cell.Number);
                        }
                        return new IxroRaFieldValue(text);
                    }

                    // （email等で）整数パターンであり、かつ長さ的に数値型として扱われる条件のテキストでは
                    // cell.IsNum に false が返り obtainedValues.Item1 に String.Empty が格納される場合がある。
                    return new IxroRaFieldValue(text);
                }

                // A non-empty fetched text whose cell holds a number keeps the cell's number with
                // its displayed text.
                if (cell.IsNum) {
                    return new IxroRaFieldValue(cell.Text, cell.Number);
                }

                return new IxroRaFieldValue(obtainedValues.Item1);
		    }
        }
    }
}
