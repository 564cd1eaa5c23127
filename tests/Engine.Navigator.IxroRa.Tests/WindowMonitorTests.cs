/*
 * Checks the window monitor's per-window handle sharing and its pause bookkeeping, with the
 * monitor resolved from a container built from the JaldaRex common module and a Module instance.
 */
using System;
using Autofac;
using Engine.Navigator.IxroRa.Services;
using Garvovex.Windows;
using Xunit;

namespace Engine.Navigator.IxroRa.Tests
{
    public class WindowMonitorTests
    {
        [Fact]
        public void One_handle_per_window_until_disposed_and_pauses_must_pair()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Garvovex.JaldaRex.Common.CommonModule>();
            builder.RegisterModule(new Module());
            using (var container = builder.Build())
            {
                var monitor = container.Resolve<IIxroRaWindowMonitor>();
                var handle = monitor.MonitorWindowBlockingDialogs(new Window(new IntPtr(4242)), 10);

                // A second request for the same window returns the existing handle until that
                // handle is disposed.
                Assert.Same(handle, monitor.MonitorWindowBlockingDialogs(new Window(new IntPtr(4242)), 10));
                Assert.Equal(TimeSpan.FromSeconds(30), handle.Elapsed);

                // ExecuteUnmonitored reports paused while its delegate runs and is unpaused again
                // once the delegate returns.
                Assert.True(handle.ExecuteUnmonitored(() => handle.IsPaused));
                Assert.False(handle.IsPaused);
                handle.UIPause();
                Assert.True(handle.IsPaused && handle.IsUIPaused);
                handle.UIResume();
                // Once the UI pause is resumed no plain pause is outstanding, so Resume throws.
                Assert.Throws<InvalidOperationException>(() => handle.Resume());

                handle.Dispose();
                Assert.NotSame(handle, monitor.MonitorWindowBlockingDialogs(new Window(new IntPtr(4242)), 10));
            }
        }
    }
}
