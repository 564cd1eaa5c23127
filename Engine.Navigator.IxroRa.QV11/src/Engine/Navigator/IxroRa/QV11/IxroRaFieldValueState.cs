using System;

namespace Engine.Navigator.IxroRa.QV11
{
	/// <summary>Specifies the state a field value is in</summary>
	[Flags]
	public enum IxroRaFieldValueState
	{
		/// <summary>The current value is compatible (implicit)</summary>
		Compatible = 1,

		/// <summary>The current value is selected</summary>
		Selected = 2,

		/// <summary>The current value was explicitly selected and is also excluded</summary>
		SelectedExcluded = 4,

		/// <summary>The current value is incompatible (implicit)</summary>
		Incompatible = 8,

		/// <summary>The current value is selected, whether excluded or not</summary>
		AllSelected = Selected | SelectedExcluded,

		/// <summary>The current value is excluded</summary>
		Excluded = Incompatible | SelectedExcluded,

		/// <summary>The current value is available for selection</summary>
		Available = Compatible | Selected, Possible = Compatible | Selected,
		
		/// <summary>The current value is not selected</summary>
		NotSelected = Compatible | Incompatible,

		/// <summary>Combination of all value states</summary>
		All = Compatible | Selected | SelectedExcluded | Incompatible,
	}
}
