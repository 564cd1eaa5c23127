/*
 * Binds the generic expression engine, and its set analysis, to this library's document, field,
 * variable and helper types; the constructor only passes the document to the base.
 */
using Engine.Navigator.SolriRex.Expressions;
using Engine.Navigator.SolriRex.SetAnalysis;
using Garvovex.IxroRa11;// IxroRa Lib

namespace Engine.Navigator.IxroRa.QV11.Expressions
{
    internal class IxroRaExpressions : GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>
    {
       
        public IxroRaExpressions(IxroRaDocument doc) : base(doc)
        {
		}
    }
}
