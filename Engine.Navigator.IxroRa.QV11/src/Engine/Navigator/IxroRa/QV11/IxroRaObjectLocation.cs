namespace Engine.Navigator.IxroRa.QV11
{
	/// <summary>Specifies the location of the ixroRa object</summary>
	public enum IxroRaObjectLocation
	{
		/// <summary>User location</summary>
		User,

		/// <summary>Document location</summary>
		Document,

		/// <summary>Server location</summary>
		Server,

		/// <summary>Made by the adapter, not stored in the host</summary>
		Synthetic
	}
}
