/*
 * Test plug-in with two sense navigator factories. One always declines by returning null. The
 * other opens a recording navigator, or throws TimeoutException for the app "unreachable". The
 * recording navigator logs Filter, Process and Close in Calls and returns fixed dates from January
 * 1 to 4, 2020. It derives its session token and engine URI from the connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Garvovex.Printing;

namespace Engine.Navigator.SelneTro.Tests
{
    // This assembly is named Engine.Navigator.SelneTro.Tests.dll and sits beside
    // Engine.Navigator.SelneTro.dll, so the navigator Module's plug-in scan finds it and registers
    // this module, as it does for the SDK plug-in.
    public class SensePlugInModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Both factories are registered as the same service, so a consumer resolving all
            // ISenseNavigatorFactory instances gets the declining one first.
            builder.RegisterType<DecliningSenseNavigatorFactory>().As<ISenseNavigatorFactory>();
            builder.RegisterType<AppSenseNavigatorFactory>().As<ISenseNavigatorFactory>();
        }
    }

    public class DecliningSenseNavigatorFactory : ISenseNavigatorFactory
    {
        /// <summary>
        /// Returns null for every connection string and never opens anything.
        /// </summary>
        public ISenseNavigator GetSenseNavigator(SelneTroConnectionString connectionString) => null;
    }

    // Opens any app except "unreachable", which fails like an engine that does not answer.
    public class AppSenseNavigatorFactory : ISenseNavigatorFactory
    {
        public ISenseNavigator GetSenseNavigator(SelneTroConnectionString connectionString)
        {
            // Exact, case-sensitive match on the AppId.
            if (connectionString.AppId == "unreachable")
                throw new TimeoutException("engine did not answer");
            return new AppSenseNavigator(connectionString);
        }
    }

    public class AppSenseNavigator : ISenseNavigator
    {
        private readonly SelneTroConnectionString _connectionString;

        public AppSenseNavigator(SelneTroConnectionString connectionString) { _connectionString = connectionString; }

        /// <summary>
        /// Records one entry per forwarded call, in call order.
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public IFilterResponse Filter(IFilterRequest request) { Calls.Add("Filter"); return new AppliedFilterResponse(); }

        /// <summary>
        /// Logs one "Process" per call, not per request. ToList fixes one null response for each
        /// request.
        /// </summary>
        public IEnumerable<IContentResponse> Process(IEnumerable<IContentRequest> requests) { Calls.Add("Process"); return requests.Select(r => (IContentResponse)null).ToList(); }

        /// <summary>
        /// Each timestamp method returns a different day, so a test can tell which method's value
        /// came back.
        /// </summary>
        public DateTime OpenDocumentReloadTimestamp() => new DateTime(2020, 1, 1);
        public DateTime LastDocumentReloadTimestamp() => new DateTime(2020, 1, 2);
        public DateTime OpenMetadataReloadTimestamp() => new DateTime(2020, 1, 3);
        public DateTime LastMetadataReloadTimestamp() => new DateTime(2020, 1, 4);
        public void Close() => Calls.Add("Close");
        /// <summary>
        /// Each read returns the current time.
        /// </summary>
        public DateTime StartupTimestamp => DateTime.UtcNow;

        public ISenseApp GetSenseApp() => null;
        public string GetSessionToken() => "np17-" + _connectionString.AppId;
        /// <summary>
        /// The engine URI is the ProxyUrl from the connection string.
        /// </summary>
        public Uri GetEngineUri() => _connectionString.ProxyUrl;
        public void ReloadApp() { }
        public IEnumerable<string> GetAllChartIDs() => Enumerable.Empty<string>();
    }
}
