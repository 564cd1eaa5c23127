/*
 * Runs a fixed sequence of connectivity and configuration checks for a SelneTro connection string
 * and reports each check as a pass or fail outcome. Each check is a lambda passed to a local
 * wrapper that runs it and turns any exception into a failed outcome carrying the exception
 * message. A failing check therefore never stops the later ones. After every check the whole
 * accumulated log is passed to the caller's callback, so progress is reported step by step. The
 * checks call static QRSApi helpers for port probes, version, proxy id, app list, app info,
 * engines, QPS port and ticket.
 */
using System;
using System.Linq;
using Engine.Navigator.SelneTro;
using Engine.Navigator.SelneTro.SDK;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using static Engine.Navigator.SelneTro.SDK.QRSApi;
using static Garvovex.Reporting.Engine.Messages.Diagnostics.DiagnoseStep;
using Diagnostics = Garvovex.Reporting.Engine.Messages.Diagnostics.DiagnoseResponseMessage;

namespace Engine.Navigator.SelneTro
{
	public class SelneTroDiagnose : IConnectionStringDiagnoser
	{
		#region General props

		private readonly Func<Garvovex.Printing.ConnectionString, IContentNavigator> _navigatorFactory;
		private readonly NPLog _log = NPLogManager.GetLogger(typeof(SelneTroDiagnose));

		public SelneTroDiagnose(Func<Garvovex.Printing.ConnectionString, IContentNavigator> navigatorFactory)
		{
			_navigatorFactory = navigatorFactory;
		}

		public void PerformDiagnosis(
			Garvovex.Printing.ConnectionString connectionString,
			DiagnoseRequestMessage requestMessage,
			Diagnostics.EngineLog log,
			Action<Diagnostics.EngineLog> sendResponse)
		{
			// The cast runs before any step, so a connection string of another type throws
			// InvalidCastException out of this method and no outcome is logged.
			var senseConnectionString = (SelneTroConnectionString) connectionString;

			// Both variables are captured by the wrapper and overwritten on every step, so each
			// outcome reflects only its own step.
			var result = true;
			var err = "";

			// The steps run in the order they are called below; each one adds its outcome to the
			// log and then sends the full log, not just the newest entry.
			Action<DiagnoseStep,Action> action = (step, proc) => { 
				try
				{
					proc();
					result = true;
					err = "";
				}
				catch (Exception e)
				{
					result = false;
					err = e.Message;
					_log.ErrorFormat("*** PerformDiagnosis found a problem: {0}", e.Message);
				}

				log.Add(step, new Diagnostics.Outcome(result, err));
				sendResponse(log);
			};



			// QRSPort is parsed as an integer on each use; the probe gives up after 10 seconds.
			action(SenseQrsIsReachable, () =>
			{
				if (IsPortOpened(senseConnectionString.ProxyHost(),
					int.Parse(QRSPort), TimeSpan.FromSeconds(10)) == false)
					throw new Exception(
						$"Cannot open port {QRSPort} on {senseConnectionString.ProxyHost()}");
			});

			action(SenseIsAllowHttp, () =>
			{
				if (IsProxyUrlSchemeAllowed(senseConnectionString) == false)
					throw new Exception($"Http schema not allowed");
			});

			// This step passes when the version request succeeds. The same call is repeated under
			// SenseQrsGetVersion so that each step gets its own outcome.
			action(SenseQrsCertificateIsValid, () =>
			{
				GetSenseVersion(senseConnectionString);
			});

			action(SenseIsValidUser, () =>
			{
				if (!IsDomainUser(senseConnectionString.Identity))
					throw new Exception($"Not a domain User : {senseConnectionString.Identity}");
			});

			action(SenseQrsGetVersion, () =>
			{
				GetSenseVersion(senseConnectionString);
			});

			action(SenseQrsGetProxyId, () =>
			{
				GetProxyID(senseConnectionString);
			});

			action(SenseGetAllAppsList, () => {
				GetAllAppsList(senseConnectionString);
			});

			action(SenseQrsAppInfo, () =>
			{
				// The inner catch only rewraps the failure so the message names the AppId; the
				// outer wrapper still records it as a failed outcome.
				try
				{
					var appInfo = QRSApi.GetAppInfo(senseConnectionString, senseConnectionString.AppId);
					// Reading the id means a null app info fails the step with a
					// NullReferenceException instead of passing silently.
					var id = appInfo.id;
				}
				catch (Exception ex)
				{
					throw new Exception(
						$"Cannot get AppInfo for AppID {senseConnectionString.AppId} : {ex.Message}");
				}
			});

			action(SenseQrsGetValidEngines, () => {
				var appEngines = GetValidEngines(senseConnectionString).ToArray();
				// An empty engine list is treated as a failure of this step.
				if (!appEngines.Any())
				{
					throw new Exception($"No valid Engine found for App {senseConnectionString.AppId}");
				}
			});


			action(SenseEnginesAreReachable, () => {
				// Engines are fetched again so this step does not depend on the previous one. An
				// empty list passes here because nothing is probed.
				var appEngines = GetValidEngines(senseConnectionString).ToArray();
				var diagMessage = "";
				foreach (var appEngine in appEngines)
				{
					// Each entry has every "/" removed and is then split on ':', for example
					// "host:4747/" becomes host "host" and port "4747".
					var componentsEngine = appEngine.Replace("/", "").Split(':');
					if (!IsPortOpened(componentsEngine[0],
						int.Parse(componentsEngine[1]), TimeSpan.FromSeconds(10)))
					{
						// Failures are accumulated rather than thrown at once, so a single outcome
						// lists every unreachable engine.
						diagMessage += $"Valid Sense Engine {componentsEngine[0]} is not reachable on port {componentsEngine[1]}. ";
					}
				}
				if (diagMessage != "") throw new Exception(diagMessage);
			});


			action(SenseLookupQpsPort, () => {
				var qpsRestPort = LookupQpsRestPort(senseConnectionString);
			});


			action(SenseQpsPortIsReachable, () => {
				// The QPS port is looked up again instead of reusing the previous step's result. A
				// non-numeric value fails the step at int.Parse, and the probe waits at most 5
				// seconds.
				var qpsRestPort = LookupQpsRestPort(senseConnectionString);
				if (IsPortOpened(senseConnectionString.ProxyHost(),
					int.Parse(qpsRestPort), TimeSpan.FromSeconds(5)) == false)
					throw new Exception(
						$"Cannot open port {qpsRestPort} on {senseConnectionString.ProxyHost()}");
			});

			action(SenseGetGarvovexTicket, () => {
				var ticket = GetGarvovexTicket(senseConnectionString);
			});

		}	
		#endregion
	}
}
