/*
 * Contract for diagnosing a connection string, where results are written into an engine log and
 * passed to a response callback.
 */
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using System;

namespace Engine.Navigator.IxroRa
{
    public interface IIxroRaConnectionStringDiagnoser
    {
        void PerformDiagnosis(IxroRaConnectionString connectionString,
                              DiagnoseResponseMessage.EngineLog log,
                              Action<DiagnoseResponseMessage.EngineLog> sendResponse);
    }
}
