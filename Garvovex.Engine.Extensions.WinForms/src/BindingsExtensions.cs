using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Garvovex.Engine.Extensions.WinForms
{
  /// <summary>
  /// This class helps data bind Garvovex Engine classes to controls.
  /// </summary>
  public static class BindingsExtensions
  {
    /// <summary>
    /// This method checks a given rectangle contains a given point.
    /// </summary>
    /// <param name="area">The Rect to perform contains on.</param>
    /// <param name="e">The source to be checked.</param>
    /// <returns>True if the rectangle contains the point.</returns>
    public static bool Contains(this Rect area, Point e)
    {
      // Top and Left are inclusive and the right and bottom edges are exclusive, so with Left 10
      // and Width 5 the point passes for x from 10 to 14 and fails at x equal to 15.
      return e.y >= area.Top && e.y < (area.Height + area.Top) && e.x >= area.Left && e.x < (area.Width + area.Left);
    }

    /// <summary>
    /// This method decorates an enumerable by executing an action on each element before yielding.
    /// </summary>
    /// <typeparam name="T">The type of objects in the source.</typeparam>
    /// <param name="source">The source to be decorated.</param>
    /// <param name="action">The action to be performed on each element.</param>
    /// <returns>An enumerable where each element has been processed by the given action.</returns>
    public static IEnumerable<T> Decorate<T>(this IEnumerable<T> source, Action<T> action)
    {
      // The body runs lazily, so the action fires only while the caller enumerates and fires again
      // on each further enumeration.
      foreach (var x in source)
      {
        action(x);
        // The action has already run on the element before the caller receives it.
        yield return x;
      }
    }

    /// <summary>
    /// This method is meant to bind any collection of objects to a binding source.
    /// </summary>
    /// <typeparam name="T">The type of objects to be bound.</typeparam>
    /// <param name="bindingSource">The binding source.</param>
    /// <param name="items">The items to bind.</param>
    public static void DataBind<T>(this BindingSource bindingSource, IEnumerable<T> items)
    {
      // Binding is suspended around the reload so bound controls are not refreshed once for each
      // added item.
      bindingSource.SuspendBinding();
      bindingSource.Clear();

      // If enumerating the items or adding one throws, the exception is swallowed and the source
      // keeps only the items added so far.
      try
      {
        foreach (var item in items)
        {
          bindingSource.Add(item);
        }
      }
      catch (Exception)
      {
        /*We have to catch exceptions from deattaching*/
      }

      // This is reached on both the success and the failure path, so binding never stays
      // suspended.
      bindingSource.ResumeBinding();
    }

    /// <summary>
    /// Binds the chart control's MouseClick event for Selection Support with 2D, Scatter or Combination charts
    /// This method is applicable only to Categorical data. For Continuous date/time data see the methods for updating with
    /// ListBoxes
    ///   - Call visualization.GetHyperCubeData on resize or repaint.
    /// </summary>
    /// <param name="chart">chart control that needs to be bound for selection</param>
    /// <param name="visualization">visualization that will be the target of the selection update</param>
    public static void SelectBind(this Chart chart, IGenericObject visualization)
    {
      chart.MouseClick += (sender, args) =>
      {
        // HitTest returns a negative PointIndex when the click lands on something other than a
        // data point.
        var result = ((Chart)sender).HitTest(args.X, args.Y);
        //searching to find if user cliked on data point, index will be 0 or greater.
        if (result.PointIndex >= 0)
        {
          // Dimension index 0 is used whatever the chart type, and the false flag forces the
          // selection rather than toggling it.
          visualization.SelectHyperCubeValues("/qHyperCubeDef", 0, new[] { result.PointIndex }, false);//true - to toggle selection, false - to force selection
          //Not depending ChartType selecting Dimension at index 0 for X-Axis data member
        }
        else
        {
          ((GenericObject)visualization).ClearSelections("/qHyperCubeDef", null);
        }
      };
    }

    /// <summary>
    /// Binds any control accepting a value to any method accepting any Garvovex Engine type.
    /// </summary>
    /// <typeparam name="T">The type of control.</typeparam>
    /// <param name="control">The control instance.</param>
    /// <param name="source">The source for values.</param>
    /// <param name="action">The action to perform on the control an values.</param>
    public static void DataBind<T>(this T control, IQixClassBase source, Action<T, IQixClassBase> action)
    {
      // Capture the current synchronization context.
      var dispatcher = SynchronizationContext.Current;

      // Subscribe to the Changed event for the source.
      ((IChangeNotifier)source).Changed += (sender, e) =>
      {
        // Use SynchronizationContext instead of BeginInvoke.
        dispatcher.Post(o => action((T)o, source), control);
      };

      // Perform initial binding.
      action.Invoke(control, source);
    }

    /// <summary>
    /// Binds a source to a ListControl.
    /// </summary>
    /// <typeparam name="T">The type of the TSource.</typeparam>
    /// <typeparam name="TValue">The type of the items to bind.</typeparam>
    /// <param name="control">The ListControl to bind to the source.</param>
    /// <param name="source">The source to bind to the ListControl.</param>
    /// <param name="action">The action to perform on source changes.</param>
    /// <param name="displayMember">The property to display from the items.</param>
    /// <param name="valueMember">The value to display from the items.</param>
    public static void DataBind<T, TValue>(
        this ListControl control,
        T source,
        Func<T, IEnumerable<TValue>> action,
        string displayMember = null,
        string valueMember = null) where T : IChangeNotifier
    {
      // Capture the current synchronization context.
      var dispatcher = SynchronizationContext.Current;

      // The item type is fixed by TValue, so the list has a schema even before the first load
      // fills it.
      var bindingSource = new BindingSource(typeof(TValue), "");

      // Set the controle properties.
      control.DataSource = bindingSource;
      // Null members are replaced by empty strings, so the list control falls back to showing the
      // items themselves.
      control.DisplayMember = displayMember ?? string.Empty;
      control.ValueMember = valueMember ?? string.Empty;

      // Create the dispatch action.
      var dispatch = new Action<T>(sender =>
      {
        // The data load runs on the captured context, so the items are enumerated on the UI thread
        // and not on the thread that raised the change. The initial binding is posted too, which
        // means the list stays empty until the UI message loop runs.
        dispatcher.Post(o => bindingSource.DataBind(action((T)o)), sender);
      });

      // Subscribe to source changed notifications.
      source.Changed += (sender, e) => dispatch((T)sender);

      // Perform initial binding.
      dispatch(source);
    }
  }
}
