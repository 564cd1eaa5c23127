/*
 * Adapts an expression to the shared column interface, for a column that has no dimension kind and
 * no field behind it. Code given to the default-format path runs unchanged, while numeric-format
 * execution and searching throw NotSupportedException. Its values are reported as having real
 * empty strings and real nulls, with no null-as-empty-string quirk. It makes no claim that values
 * or numbers have distinct text forms.
 */
using System;
using System.Collections.Generic;
using Engine.Navigator.SolriRex;
using Engine.Navigator.SolriRex.Expressions;
using Engine.Navigator.SolriRex.SetAnalysis;
using Engine.Navigator.IxroRa.QV11.Expressions;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaExpression : IxroRaColumn.Column<IxroRaExpressionInfo>
    {
        #region Constructors & destructors
        public IxroRaExpression(IxroRaSheetObject.GraphBasics graphBasics,
            IxroRaExpressionInfo expressionInfo)
            : base(graphBasics, expressionInfo)
        {
        }
        #endregion

        #region Public methods
        public override void InitializeObject()
        {
        }
        #endregion

        #region Public properties
        public override DimensionKind DimensionKind
        {
            get { return DimensionKind.None; }
        }

        #endregion

        #region Code execution format dependition
        public override T ExecuteCodeAsNumericFormat<T>(Func<T> code)
        {
            // Numeric-format execution is not available for expressions, so callers must use
            // ExecuteCodeAsDefaultFormat instead.
            throw new NotSupportedException();
        }

        public override T ExecuteCodeAsDefaultFormat<T>(Func<T> code)
        {
            // Runs the delegate as is, with no format change before or after it.
            return code();
        }
        #endregion

        #region Data type dependition

        public override bool HasTrueEmptyStrings()
        {
            return true; // IxroRa doesn't uses '-' as empty strings in expressions
        }

        public override bool HasTrueNulls()
        {
            return true; // IxroRa doesn't uses '-' as nulls in expressions
        }

        public override bool HasNullAsEmptyStringBug(bool useCurrentSelections)
        {
            return false; // IxroRa doesn't contain such things
        }
        #endregion

        /// <summary>
        /// An expression has no field, so its values are not checked for distinct texts.
        /// </summary>
        public override bool ValuesHaveDistinctTextRepresentations(string customFormat = null)
        {
            return false;
        }

        /// <summary>
        /// Returns false for the same reason as ValuesHaveDistinctTextRepresentations, so callers
        /// cannot count on each number having its own text.
        /// </summary>
        public override bool NumbersHaveDistinctTextRapresentations(string customFormat = null)
        {
            return false;
        }

        #region Search
        public override bool CanSearchFor
        {
            // Always false, matching SearchFor, which throws; callers should check this before
            // searching.
            get { return false; }
        }
        /// <summary>
        /// Always false, so format changes are not offered for an expression column.
        /// </summary>
        public override bool CanChangeFormat
        {
            get { return false; }
        }

        public override IEnumerable<IxroRaColumnValue> SearchFor(Func<IxroRaField, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis> setAnalysisFunc, string customFormat = null)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
