namespace System
{
  public static partial class ObjectExtensions
  {
    // The steps of the fluent switch that follow a label, a statement or a default, as
    // SwitchCase<TSwitchLabel> (statements are actions) and SwitchCase<TSwitchLabel, TResult>
    // (statements return TResult) implement them. Default is offered until a default was given;
    // End and Goto only after a statement.
    // ReSharper disable TypeParameterCanBeVariant
    public interface ISwitchCase<TSwitchLabel> :
      ISwitchCaseBase<TSwitchLabel, Action, ISwitchCase<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>, ISwitchCaseDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitchCase<TSwitchLabel>, ISwitchCaseWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCase<TSwitchLabel>> { }

    public interface ISwitchCaseWithStatement<TSwitchLabel> : ISwitchCase<TSwitchLabel>, ISwitchCaseStatementBase<TSwitchLabel, ISwitchCase<TSwitchLabel>> { }

    public interface ISwitchCaseDefault<TSwitchLabel> :
      ISwitchCaseDefaultBase<TSwitchLabel, Action, ISwitchCaseDefault<TSwitchLabel>, ISwitchCaseDefaultWithStatement<TSwitchLabel>>,
      ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel>> { }

    public interface ISwitchCaseDefaultWithStatement<TSwitchLabel> : ISwitchCaseDefault<TSwitchLabel>, ISwitchCaseStatementBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel>> { }

    public interface ISwitchCaseWithStatement<TSwitchLabel, TResult> : ISwitchCase<TSwitchLabel, TResult>, ISwitchCaseStatementBase<TResult> { }

    public interface ISwitchCaseDefault<TSwitchLabel, TResult> :
      ISwitchCaseDefaultBase<TSwitchLabel, Func<TResult>, ISwitchCaseDefault<TSwitchLabel, TResult>, ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult>>,
      ISwitchCaseDefaultBase<TSwitchLabel, TResult, ISwitchCaseDefault<TSwitchLabel, TResult>, ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult>>,
      ISwitchCaseDefaultBaseBase<TSwitchLabel, ISwitchCaseDefault<TSwitchLabel, TResult>> { }

    public interface ISwitchCaseDefaultWithStatement<TSwitchLabel, TResult> : ISwitchCaseDefault<TSwitchLabel, TResult>, ISwitchCaseStatementBase<TResult> { }
    // ReSharper restore TypeParameterCanBeVariant
  }
}
