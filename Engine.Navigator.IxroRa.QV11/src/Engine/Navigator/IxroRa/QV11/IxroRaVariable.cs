/*
 * Wraps a document variable so it can be read as an evaluated value or as raw text, and its
 * content rewritten. Values come from evaluating a formula that refers to the variable by its
 * quoted id, and IsSystem comes from the optional description.
 */
using Engine.Navigator.SolriRex;
using Engine.Navigator.SolriRex.Expressions;
using Garvovex.Printing.Filters;
using Garvovex.IxroRa11;
using System;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaVariable : IxroRaObject, IxroRa.QV.IIxroRaVariable, IGarvovexVariable
    {
        private readonly Variable _variable;
        private readonly IVariableDescription _variableDescription;
        private readonly string _variableFormula;
        private readonly Lazy<bool> _isSystem;

        public IxroRaVariable(IxroRaDocument ixroRaDocument, Variable variable, IVariableDescription variableDescription, string variableId) : base(ixroRaDocument, 'V', variableId, variableId, false)
        {
            _variable = variable;
            _variableDescription = variableDescription;
            _variableFormula = "=" + IxroRaHelper.QuoteFieldAndVariableName(variableId);
            // Computed at most once and thread-safe; a missing description counts as not system.
            _isSystem = new Lazy<bool>(() => _variableDescription != null && (_variableDescription.IsConfig || _variableDescription.IsReserved), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        }

        #region Overrides of IxroRaObject

        public override void InitializeObject()
        {
        }

        #endregion
        public bool IsSystem => _isSystem.Value;

        #region Public methods

        /// <summary>
        /// When the document filter is void and the raw content is a formula, meaning its first
        /// non-whitespace character is '=', the value is evaluated as Null; plain content such as
        /// "42" is still evaluated through the variable formula.
        /// </summary>
        public IxroRaFieldValue GetValue()
        {
            return Document.Filter.IsVoid && _variable.GetRawContent().TrimStart().StartsWith("=", StringComparison.Ordinal)
                ? Document.Evaluate("=Null")
                : Document.Evaluate(_variableFormula);
        }

        public string GetRawValue()
        {
            return _variable.GetRawContent();
        }

        public void SetRawValue(string rawValue)
        {
            _variable.SetContent(rawValue, false);
        }

        #endregion
    }
}
