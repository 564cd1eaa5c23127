/*
 * Builds a switch statement out of chained calls, and adds small helpers for locking, optional
 * disposal and null-guarded delegate calls. Switch wraps a value in a builder object. Case and
 * Default calls gather labels into a pending group, and the next call that supplies a statement
 * binds that statement to every label in the group, like stacked labels in a C# switch. End looks
 * up the wrapped value and runs the bound statement or the default. Each call returns the same
 * builder typed as a stage interface, and those stage types narrow which calls can come next at
 * compile time.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace System
{
  public static partial class ObjectExtensions
  {
    #region switch

    /// <summary>
    /// Holds the state both builders share: the switched value, the pending label group and the
    /// handlers bound so far. Handlers are Func&lt;TResult&gt;; the action builder uses object as
    /// TResult and returns null.
    /// </summary>
    private class SwitchCaseBase<TSwitchLabel, TResult>
    {
      /// <summary>
      /// The value being switched on; End looks it up among the bound labels.
      /// </summary>
      protected readonly TSwitchLabel Value;
      /// <summary>
      /// True when the next label should start a new group. It is set on construction and after
      /// each statement is bound, and cleared once a label or default joins the group.
      /// </summary>
      protected bool Initial;
      /// <summary>
      /// Whether the pending group includes the default label.
      /// </summary>
      protected bool DefaultCase;

      /// <summary>
      /// Statement End runs when no label matches; while it is null, End returns default(TResult).
      /// </summary>
      private Func<TResult> _default;
      /// <summary>
      /// Labels of the pending group. They are kept after a statement is bound so that a following
      /// Goto can rewrite that group's handlers, and are cleared only when the next group starts.
      /// </summary>
      protected readonly List<TSwitchLabel> CurrentCases = new List<TSwitchLabel>();
      /// <summary>
      /// One handler per label; a label can be bound only once per switch.
      /// </summary>
      private readonly Dictionary<TSwitchLabel, Func<TResult>> _cases = new Dictionary<TSwitchLabel, Func<TResult>>();

      /// <summary>
      /// The flag and label arguments let one builder hand its pending group to a new builder with
      /// a different result type.
      /// </summary>
      protected SwitchCaseBase(TSwitchLabel value, bool initialValue, bool defaultCase, IEnumerable<TSwitchLabel> currentCases)
      {
        Value = value;
        Initial = initialValue;
        DefaultCase = defaultCase;
        // Null means there are no pending labels to carry over.
        if (currentCases != null)
          CurrentCases.AddRange(currentCases);
      }
      /// <summary>
      /// Adds a label to the pending group. Example: Case(1).Case(2).Case(3, s) — the first call
      /// clears the old group because Initial is true, the next two append, and s is bound to {1,
      /// 2, 3}.
      /// </summary>
      protected void AddCase(TSwitchLabel @case)
      {
        if (Initial)
        {
          CurrentCases.Clear();
          DefaultCase = false;
        }
        CurrentCases.Add(@case);
        Initial = false;
      }
      /// <summary>
      /// Marks the pending group as including default, first starting a new group if a statement
      /// was just bound.
      /// </summary>
      protected void AddDefault()
      {
        if (Initial)
        {
          CurrentCases.Clear();
          DefaultCase = false;
        }
        DefaultCase = true;
        Initial = false;
      }

      /// <summary>
      /// Binds one statement to the default, if it is in the group, and to every pending label. It
      /// then sets Initial so the next label opens a new group.
      /// </summary>
      protected void CreateCases(Func<TResult> caseStatement)
      {
        if (DefaultCase)
        {
          // Binding a default a second time throws InvalidOperationException.
          if (_default != null)
            throw new InvalidOperationException("Duplicate default case");

          _default = caseStatement;
        }

        foreach (var @case in CurrentCases)
        {
          // A label bound earlier in the chain throws here. Labels ahead of it in this group, and
          // the default, are already bound by then.
          if (_cases.ContainsKey(@case))
            throw new InvalidOperationException($"Duplicate {@case} case");

          _cases[@case] = caseStatement;
        }

        // CurrentCases is left as is, so a Goto right after this still sees the group just bound.
        Initial = true;
      }
      /// <summary>
      /// Works like goto case: each handler of the group just bound is replaced by one that runs
      /// the original, discards its result, then runs the target label's handler and returns that
      /// result.
      /// </summary>
      protected void CreateGoto(TSwitchLabel @case)
      {
        Func<Func<TResult>, Func<TResult>> wrap = original => () =>
                                                             {
                                                               original();
                                                               // The target is looked up when the handler runs, not
                                                               // when Goto is called, so it may be bound later in
                                                               // the chain before End. If it is never bound, the
                                                               // dictionary indexer throws KeyNotFoundException.
                                                               return _cases[@case]();
                                                             };

        // If default is in the group, its handler is chained in the same way.
        if (DefaultCase)
          _default = wrap(_default);

        foreach (var c in CurrentCases)
          _cases[c] = wrap(_cases[c]);
      }

      /// <summary>
      /// Runs at most one bound handler: the one for Value, else the default, else returns
      /// default(TResult). Example: 5.Switch().Case(1, a).Default(b).End() finds no label 5 and
      /// runs b. A null Value skips the lookup, which the dictionary would reject, and goes
      /// straight to the default.
      /// </summary>
      protected TResult End()
      {
        return Value != null && _cases.TryGetValue(Value, out Func<TResult> code)
          ? code()
          : _default == null
            ? default
            : _default();
      }
    }
    /// <summary>
    /// Builder for switches whose statements are Action delegates. One object implements every
    /// stage interface and returns itself from each call, so the stage types only limit what the
    /// caller may call next. Calls that pass a Func or a plain value move the chain onto a
    /// typed-result builder.
    /// </summary>
    private class SwitchCase<TSwitchLabel> : SwitchCaseBase<TSwitchLabel, object>, ISwitch<TSwitchLabel>,
      ISwitchCaseBase<TSwitchLabel, Action, ISwitch<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>, ISwitchDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitch<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitch<TSwitchLabel>>,
      ISwitchDefault<TSwitchLabel>,
      ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitchDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchDefault<TSwitchLabel>>,
      ISwitchCaseDefaultWithStatement<TSwitchLabel>,
      ISwitchCaseDefault<TSwitchLabel>,
      ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitchCaseDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel>>,
      ISwitchCaseStatementBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel>>,
      ISwitchCaseWithStatement<TSwitchLabel>,
      ISwitchCase<TSwitchLabel>,
      ISwitchCaseBase<TSwitchLabel, Action, ISwitchCase<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>, ISwitchCaseDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitchCase<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCase<TSwitchLabel>>,
      ISwitchCaseStatementBase<TSwitchLabel, ISwitchCase<TSwitchLabel>>
    {
      // Starts with Initial true and no default, so the first label opens the first group.
      public SwitchCase(TSwitchLabel value)
        : base(value, true, false, null) { }
      // Adapts an Action to the base class's Func<object>; the null it returns is what End yields
      // for an action switch.
      private void CreateActions(Action caseStatement)
      {
        CreateCases(() =>
                    {
                      caseStatement();
                      return null;
                    });
      }

      // Moves the chain to a result type. The new SwitchCase<TSwitchLabel, TResult> copies the
      // value, the flags and the pending labels, but not handlers bound on this object, then
      // registers the case there.
      ISwitchCaseWithStatement<TSwitchLabel, TResult> ISwitch<TSwitchLabel>.Case<TResult>(TSwitchLabel @case, Func<TResult> caseStatement)
      {
        return ((ISwitchCase<TSwitchLabel, TResult>)new SwitchCase<TSwitchLabel, TResult>(Value, Initial, DefaultCase, CurrentCases)).Case(@case, caseStatement);
      }
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> ISwitch<TSwitchLabel>.Default<TResult>(Func<TResult> caseStatement)
      {
        return ((ISwitchCase<TSwitchLabel, TResult>)new SwitchCase<TSwitchLabel, TResult>(Value, Initial, DefaultCase, CurrentCases)).Default(caseStatement);
      }

      // The value is captured once and returned each time the case runs.
      ISwitchCaseWithStatement<TSwitchLabel, TResult> ISwitch<TSwitchLabel>.Case<TResult>(TSwitchLabel @case, TResult caseStatement)
      {
        return ((ISwitchCase<TSwitchLabel, TResult>)new SwitchCase<TSwitchLabel, TResult>(Value, Initial, DefaultCase, CurrentCases)).Case(@case, () => caseStatement);
      }
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> ISwitch<TSwitchLabel>.Default<TResult>(TResult caseStatement)
      {
        return ((ISwitchCase<TSwitchLabel, TResult>)new SwitchCase<TSwitchLabel, TResult>(Value, Initial, DefaultCase, CurrentCases)).Default(() => caseStatement);
      }

      // Adds default to the pending group without a statement. The returned ISwitchDefault offers
      // only Case calls, so a label with a statement has to follow.
      ISwitchDefault<TSwitchLabel> ISwitchCaseBase<TSwitchLabel, Action, ISwitch<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>, ISwitchDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>.Default()
      {
        AddDefault();
        return this;
      }
      // Binds the action to default together with any labels already pending. For example,
      // Case(1).Default(a) runs a both for 1 and for unmatched values.
      ISwitchCaseDefaultWithStatement<TSwitchLabel> ISwitchCaseBase<TSwitchLabel, Action, ISwitch<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>, ISwitchDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>.Default(
        Action                  caseStatement)
      {
        AddDefault();
        CreateActions(caseStatement);
        return this;
      }

      ISwitchCaseWithStatement<TSwitchLabel> ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitch<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>>.Case(TSwitchLabel @case, Action statement)
      {
        AddCase(@case);
        CreateActions(statement);
        return this;
      }

      // Moves to the typed builder after a bare Default. The pending default flag is carried over,
      // so the Func is bound to default and to this label together.
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> ISwitchDefault<TSwitchLabel>.Case<TResult>(TSwitchLabel @case, Func<TResult> statement)
      {
        return ((ISwitchCaseDefaultBase<TSwitchLabel, Func<TResult>, ISwitchCaseDefault<TSwitchLabel, TResult>, ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult>>)
          new SwitchCase<TSwitchLabel, TResult>(Value, Initial, DefaultCase, CurrentCases)).Case(@case, statement);
      }
      ISwitchCaseDefaultWithStatement<TSwitchLabel> ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitchDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>.Case(TSwitchLabel @case,
        Action                                       statement)
      {
        AddCase(@case);
        CreateActions(statement);
        return this;
      }
      ISwitchCaseDefaultWithStatement<TSwitchLabel> ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitchCaseDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>.Case(TSwitchLabel @case,
        Action                                             statement)
      {
        AddCase(@case);
        CreateActions(statement);
        return this;
      }

      // The result of End, null for an action switch, is dropped.
      void ISwitchCaseStatementBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel>>.End() { End(); }
      // Chains the group just bound to the handler of the target label; see CreateGoto.
      ISwitchCaseDefault<TSwitchLabel> ISwitchCaseStatementBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel>>.Goto(
        TSwitchLabel                   @case)
      {
        CreateGoto(@case);
        return this;
      }

      ISwitchCaseDefault<TSwitchLabel> ISwitchCaseBase<TSwitchLabel, Action, ISwitchCase<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>, ISwitchCaseDefault<TSwitchLabel>,
        ISwitchCaseDefaultWithStatement<TSwitchLabel>>.Default()
      {
        AddDefault();
        return this;
      }
      ISwitchCaseDefaultWithStatement<TSwitchLabel> ISwitchCaseBase<TSwitchLabel, Action, ISwitchCase<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>, ISwitchCaseDefault<TSwitchLabel>,
        ISwitchCaseDefaultWithStatement<TSwitchLabel>>.Default(Action caseStatement)
      {
        AddDefault();
        CreateActions(caseStatement);
        return this;
      }
      ISwitchCaseWithStatement<TSwitchLabel> ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitchCase<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>>.Case(TSwitchLabel @case, Action statement)
      {
        AddCase(@case);
        CreateActions(statement);
        return this;
      }

      void ISwitchCaseStatementBase<TSwitchLabel, ISwitchCase<TSwitchLabel>>.End() { End(); }
      ISwitchCase<TSwitchLabel> ISwitchCaseStatementBase<TSwitchLabel, ISwitchCase<TSwitchLabel>>.Goto(TSwitchLabel @case)
      {
        CreateGoto(@case);
        return this;
      }

      // A bare label returns the same stage type, so several labels can stack before one
      // statement.
      ISwitch<TSwitchLabel> ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitch<TSwitchLabel>>.Case(TSwitchLabel @case)
      {
        AddCase(@case);
        return this;
      }
      ISwitchDefault<TSwitchLabel> ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchDefault<TSwitchLabel>>.Case(TSwitchLabel @case)
      {
        AddCase(@case);
        return this;
      }
      ISwitchCaseDefault<TSwitchLabel> ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel>>.Case(TSwitchLabel @case)
      {
        AddCase(@case);
        return this;
      }
      ISwitchCase<TSwitchLabel> ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCase<TSwitchLabel>>.Case(TSwitchLabel @case)
      {
        AddCase(@case);
        return this;
      }

    }
    /// <summary>
    /// Builder for switches that produce a TResult. It uses the same pattern of one object behind
    /// all stage interfaces, and End returns the matched handler's result. It offers no Goto.
    /// </summary>
    private class SwitchCase<TSwitchLabel, TResult>
      : SwitchCaseBase<TSwitchLabel, TResult>, ISwitchCaseWithStatement<TSwitchLabel, TResult>, ISwitchCase<TSwitchLabel, TResult>,
        ISwitchCaseDefaultBase<TSwitchLabel, Func<TResult>, ISwitchCase<TSwitchLabel, TResult>, ISwitchCaseWithStatement<TSwitchLabel, TResult>>,
        ISwitchCaseDefaultBase<TSwitchLabel, TResult, ISwitchCase<TSwitchLabel, TResult>, ISwitchCaseWithStatement<TSwitchLabel, TResult>>,
        ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCase<TSwitchLabel, TResult>>,
        ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult>, ISwitchCaseDefault<TSwitchLabel, TResult>,
        ISwitchCaseDefaultBase<TSwitchLabel, Func<TResult>, ISwitchCaseDefault<TSwitchLabel, TResult>, ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult>>,
        ISwitchCaseDefaultBase<TSwitchLabel, TResult, ISwitchCaseDefault<TSwitchLabel, TResult>, ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult>>,
        ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel, TResult>>,
        ISwitchCaseStatementBase<TResult>
    {
      /// <summary>
      /// Takes over the value, the flags and the pending labels from the action builder.
      /// </summary>
      public SwitchCase(TSwitchLabel value, bool initialValue, bool defaultCase, IEnumerable<TSwitchLabel> currentCases)
        : base(value, initialValue, defaultCase, currentCases) { }

      ISwitchCaseDefault<TSwitchLabel, TResult> ISwitchCase<TSwitchLabel, TResult>.Default()
      {
        AddDefault();
        return this;
      }
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> ISwitchCase<TSwitchLabel, TResult>.Default(Func<TResult> caseStatement)
      {
        AddDefault();
        CreateCases(caseStatement);
        return this;
      }
      /// <summary>
      /// The constant is wrapped in a lambda so that it binds like a Func.
      /// </summary>
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> ISwitchCase<TSwitchLabel, TResult>.Default(TResult caseStatement)
      {
        AddDefault();
        CreateCases(() => caseStatement);
        return this;
      }

      ISwitchCaseWithStatement<TSwitchLabel, TResult> ISwitchCaseDefaultBase<TSwitchLabel, Func<TResult>, ISwitchCase<TSwitchLabel, TResult>, ISwitchCaseWithStatement<TSwitchLabel, TResult>>.Case(
        TSwitchLabel @case, Func<TResult> statement)
      {
        AddCase(@case);
        CreateCases(statement);
        return this;
      }
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> ISwitchCaseDefaultBase<TSwitchLabel, Func<TResult>, ISwitchCaseDefault<TSwitchLabel, TResult>, ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult>>.Case(
        TSwitchLabel @case, Func<TResult> statement)
      {
        AddCase(@case);
        CreateCases(statement);
        return this;
      }

      /// <summary>
      /// Returns the matched handler's result, the default's result, or default(TResult).
      /// </summary>
      TResult ISwitchCaseStatementBase<TResult>.End() { return End(); }

      ISwitchCase<TSwitchLabel, TResult> ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCase<TSwitchLabel, TResult>>.Case(TSwitchLabel @case) { AddCase(@case); return this; }
      ISwitchCaseWithStatement<TSwitchLabel, TResult> ISwitchCaseDefaultBase<TSwitchLabel, TResult, ISwitchCase<TSwitchLabel, TResult>, ISwitchCaseWithStatement<TSwitchLabel, TResult>>.Case(
        TSwitchLabel @case, TResult statement)
      {
        AddCase(@case);
        CreateCases(() => statement);
        return this;
      }
      ISwitchCaseDefault<TSwitchLabel, TResult> ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel, TResult>>.Case(TSwitchLabel @case) { AddCase(@case); return this; }
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> ISwitchCaseDefaultBase<TSwitchLabel, TResult, ISwitchCaseDefault<TSwitchLabel, TResult>, ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult>>.
        Case(TSwitchLabel @case, TResult statement)
      {
        AddCase(@case);
        CreateCases(() => statement);
        return this;
      }
    }

    // ReSharper disable TypeParameterCanBeVariant
    public interface ISwitchCaseStatementBase<out TResult> { TResult End(); }
    /// <summary>
    /// Stage after an action statement. End runs the switch, and Goto chains the group just bound
    /// to another label.
    /// </summary>
    public interface ISwitchCaseStatementBase<in TSwitchLabel, out TSwitch>
    {
      void End();
      TSwitch Goto(TSwitchLabel @case);
    }

    /// <summary>
    /// Adds a label without a statement and returns the stage given by TSwitch.
    /// </summary>
    public interface ISwitchCaseDefaultBaseBase<in TSwitchLabel, out TSwitch> { TSwitch Case(TSwitchLabel @case); }

    /// <summary>
    /// Adds a label and binds the statement to it and to the rest of the pending group.
    /// </summary>
    public interface ISwitchCaseDefaultBase<in TSwitchLabel, in TStatement, out TSwitch, out TSwitchWithStatement> : ISwitchCaseDefaultBaseBase<TSwitchLabel, TSwitch>
    {
      TSwitchWithStatement Case(TSwitchLabel @case, TStatement caseStatement);
    }

    /// <summary>
    /// Adds default, either bare or with a statement bound to it and to the pending labels.
    /// </summary>
    public interface ISwitchCaseBase<in TSwitchLabel, in TStatement, out TSwitch, out TSwitchWithStatement, out TSwitchDefault, out TSwitchDefaultWithStatement> :
      ISwitchCaseDefaultBase<TSwitchLabel, TStatement, TSwitch, TSwitchWithStatement>, ISwitchCaseDefaultBaseBase<TSwitchLabel, TSwitch>
    {
      TSwitchDefault Default();
      TSwitchDefaultWithStatement Default(TStatement caseStatement);
    }
    /// <summary>
    /// Action stage that also accepts a case with a Func statement.
    /// </summary>
    public interface ISwitchDefaultBase<in TSwitchLabel, out TSwitch, out TSwitchWithStatement> : ISwitchCaseDefaultBase<TSwitchLabel, Action, TSwitch, TSwitchWithStatement>, ISwitchCaseDefaultBaseBase<TSwitchLabel, TSwitch>
    {
      TSwitchWithStatement Case<TResult>(TSwitchLabel @case, Func<TResult> caseStatement);
    }

    /// <summary>
    /// Entry stage returned by Switch. Action cases and defaults stay on the action builder, while
    /// Func or value cases fix the result type.
    /// </summary>
    public interface ISwitch<TSwitchLabel> :
      ISwitchCaseBase<TSwitchLabel, Action, ISwitch<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>, ISwitchDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitch<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>>
    {
      ISwitchCaseWithStatement<TSwitchLabel, TResult> Case<TResult>(TSwitchLabel @case, Func<TResult> caseStatement);
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> Default<TResult>(Func<TResult> caseStatement);
      ISwitchCaseWithStatement<TSwitchLabel, TResult> Case<TResult>(TSwitchLabel       @case, TResult caseStatement);
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> Default<TResult>(TResult caseStatement);
    }
    public interface ISwitchDefault<TSwitchLabel> :
      ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitchDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchDefault<TSwitchLabel>> { ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> Case<TResult>(TSwitchLabel @case, Func<TResult> caseStatement); }

    /// <summary>
    /// Typed-result stage that takes cases with a Func or a constant statement, and default in
    /// bare, Func and constant forms.
    /// </summary>
    public interface ISwitchCase<TSwitchLabel, TResult> : ISwitchCaseDefaultBase<TSwitchLabel, Func<TResult>, ISwitchCase<TSwitchLabel, TResult>, ISwitchCaseWithStatement<TSwitchLabel, TResult>>,
      ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCase<TSwitchLabel, TResult>>, ISwitchCaseDefaultBase<TSwitchLabel, TResult, ISwitchCase<TSwitchLabel, TResult>, ISwitchCaseWithStatement<TSwitchLabel, TResult>>
    {
      ISwitchCaseDefault<TSwitchLabel, TResult> Default();
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> Default(Func<TResult> caseStatement);
      ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> Default(TResult caseStatement);
    }
    // ReSharper restore TypeParameterCanBeVariant

    // ReSharper disable once UnusedMember.Global
    public static ISwitch<TSwitchExpression> Switch<TSwitchExpression>(this TSwitchExpression @this)
    {
      // Labels are matched through the dictionary's default equality comparer for the type.
      return new SwitchCase<TSwitchExpression>(@this);
    }

    #endregion

    #region lock
    public static TResult Locked<TResult>(this object @this, Func<TResult> code)
    {
      var entered = false;
      try
      {
        Monitor.Enter(@this, ref entered);

        return code();
      }
      finally
      {
        if (entered) Monitor.Exit(@this);
      }
    }
    /// <summary>
    /// Action form of Locked, with the same rules for taking and releasing the lock.
    /// </summary>
    public static void Locked(this object @this, Action code)
    {
      var entered = false;
      try
      {
        Monitor.Enter(@this, ref entered);

        code();
      }
      finally
      {
        if (entered) Monitor.Exit(@this);
      }
    }
    #endregion

    #region Dispose
    public static void TryDispose(this object @this)
    {
      (@this as IDisposable)?.Dispose();
    }
    #endregion

    #region As
    /// <summary>
    /// Null-guarded call: a null input returns null, otherwise the delegate's result is returned.
    /// The four overloads cover reference or nullable-value input combined with reference or
    /// nullable-value output.
    /// </summary>
    public static TResult AsDo<TAs, TResult>(this TAs @this, Func<TAs, TResult> @do)
      where TAs : class where TResult : class
    {
      return @this == null ? null : @do(@this);
    }
    public static TResult? AsDo<TAs, TResult>(this TAs @this, Func<TAs, TResult?> @do)
      where TAs : class where TResult : struct
    {
      return @this == null ? null : @do(@this);
    }

    /// <summary>
    /// For nullable-value input, the delegate receives the unwrapped value.
    /// </summary>
    public static TResult AsDo<TAs, TResult>(this TAs? @this, Func<TAs, TResult> @do)
      where TAs : struct where TResult : class
    {
      return @this == null ? null : @do(@this.Value);
    }
    public static TResult? AsDo<TAs, TResult>(this TAs? @this, Func<TAs, TResult?> @do)
      where TAs : struct where TResult : struct
    {
      return @this == null ? null : @do(@this.Value);
    }


    /// <summary>
    /// The action forms run the delegate only for a non-null input and do nothing otherwise.
    /// </summary>
    public static void AsDo<TAs>(this TAs @this, Action<TAs> @do)
      where TAs : class
    {
      if (@this != null) @do(@this);
    }
    public static void AsDo<TAs>(this TAs? @this, Action<TAs> @do)
      where TAs : struct
    {
      if (@this.HasValue) @do(@this.Value);
    }
    #endregion
  }
}
