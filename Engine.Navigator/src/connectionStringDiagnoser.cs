/*
 * Declares the contract for diagnosing a ConnectionString against a request, with an EngineLog
 * handed to a sendResponse callback, plus a delegate building a diagnoser per connection string.
 */
using System;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Diagnostics;

namespace Engine.Navigator
{
    public interface IConnectionStringDiagnoser
    {
        void PerformDiagnosis(ConnectionString connectionString, DiagnoseRequestMessage requestMessage, DiagnoseResponseMessage.EngineLog log, Action<DiagnoseResponseMessage.EngineLog> sendResponse);
    }

    public delegate IConnectionStringDiagnoser ConnectionStringDiagnoserFactory(ConnectionString connectionString);
}
