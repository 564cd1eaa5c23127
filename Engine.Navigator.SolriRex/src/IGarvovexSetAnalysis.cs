namespace Engine.Navigator.SolriRex
{
    /// <summary>
    /// Marks a set analysis type that the expression functions accept as their set argument.
    /// </summary>
    public interface IGarvovexSetAnalysis<out TGarvovexSetAnalysis>
        where TGarvovexSetAnalysis : class
    {
    }
}
