/*
 * Describes a sheet column in the abstract: its identity, type and indexes, and a header, enable
 * flag and visible flag that are either static or computed from expressions against a document.
 * Subclasses supply all of these values. The base derives whether the column is fully materialized
 * and handles cloning under a new id, handing the actual copies to InnerClone or to the
 * full-argument Clone. The static-settings Clone overload fills any unknown indexes before calling
 * that abstract overload.
 */
using System;
using Garvovex.IxroRa11;
using Engine.Navigator.IxroRa;

namespace Engine.Navigator.IxroRa.QV11
{
    using Garvovex.Reporting.Engine.Messages;

    internal abstract class IxroRaColumnInfo
    {

        /// <summary>
        /// Each instance gets a fresh random reference id when it is constructed, independent of
        /// Id, so two columns with the same Id still differ by RefId.
        /// </summary>
        private readonly Guid _refId = Guid.NewGuid();

        public Guid RefId => _refId;

        public abstract string Id { get; }
        public abstract ColumnType? ColumnType { get; }
        public abstract string Comment { get; }
        public abstract int CollectionIndex { get; }

        public virtual int GroupIndex => 0;

        public abstract int? DbTableColumnIndex { get; }
        public abstract int? CellColumnIndex { get; }
        public abstract int? GraphicalColumnIndex { get; }
        public abstract bool IsHeaderCalculated { get; }
        public abstract string HeaderExpression { get; }
        public abstract bool IsEnableConditional { get; }
        public abstract string EnableExpression { get; }
        public abstract bool IsVisibleConditional { get; }
        public abstract string VisibleExpression { get; }
        public abstract string GetCurrentHeader(IxroRaDocument document);
        public abstract bool GetCurrentEnable(IxroRaDocument document);
        public abstract bool GetCurrentVisible(IxroRaDocument document);
        public abstract IxroRaHorizontalAlignment HorizontalTextAlignment { get; }
        public abstract IxroRaHorizontalAlignment HorizontalNumberAlignment { get; }
        public abstract IxroRaHorizontalAlignment HorizontalLabelAlignment { get; }
        /// <summary>
        /// True only when header, enable and visibility are all static and the type, graphical
        /// index and database table index are all known; the cell column index is not checked.
        /// </summary>
        public bool IsMaterialized => !IsHeaderCalculated && !IsEnableConditional && !IsVisibleConditional && GraphicalColumnIndex != null && DbTableColumnIndex != null && ColumnType != null;
        public IxroRaColumnInfo Clone(string newId)
        {
            if (null == newId)
            {
                throw new ArgumentNullException("newId");
            }

            // A prefixed id is reduced to its bare part before the comparison, so the prefix
            // followed by the current Id resolves to this same column.
            if (newId.StartsWith(IxroRa.Constants.SheetObjectIdPrefix))
            {
                newId = newId.Substring(IxroRa.Constants.SheetObjectIdPrefix.Length);
            }

            // When the normalized new id equals the current Id, no copy is made and this instance
            // itself is returned.
            if (newId.NormalizeIxroRaObjectLocation() == Id)
            {
                return this;
            }

            return InnerClone(newId);
        }

        public abstract IxroRaColumnInfo InnerClone(string newId);
        public abstract IxroRaColumnInfo Clone(string header, ColumnType columnType, bool enable, bool visible, int dbTableColumnIndex, int cellColumnIndex, int graphicalColumnIndex);

        /// <summary>
        /// A copy with static header, type and flags that keeps this column's indexes; an index
        /// not known yet becomes -1.
        /// </summary>
        public IxroRaColumnInfo Clone(string header, ColumnType columnType, bool enable, bool visible)
        {
            return Clone(header, columnType, enable, visible, DbTableColumnIndex ?? -1, CellColumnIndex ?? -1, GraphicalColumnIndex ?? -1);
        }
        public abstract IxroRaColumn NewColumn(IxroRaSheetObject sheetObject);

    }

}
