using System;

namespace Engine.Navigator.IxroRa.QV11
{
	/// <summary>
	/// This is a flags enum, so a sort kind can be combined with Descending, for example Text |
	/// Descending equals 18.
	/// </summary>
	[Flags]
	public enum IxroRaFieldSortBy
	{
		/// <summary>Sort numerically</summary>
		Numeric = 1,

		/// <summary>Sort textually</summary>
		Text = 2,

		/// <summary>Sort textually altering case</summary>
		NaturalText = 4,

		/// <summary>Sort in loaded order</summary>
		LoadOrder = 8,

		/// <summary>Sort descending order</summary>
		Descending = 16
	}
}
