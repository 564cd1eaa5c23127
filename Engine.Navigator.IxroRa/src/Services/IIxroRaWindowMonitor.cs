/*
 * Contract for watching a window for blocking dialogs, starting at a given check interval and
 * returning a disposable handle. The handle has two pause pairs. Pause and Resume are used by
 * ExecuteUnmonitored, and UIPause and UIResume are used by the Pause and Resume buttons in the
 * monitor rows. It also exposes the window title, the elapsed time and a way to restore the
 * default check speed.
 */
using System;
using Garvovex.Windows;

namespace Engine.Navigator.IxroRa.Services
{
    public interface IIxroRaWindowMonitor
    {
        IDisposableIxroRaWindowMonitorHandle MonitorWindowBlockingDialogs(Window window, int initialCheckInterval);
    }

    public interface IIxroRaWindowMonitorHandle
    {
        void Pause();
        void Resume();
        void UIPause();
        void UIResume();
        string WindowTitle { get; }
        bool IsPaused { get; }
        bool IsUIPaused { get; }
        TimeSpan Elapsed { get; }
        void RestoreDefaultCheckSpeed();
    }
}
