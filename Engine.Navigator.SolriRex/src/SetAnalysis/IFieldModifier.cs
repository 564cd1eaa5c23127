namespace Engine.Navigator.SolriRex.SetAnalysis
{
    /// <summary>
    /// What a set modifier lambda hands back: a field assignment or a field clear.
    /// </summary>
    public interface IFieldModifier
    {
    }
}
