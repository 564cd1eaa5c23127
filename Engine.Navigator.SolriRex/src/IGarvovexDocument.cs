using System.Diagnostics.CodeAnalysis;

namespace Engine.Navigator.SolriRex
{
    /// <summary>
    /// Non-generic base so callers can evaluate an expression without knowing the document's
    /// concrete field and context types.
    /// </summary>
    public interface IGarvovexDocument
    {
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        IxroRaFieldValue Evaluate(string expressionToEvaluate);
    }

    /// <summary>
    /// Provides an interface for a class to reperesent a single Document within IxroRa.
    /// </summary>
    /// <typeparam name="TGarvovexExpressionContext">The type that provides expression contexts for this document.</typeparam>
    /// <typeparam name="TGarvovexDocument">The implementing type.</typeparam>
    /// <typeparam name="TGarvovexField">The type of Fields contained within this document.</typeparam>
    public interface IGarvovexDocument<out TGarvovexExpressionContext, out TGarvovexDocument, out TGarvovexField>: IGarvovexDocument
        where TGarvovexExpressionContext : class, IGarvovexExpressions<TGarvovexExpressionContext> 
        where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
    {
        /// <summary>
        /// Gets the field with the specific <paramref name="fieldName"/> from this document or errors.
        /// </summary>
        /// <param name="fieldName">The name of the field to get.</param>
        /// <returns>The Garvovex Field.</returns>
        TGarvovexField GetField(string fieldName);

        /// <summary>
        /// Covariant type parameters let a document of a derived type be used where a less specific
        /// document interface is expected.
        /// </summary>
        TGarvovexExpressionContext Expressions { get; }
    }
}
