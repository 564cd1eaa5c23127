/*
 * Extends the content navigator contract with access to the underlying app, session token, engine
 * endpoint, reload and chart IDs; factories build one per connection string.
 */
using System;
using System.Collections.Generic;
using Garvovex.Printing;
using Garvovex.Printing.Filters;

namespace Engine.Navigator.SelneTro
{
    public interface ISenseNavigator: IContentNavigator
    {
        ISenseApp GetSenseApp();
        string GetSessionToken();
        Uri GetEngineUri();
        void ReloadApp();
        IEnumerable<string> GetAllChartIDs();
    }

    public interface ISenseNavigatorFactory
    {
        ISenseNavigator GetSenseNavigator(SelneTroConnectionString connectionString);
    }
}
