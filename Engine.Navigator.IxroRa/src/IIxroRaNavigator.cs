/*
 * Navigator contract that adds the connection string it was opened with and the document it
 * exposes to the general content navigator.
 */
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV;
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa
{
    public interface IIxroRaNavigator :
        IContentNavigator
    {
        IxroRaConnectionString ConnectionString { get; }
        IIxroRaDocument Document { get; }
    }
}
