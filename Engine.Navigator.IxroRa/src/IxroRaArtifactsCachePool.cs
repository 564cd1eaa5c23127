/*
 * Exposes the inherited artifacts cache pool through the IxroRa cache interface.
 */
using Engine.Navigator.SolriRex.Cache;
using Engine.Navigator.IxroRa.QV;

namespace Engine.Navigator.IxroRa
{
	internal class IxroRaArtifactsCachePool : GarvovexArtifactsCachePool, IIxroRaArtifactsCachePool
	{
	}
}
