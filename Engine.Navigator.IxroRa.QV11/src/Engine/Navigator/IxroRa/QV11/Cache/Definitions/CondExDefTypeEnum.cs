/*
 * Three short-backed condition states: COND_EX_FALSE is 0, COND_EX_TRUE 1 and COND_EX_COND 2.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
	public enum CondExDefTypeEnum : short 
	{
		COND_EX_FALSE = 0,
		COND_EX_TRUE,
		COND_EX_COND
	}
}
