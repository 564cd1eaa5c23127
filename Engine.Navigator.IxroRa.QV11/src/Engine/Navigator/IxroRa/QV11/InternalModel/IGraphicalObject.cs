using Engine.Navigator.IxroRa.QV;

namespace Engine.Navigator.IxroRa.QV11.InternalModel
{
	/// <summary>IGraphicalObject interface</summary>
	internal interface IGraphicalObject : IObject, IIxroRaGraphicalObject
	{
		#region Property
		/// <summary>Hidden ticket for this graphical object</summary>
		/// <exception cref="IxroRaException" accessor="get">Thrown when the state of the object cannot be retreived.</exception>
		string HideTicketId { get; }
		#endregion
	}
}
