using Engine.Navigator.SolriRex.Cache;

namespace Engine.Navigator.IxroRa.QV
{
    /// <summary>
    /// The artifacts cache shared by all IxroRa navigators.
    /// </summary>
    public interface IIxroRaArtifactsCachePool : IGarvovexArtifactsCachePool
    {
    }
}
