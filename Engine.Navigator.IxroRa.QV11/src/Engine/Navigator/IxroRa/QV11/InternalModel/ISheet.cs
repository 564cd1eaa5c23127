namespace Engine.Navigator.IxroRa.QV11.InternalModel
{
	/// <summary>
	/// A sheet of the internal model.
	/// </summary>
	internal interface ISheet : IGraphicalObject
	{
	}
}
