using JetBrains.Annotations;

namespace Engine.Navigator.SolriRex
{
    /// <summary>
    /// Non-generic base for fields, exposing only the ids needed to build object and expression
    /// references.
    /// </summary>
    public interface IGarvovexField
    {
        [PublicAPI]
        string PartialIxroRaObjectId { get; }

        [PublicAPI]
        string IxroRaExpressionId { get; }
    }

    /// <summary>
    /// Provides an interface for a class to represent a single field within Ixrora.
    /// </summary>
    /// <typeparam name="TGarvovexExpressionContext">The type that provides expression contexts for this document.</typeparam>
    /// <typeparam name="TGarvovexDocument">The type of document that contains this field.</typeparam>
    /// <typeparam name="TGarvovexField">The implementing type.</typeparam>
    public interface IGarvovexField<out TGarvovexExpressionContext, out TGarvovexDocument, out TGarvovexField>: IGarvovexField
        where TGarvovexExpressionContext : class, IGarvovexExpressions<TGarvovexExpressionContext>
        where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField> 
        where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
    {
        /// <summary>
        /// The owning document; the generic constraints tie field and document to the same
        /// expression context type.
        /// </summary>
        TGarvovexDocument Document { get; }
    }
}
