/*
 * Routes a generic connection-string diagnosis to the pool's diagnoser, passing the log and the
 * response callback through unchanged while the request message goes unused.
 */
using Engine.Navigator.IxroRa;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using System;

namespace Engine.Navigator.IxroRa
{
	internal class IxroRaConnectionStringDiagnoser : IConnectionStringDiagnoser
	{
		private readonly IIxroRaPool _pool;

		public IxroRaConnectionStringDiagnoser(IIxroRaPool pool)
		{
			_pool = pool;
		}


		void IConnectionStringDiagnoser.PerformDiagnosis(ConnectionString connectionString, DiagnoseRequestMessage requestMessage, 
			DiagnoseResponseMessage.EngineLog log, Action<DiagnoseResponseMessage.EngineLog> sendResponse)
		{
			// Any other connection string type fails here with InvalidCastException.
			var qvConnectionString = (IxroRaConnectionString)connectionString;
			_pool.GetDiagnoser().PerformDiagnosis(qvConnectionString, log, sendResponse);
		}
	}
}
