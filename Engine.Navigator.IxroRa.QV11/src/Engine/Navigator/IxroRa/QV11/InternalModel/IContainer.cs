using Engine.Navigator.IxroRa.QV;
using Garvovex;

namespace Engine.Navigator.IxroRa.QV11.InternalModel
{
	/// <summary>IContainer interface</summary>
	internal interface IContainer : ISheetObject, IChild, IParent, IIxroRaContainer, IIxroRaSheetObjectsParent
	{
		#region Property
		/// <summary>Currently active (selected) object</summary>
		/// <exception cref="IxroRaException" accessor="get">Thrown when this container does not exist.</exception>
		/// <exception cref="IxroRaException" accessor="set">Thrown when this container does not exist.</exception>
		IReadWriteProperty<IxroRaSheetObject> ActiveSheetObject { get; }
		#endregion
	}
}
