using System.Collections.Generic;
using Garvovex;
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV1210.Cache;

namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// A typed array of field values.
    /// </summary>
    public interface IIxroRaFieldValueArray<out TIxroRaFieldValue> : IReadOnlyList<TIxroRaFieldValue>
        where TIxroRaFieldValue : IxroRaFieldValue
    {
        /// <summary>
        /// Gets the size of the current page.
        /// </summary>
        int PageSize { get; }
    }

    /// <summary>
    /// Specifies the state of a value in a field.
    /// </summary>
    [System.Flags]
    public enum IxroRaFieldValueState
    {
        /// <summary>
        /// Specifies that the value allows to reduce the remaining values (so that not all fields have a solution).
        /// </summary>
        Possible = 0x0001 | 0x0002,

        /// <summary>
        /// This flag is designated to controls that allocate(display) memory in advance by assuming that the value is needed somewhere. 
        /// As currently there is no such controls in IxroRa the meaning equals to StatePossible.
        /// </summary>
        Available = Possible, //0x0001 | 0x0002,

        /// <summary>
        /// Specifies that the value is contradictory to all selections (so that not all fields have a solution).
        /// </summary>
        Incompatible = 8, // 0x0008,

        /// <summary>
        /// Specifies that the value is selected.
        /// </summary>
        Selected = 2, // 0x0002,

        /// <summary>
        /// Specifies that the value is selected and the excluded values are nowhere possible (so that not all fields have a solution).
        /// </summary>
        SelectedExcluded = 4, // 0x0004

        /// <summary>
        /// Specifies that the value is contradictory but selected (so that not all fields have a solution).
        /// </summary>
        Excluded = 0x0008 | 0x0004,

        /// <summary>
        /// Specifies that the value is contradictory to selections or is excluded.
        /// </summary>
        NotSelected = Incompatible | Compatible,

        /// <summary>
        /// Specifies that the value allows to reduce the remaining values and can be selected (so that not all fields have a solution).
        /// </summary>
        Compatible = 1, // 0x0001,

        /// <summary>
        /// Specifies that the value is not selected but all selected remaining values can be selected.
        /// </summary>
        AllSelected = Selected | SelectedExcluded, // 0x0002 | 0x0004

        /// <summary>
        /// Specifies all possible possible value state bits.
        /// </summary>
        All = Possible | SelectedExcluded | Incompatible, //0x000F,    
    }
}
