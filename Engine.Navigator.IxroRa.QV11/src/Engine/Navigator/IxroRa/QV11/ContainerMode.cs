/*
 * Two container display modes: a single object or a grid.
 */
namespace Engine.Navigator.IxroRa.QV11
{
	enum ContainerMode { SingleObject, Grid }
}
