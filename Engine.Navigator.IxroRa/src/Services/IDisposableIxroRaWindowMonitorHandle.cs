using System;

namespace Engine.Navigator.IxroRa.Services
{
    /// <summary>
    /// A monitoring handle whose Dispose ends the monitoring of its window.
    /// </summary>
    public interface IDisposableIxroRaWindowMonitorHandle : IIxroRaWindowMonitorHandle, IDisposable
    {
    }
}
