using Engine.Navigator.IxroRa.QV;

namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// Specifies the type of a dimension.
    /// Implements <see cref="IIxroRaDimension.Kind"/>.
    /// </summary>
    public enum DimensionKind
    {
        // Don't use this value.
        // It indicates that the IIxroRaDimension object failed to provide the kind according to "GetProperties()", but it should have thrown an exception if it couldn't provide it.
        None = -1,

        // Type 0: Not present
        NotPresent = 0,

        // Type 1: Field
        Field = 1,

        // Type 2: Cyclic Group
        CyclicGroup = 2,

        // Type 3: Drill Down Group
        DrillDownGroup = 3,

        // Type 4: Variable
        Variable = 4,

        // Type 5: Expression (chart)
        Expression = 5,
    }
}
