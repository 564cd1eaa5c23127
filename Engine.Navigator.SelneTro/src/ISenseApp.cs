/*
 * Contract for an app session: its connection string, engine endpoint, process, session token and
 * expression evaluation into a filter value.
 */
using Garvovex.Printing.Filters;
using System;
using System.Diagnostics;

namespace Engine.Navigator.SelneTro
{
    public interface ISenseApp
    {
        SelneTroConnectionString GetConnectionString();
        Uri EngineUri { get; set; }
        Process Process { get; }
        FilterFieldValue EvaluateEx(string expression);
        string SessionToken { get; set; }
    }
}
