/*
 * Declares connection health tracking keyed by connection string: allocation status messages
 * update it, entries can be reset, queried or refreshed, and per-engine error flags come back as a
 * table.
 */
using System;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Repo.Model;
using static Garvovex.JaldaRex.Repo.Model.DataConnection;

namespace Garvovex.JaldaRex.Scheduler.Service
{
	public interface IConnectionStatusMonitor
	{
		int ErrorTimeoutSeconds { get; }

		void ApplyStatusChange(EngineAllocationStatusMessage status);
		void ResetConnectionStatus(string connectionString);
		DataConnectionStatus GetConnectionStatus(string connectionString);
		void RefreshStatus();
		Table<string, Guid, bool> GetConnectionEngineErrorStatusTable();
	}
}
