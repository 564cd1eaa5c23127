using System;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace Garvovex.Engine.Extensions.WinForms
{
  /// <summary>
  /// This class encapsulates UI extensions.
  /// </summary>
  public static class ControlExtensions
  {
    /// <summary>
    /// This method performs an action on a control on the UI thread if required.
    /// </summary>
    /// <typeparam name="TControl">The type of the control.</typeparam>
    /// <param name="control">The control instance extended by this method.</param>
    /// <param name="action">The action to perform on the control.</param>
    public static void Do<TControl>(this TControl control, Action<TControl> action) where TControl : Control
    {
      // InvokeRequired is true only when the caller is off the thread that owns the control's
      // handle.
      if (control.InvokeRequired)
      {
        // BeginInvoke does not wait, so the action may run after this method returns, and any
        // exception it throws is raised on the UI thread.
        control.BeginInvoke(action, control);
      }
      else
      {
        // On the UI thread the action runs synchronously, and its exceptions reach the caller.
        action(control);
      }
    }

    /// <summary>
    /// This method performs an action on a control on the UI thread if required.
    /// </summary>
    /// <typeparam name="TControl">The type of the control.</typeparam>
    /// <param name="control">The control instance extended by this method.</param>
    /// <param name="action">The action to perform on the control.</param>
    public static void Do<TControl>(this TControl control, Action action) where TControl : Control
    {
      // The same dispatch rule applies here for an action that takes no argument.
      if (control.InvokeRequired)
      {
        control.BeginInvoke(action);
      }
      else
      {
        action();
      }
    }

    /// <summary>
    /// Performs an action on a control on the UI thread if required.
    /// </summary>
    /// <typeparam name="TControl">The type of the control.</typeparam>
    /// <param name="control">The control instance extended by this method.</param>
    /// <param name="action">The action to perform on the control.</param>
    /// <returns>A Task representing the function on the UI thread.</returns>
    public static Task DoAsync<TControl>(this TControl control, Func<TControl, Task> action) where TControl : Control
    {
      // Off the UI thread, a worker thread blocks in EndInvoke until the UI call has produced its
      // Task, and Unwrap then completes when that inner Task does. On the UI thread the returned
      // Task is the action's own.
      if (control.InvokeRequired)
      {
        // Create the dispatch result.
        var result = control.BeginInvoke(action, control);

        // Create and return a task handling dispatch.
        return Task.Factory.StartNew(() => (Task)control.EndInvoke(result)).Unwrap();
      }
      else
      {
        // Create a task wrapping the action executed asynchronously.
        return action(control);
      }
    }
  }
}
