namespace Engine.Navigator.IxroRa.QV11
{
	/// <summary>Specifies the available ixroRa window states for objects that support it</summary>
	internal enum IxroRaSheetObjectWindowStatus
	{
		/// <summary>Object is showed in a normal window</summary>
		Normal,

		/// <summary>Object is minimized</summary>
		Minimized,

		/// <summary>Object is maximized</summary>
		Maximized
	}
}
