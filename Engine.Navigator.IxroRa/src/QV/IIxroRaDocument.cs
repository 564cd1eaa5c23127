/*
 * Document contract that exposes its window handles, process and startup time, creates variables
 * by name, and reloads to a given target.
 */
using System;
using System.Diagnostics;

namespace Engine.Navigator.IxroRa.QV
{
    public interface IIxroRaDocument
    {
        IntPtr ApplicationWindowHandle { get; }
        IntPtr WindowHandle { get; }
        Process Process { get; }
        DateTime StartupTimestamp { get; }
        IIxroRaVariable CreateVariable(string name);
        void ReloadTo(string saveReloadTo, bool forceSectionAccess);
    }
}
