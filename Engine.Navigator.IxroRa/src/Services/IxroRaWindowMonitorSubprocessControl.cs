/*
 * Row control for one monitored handle. At construction and on each timer tick it forces its
 * parent form to stay top-most, reads the elapsed time, pause states and title from the handle,
 * and refreshes the labels and the visible Pause or Resume button. Button clicks are forwarded to
 * UIPause or UIResume. RemotingExceptions from the handle are counted, and on the fourth one the
 * row removes itself from its form.
 */
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Garvovex.Windows;

namespace Engine.Navigator.IxroRa.Services
{
    public partial class IxroRaWindowMonitorSubprocessControl : UserControl
    {
        private readonly IIxroRaWindowMonitorHandle _handle;
        /// <summary>
        /// The count is never reset, so the failures that lead to removal need not be consecutive.
        /// </summary>
        private int _remotingExceptions = 0;

        public IxroRaWindowMonitorSubprocessControl(IIxroRaWindowMonitorHandle handle)
        {
            _handle = handle;

            SuspendLayout();

            InitializeComponent();
            // During construction ParentForm is still null, so only the labels and buttons are
            // filled in before the first tick.
            UpdateLabelsAndButtons();

            ResumeLayout();

            // The designer sets no Interval, so the Windows Forms timer default of 100 ms applies.
            handleTimer.Start();
        }

        public IIxroRaWindowMonitorHandle MonitorHandle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Only stops the refresh; the handle and the monitoring it represents are not touched.
        /// </summary>
        public void Stop()
        {
            handleTimer.Stop();
        }

        private void handleTimer_Tick(object sender, EventArgs e)
        {
            UpdateLabelsAndButtons();
        }

        private void UpdateLabelsAndButtons()
        {
            var form = ParentForm;

            if (form != null)
            {
                Action act = () =>
                             {
                                 // The form's own window is found among the enumerated top-level
                                 // windows by matching its handle. The wrapper is disposed once it
                                 // has been forced top-most.
                                 var hWnd = form.Handle;
                                 var wnd = Window.GetWindows(wnd_ => wnd_.Handle == hWnd).FirstOrDefault();
                                 if (wnd == null) return;
                                 wnd.ForceTopMost();
                                 wnd.Dispose();
                             };
                act.SwallowExceptions();
            }

            try
            {
                // All four values are read before any label changes, so a RemotingException from
                // any of them leaves the row as it was.
                var elapsed = _handle.Elapsed;
                var isPaused = _handle.IsPaused;
                var windowTitle = _handle.WindowTitle;
                var isUIPaused = _handle.IsUIPaused;

                SuspendLayout();

                // The ss specifier prints only the seconds component, so 75.5 seconds shows as
                // "15s.500ms". The label is empty while paused or while the elapsed time is zero
                // or negative.
                elapsedLabel.Text = isPaused || elapsed <= TimeSpan.Zero
                                        ? String.Empty
                                        : elapsed.ToString(@"ss's.'fff'ms'");

                subprocessLabel.Text = String.Format("Window {0} dialog tracking is {1}",
                                                     windowTitle,
                                                     isPaused ? "paused" : "waiting for kill.");

                // Which button is shown follows IsUIPaused, not IsPaused, so a pause made through
                // ExecuteUnmonitored does not swap the buttons.
                var isResumeCaption = isUIPaused;
                pauseButton.Visible = !isResumeCaption;
                resumeButton.Visible = isResumeCaption;

                ResumeLayout();
            }
            catch (RemotingException)
            {
                // continue
                _remotingExceptions++;
                // but if we got more than three exceptions, remove the control
                if (_remotingExceptions <= 3) return;

                // The form captured at the top of the method is used here, so removal is skipped
                // if the control had no parent at that time.
                var form_ = form;
                if (form_ == null) return;

                try
                {
                    form.SuspendLayout();
                    try
                    {
                        // Removing the row directly means the form's MonitorHandles getter stops
                        // reporting this handle. A later setter call that still lists the handle
                        // will then add a new row for it.
                        form_.Controls.Remove(this);
                    }
                    finally
                    {
                        form.ResumeLayout();
                    }
                }
                catch { }
            }
        }

        private void pauseresumeButton_Click(object sender, EventArgs e)
        {
            // Both buttons share this handler, and the sender tells which caption was clicked.
            var isPauseCaption = sender == pauseButton;

            if (isPauseCaption)
            {
                _handle.UIPause();
            }
            else
            {
                _handle.UIResume();
            }

            SuspendLayout();

            // The buttons are swapped at once instead of waiting for the next tick to read
            // IsUIPaused.
            pauseButton.Visible = !isPauseCaption;
            resumeButton.Visible = isPauseCaption;

            ResumeLayout();
        }
    }
}
