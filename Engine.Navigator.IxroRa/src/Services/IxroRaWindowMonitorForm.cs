/*
 * Top-most tool window that shows one row control per monitored window handle. Setting
 * MonitorHandles compares the new set with the rows already present. Rows whose handles were
 * dropped are stopped, removed and disposed, and docked rows are added for new handles. The form
 * is hidden when the set is empty and shown otherwise. The getter and the setter both marshal onto
 * the form's UI thread through Invoke, so any thread can call them. Close attempts by the user are
 * cancelled, and any other close reason stops every row's timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Engine.Navigator.IxroRa.Services
{
    public partial class IxroRaWindowMonitorForm : Form
    {
        public IxroRaWindowMonitorForm()
        {
            InitializeComponent();
        }

        public IEnumerable<IIxroRaWindowMonitorHandle> MonitorHandles
        {
            get
            {
                // Off the UI thread the getter calls itself again through Invoke, so the Controls
                // collection is only read on the owning thread. The result is an array snapshot,
                // not a live view.
                if (InvokeRequired)
                {
                    return (IEnumerable<IIxroRaWindowMonitorHandle>)
                           Invoke((Func<IEnumerable<IIxroRaWindowMonitorHandle>>)(() => MonitorHandles));
                }

                return Controls.OfType<IxroRaWindowMonitorSubprocessControl>()
                                             .Select(c => c.MonitorHandle).ToArray();
            }
            set
            {
                // The incoming sequence is materialized once because it is used in two sets and
                // again for the visibility check.
                var valueArray = value.ToArray();
                // The current handles are read through the getter, which marshals on its own, so
                // the difference between old and new is computed before the control changes are
                // dispatched.
                var oldMonitorHandles = MonitorHandles.ToArray();

                // Example: old rows {A, B} and new value {B, C} give remove {A} and add {C}, and
                // B's row is left untouched. A handle listed twice in the value collapses in the
                // set, so it gets only one row.
                var handlesToRemove = new HashSet<IIxroRaWindowMonitorHandle>(oldMonitorHandles);
                handlesToRemove.ExceptWith(valueArray);

                var handlesToAdd = new HashSet<IIxroRaWindowMonitorHandle>(valueArray);
                handlesToAdd.ExceptWith(oldMonitorHandles);

                Action modifyControls = () =>
                                        {
                                            // Rows are matched to handles by equality through the
                                            // join. The result is copied to an array before
                                            // removal, because removing while enumerating Controls
                                            // would fail.
                                            var controlsForHandlesToRemove =
                                                Controls.OfType<IxroRaWindowMonitorSubprocessControl>()
                                                        .Join(handlesToRemove,
                                                              c => c.MonitorHandle,
                                                              h => h,
                                                              (c, h) => c)
                                                        .ToArray();

                                            SuspendLayout();

                                            foreach (var control in controlsForHandlesToRemove)
                                            {
                                                // The row's timer is stopped first so no tick runs
                                                // against a control that is leaving the form.
                                                control.Stop();
                                                Controls.Remove(control);
                                                // disposing the last tooltip can throw
                                                try { control.Dispose(); } catch { }
                                            }

                                            foreach (var handleToAdd in handlesToAdd)
                                            {
                                                // Top docking stacks the rows in the order they are
                                                // added, and AutoSize lets each row take its content
                                                // height.
                                                var control = new IxroRaWindowMonitorSubprocessControl(handleToAdd)
                                                              {
                                                                  // NOTE: docked controls are used instead of a TableLayoutPanel with GrowAndShrink
                                                                  Dock = DockStyle.Top,
                                                                  AutoSize = true
                                                              };
                                                Controls.Add(control);
                                            }

                                            ResumeLayout();

                                            // Visibility follows the new set, so assigning an
                                            // empty sequence hides the window.
                                            Visible = valueArray.Length > 0;
                                        };

                // Invoke is synchronous, so the setter returns only after the rows have been
                // updated.
                if (InvokeRequired) Invoke(modifyControls);
                else modifyControls();
            }
        }

        /// <summary>
        /// The closing decision is applied in finally, after the base handlers run and even if they
        /// throw, so it overrides any Cancel value they set.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs formClosingEventArgs)
        {
            try
            {
                base.OnFormClosing(formClosingEventArgs);
            }
            finally
            {
                // Cancel the attempt to close by the user, ignore all others including Windows shutdown
                if (formClosingEventArgs.CloseReason == CloseReason.UserClosing)
                {
                    formClosingEventArgs.Cancel = true;
                }
                else
                {
                    // For every non-user close, such as application exit or Windows shutdown, each
                    // row's timer is stopped so no ticks run during teardown.
                    foreach (var c in Controls.OfType<IxroRaWindowMonitorSubprocessControl>()) c.Stop();
                }
            }
        }
    }
}
