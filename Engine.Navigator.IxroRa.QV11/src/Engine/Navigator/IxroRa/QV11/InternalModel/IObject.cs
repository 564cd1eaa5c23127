using Engine.Navigator.SolriRex;

namespace Engine.Navigator.IxroRa.QV11.InternalModel
{
	/// <summary>
	/// An object of the internal model of an open document: its ids.
	/// </summary>
	internal interface IObject : IGarvovexDocumentObject
	{
	}
}
