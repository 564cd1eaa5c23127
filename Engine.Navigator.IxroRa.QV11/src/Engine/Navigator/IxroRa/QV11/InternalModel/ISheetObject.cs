namespace Engine.Navigator.IxroRa.QV11.InternalModel
{
	/// <summary>
	/// An object placed on a sheet of the internal model.
	/// </summary>
	internal interface ISheetObject : IGraphicalObject, IChild
	{
	}
}
