/*
 * Short-backed field definition kinds, from NOT_PRESENT at 0 up to IS_EXPR at 5.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
	public enum FieldDefExTypeEnum : short
	{
		NOT_PRESENT=0,
		PRESENT,
		IS_CYCLIC_GROUP,
		IS_DRILL_GROUP,
		IS_VAR,
		IS_EXPR
	}
}
