namespace Engine.Navigator.SolriRex
{
    /// <summary>
    /// Marks an expression context type; documents and fields name their context type through it.
    /// </summary>
    public interface IGarvovexExpressions<out TGarvovexExpressionContext>
        where TGarvovexExpressionContext : class
    {
    }
}
