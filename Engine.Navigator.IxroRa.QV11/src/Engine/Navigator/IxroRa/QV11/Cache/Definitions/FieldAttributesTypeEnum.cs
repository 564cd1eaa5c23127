/*
 * Short-backed codes for the type of a field's values.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
	public enum FieldAttributesTypeEnum: short
	{
		UNKNOWN   ,
		TEXT      ,
		REAL      ,
		DATE      ,
		TIME      ,
		TIMESTAMP ,
		INTERVAL  ,
		/// <summary>
		/// Numbering jumps from 6 to 10 here, so FIX is 11 and MONEY 12.
		/// </summary>
		INTEGER=10,
		FIX       ,
		MONEY
	}
}
