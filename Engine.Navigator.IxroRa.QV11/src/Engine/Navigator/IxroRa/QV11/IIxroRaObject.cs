namespace Engine.Navigator.IxroRa.QV11
{
	using Engine.Navigator.IxroRa.QV;

	/// <summary>IIxroRaObject interface</summary>
	internal interface IIxroRaObject<out TProperties> : QV.IIxroRaObject
		where TProperties : IxroRaObject.IObjectProperties<TProperties>
	{
		// Method/s

		#region ModifyProperties
		/// <summary>Modifies the properties</summary>
		/// <param name="code">A <see cref="System.Action{TProperties}" /> the caller must create</param>
		/// <exception cref="IxroRaException" accessor="get">Thrown when this ixroRa object does not exist.</exception>
		void ModifyProperties(System.Action<TProperties> code);

		/// <summary>Modifies the properties</summary>
		/// <typeparam name="TResult">Result</typeparam>
		/// <param name="code">A <see cref="System.Func{TProperties, TResult}" /> the caller must create</param>
		/// <exception cref="IxroRaException" accessor="get">Thrown when this ixroRa object does not exist.</exception>
		TResult ModifyProperties<TResult>(System.Func<TProperties, TResult> code);
		#endregion
	}
}
