namespace Engine.Navigator.IxroRa.QV11
{
	/// <summary>Specifies the kinds of dimensions</summary>
	public enum DimensionKind { None = -1, NotPresent, Field, CyclicGroup, DrillDownGroup, Variable, Expression }
}
