/*
 * Two internal hide modes: Managed is 0 and Unmaneged 1.
 */
namespace Engine.Navigator.IxroRa.QV11
{
	internal enum IxroRaObjectHide { Managed, Unmaneged }
}
