/*
 * Factory contract that returns a navigator for a connection string, honouring cancellation, and
 * supplies a connection string diagnoser.
 */
using System.Threading;

namespace Engine.Navigator.IxroRa
{
    public interface IIxroRaNavigatorFactory
    {
        IIxroRaNavigator GetIxroRa(IxroRaConnectionString connectionString, CancellationToken cancellationToken);

        IIxroRaConnectionStringDiagnoser GetDiagnoser();
    }
}
