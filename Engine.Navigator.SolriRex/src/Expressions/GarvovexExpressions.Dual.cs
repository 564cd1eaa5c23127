/*
 * Builds expression trees whose values are Dual objects rather than plain results, and defines
 * Dual itself. The rewriter's three visit methods mostly let the base visitor run first, then
 * adjust its output: mixed additions are rebuilt with both sides visited as Dual, constants
 * expected as Dual are converted, Dual-typed logical and comparison nodes become calls that carry
 * their node type, and operator true/false calls become calls to an Is method. Dual's operators do
 * not compute values: arithmetic goes to RuntimeMathDual, comparisons and boolean operators go to
 * RuntimeLogical.Evaluate, and == and != throw. Subclasses supply rendering by appending to a
 * LimitedExpressionWriter.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Engine.Navigator.SolriRex.Expressions
{
  public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable,
      TGarvovexHelper> : GarvovexExpressions
    where TGarvovexExpressionContext : GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField,
      TGarvovexVariable, TGarvovexHelper>
    where TGarvovexSetAnalysis : class, IGarvovexSetAnalysis<TGarvovexSetAnalysis>
    where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
    where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
    where TGarvovexVariable : class, IGarvovexVariable
    where TGarvovexHelper : GarvovexHelper<TGarvovexHelper>, new()
  {
    private sealed partial class ExpressionRewriter : System.Linq.Expressions.ExpressionCachingCompiler
    {
      protected override System.Linq.Expressions.Expression VisitBinary(Type expectedReturnType,
        System.Linq.Expressions.BinaryExpression binaryExpression)
      {
        System.Linq.Expressions.Expression result;
        // Handles Add where a Dual result is wanted but at least one operand is not Dual: each
        // side is visited with Dual as the expected type, so a constant side goes through
        // VisitConstant and becomes Dual, after which Expression.Add can bind to Dual's +
        // operator; the base visit is skipped for this case.
        if (binaryExpression.NodeType == System.Linq.Expressions.ExpressionType.Add &&
            expectedReturnType == typeof(Dual) &&
            (binaryExpression.Left.Type != typeof(Dual) || binaryExpression.Right.Type != typeof(Dual)))
        {
          result = System.Linq.Expressions.Expression.Add(this.InnerVisit(expectedReturnType, binaryExpression.Left),
            this.InnerVisit(expectedReturnType, binaryExpression.Right));
        }
        else
        {
          result = base.VisitBinary(expectedReturnType, binaryExpression);
        }

        var visitedBinary = result as System.Linq.Expressions.BinaryExpression;
        System.Linq.Expressions.Expression rewritten;
        // If the base visitor produced something other than a binary node, it is returned
        // unchanged.
        if (visitedBinary == null)
        {
          rewritten = result;
        }
        else
        {
          // Only logical and comparison node types are rewritten; arithmetic nodes are kept as
          // built.
          switch (visitedBinary.NodeType)
          {
            case System.Linq.Expressions.ExpressionType.AndAlso:
            case System.Linq.Expressions.ExpressionType.Equal:
            case System.Linq.Expressions.ExpressionType.ExclusiveOr:
            case System.Linq.Expressions.ExpressionType.GreaterThan:
            case System.Linq.Expressions.ExpressionType.GreaterThanOrEqual:
            case System.Linq.Expressions.ExpressionType.LessThan:
            case System.Linq.Expressions.ExpressionType.LessThanOrEqual:
            case System.Linq.Expressions.ExpressionType.NotEqual:
            case System.Linq.Expressions.ExpressionType.OrElse:
              // Rewritten only when the node yields Dual and both operands are Dual or derived
              // from it; the node type becomes a constant argument, so a <= b turns into a call
              // taking (a, LessThanOrEqual, b), the same three-part shape the <= operator passes
              // to RuntimeLogical.Evaluate.
              if (visitedBinary.Type == typeof(Dual) && visitedBinary.Left.Type.IsAssignableTo<Dual>() &&
                  visitedBinary.Right.Type.IsAssignableTo<Dual>())
              {
                return System.Linq.Expressions.Expression.Call(RuntimeLogicalEvaluateInfo,
                  visitedBinary.Left,
                  System.Linq.Expressions.Expression.Constant(visitedBinary.NodeType), visitedBinary.Right);
              }

              break;
          }

          rewritten = visitedBinary;
        }

        return rewritten;
      }

      protected override System.Linq.Expressions.Expression VisitConstant(Type expectedReturnType,
        System.Linq.Expressions.ConstantExpression constantExpression)
      {
        System.Linq.Expressions.Expression expression = base.VisitConstant(expectedReturnType, constantExpression);
        var visitedConstant = expression as System.Linq.Expressions.ConstantExpression;
        System.Linq.Expressions.Expression result;
        // Non-constant results from the base pass through, and constants are only changed when a
        // Dual is expected.
        if (visitedConstant == null)
        {
          result = expression;
        }
        else if (expectedReturnType != typeof(Dual))
        {
          result = visitedConstant;
        }
        else if (constantExpression.Value == null)
        {
          // A null constant is first typed as string so Expression.Convert has an operand type;
          // converting it to Dual then uses the implicit string operator, which maps null to
          // NullValue.
          result = System.Linq.Expressions.Expression.Convert(
            System.Linq.Expressions.Expression.Constant(null, typeof(string)), expectedReturnType);
        }
        else
        {
          // Constants that IsImmutableExpression accepts stay inline; any other constant is
          // replaced by what ExchangeConstantWithParamater returns.
          System.Linq.Expressions.Expression operand =
            System.Linq.Expressions.ExpressionUtil.IsImmutableExpression(visitedConstant, false, null, false,
              new object[0])
              ? visitedConstant
              : base.ExchangeConstantWithParamater(visitedConstant);
          // Expression.Convert throws InvalidOperationException when no conversion exists, so
          // conversion is tried in stages; the first succeeds for operand types Dual converts from
          // implicitly: string, double, bool, the field type and the variable type.
          try
          {
            result = System.Linq.Expressions.Expression.Convert(operand, typeof(Dual));
          }
          catch
          {
            try
            {
              // Fallback: value types are widened to double first, so an int 3 becomes 3.0 and
              // then a Const<double>, and reference types are cast to string; if this also throws,
              // the operand is returned unconverted and the result is not Dual.
              result = System.Linq.Expressions.Expression.Convert(operand.Type.IsValueType
                ? System.Linq.Expressions.Expression.Convert(operand, typeof(double))
                : System.Linq.Expressions.Expression.Convert(operand, typeof(string)), typeof(Dual));
            }
            catch
            {
              result = operand;
            }
          }
        }

        return result;
      }

      protected override System.Linq.Expressions.Expression VisitMethodCall(Type expectedReturnType,
        System.Linq.Expressions.MethodCallExpression methodCallExpression)
      {
        System.Linq.Expressions.Expression expression = base.VisitMethodCall(expectedReturnType, methodCallExpression);
        var visitedCall = expression as System.Linq.Expressions.MethodCallExpression;
        System.Linq.Expressions.Expression result;
        if (visitedCall == null)
        {
          result = expression;
        }
        else
        {
          // Calls to the DualOpTrue or DualOpFalse methods are rewritten into an Is call on their
          // argument; other calls keep the visited node.
          if (visitedCall.Method == DualOpTrue || visitedCall.Method == DualOpFalse)
          {
            // If the base visitor returned the very same node, it is returned untouched rather
            // than rewritten.
            if (visitedCall == methodCallExpression)
            {
              return methodCallExpression;
            }

            // Only a single argument that implements IDual can become the target of the Is call;
            // anything else is left as visited.
            if (visitedCall.Arguments.Count != 1)
            {
              return visitedCall;
            }

            System.Linq.Expressions.Expression argument = visitedCall.Arguments[0];
            if (!argument.Type.IsAssignableTo<IDual>())
            {
              return visitedCall;
            }

            // The bool constant records which operator was called: true for DualOpTrue, false for
            // DualOpFalse.
            visitedCall = System.Linq.Expressions.Expression.Call(argument, DualIsMethodInfo,
              new System.Linq.Expressions.Expression[]
              {
                System.Linq.Expressions.Expression.Constant(visitedCall.Method == DualOpTrue)
              });
          }

          result = visitedCall;
        }

        return result;
      }
    }

    [JsonConverter(typeof(DualJsonConverter))]
    public abstract partial class Dual : GarvovexExpressionsBase, IDual, IAppendableToLimitedExpressionWriter,
      DualJsonConverter.IJsonDual
    {
      /// <summary>
      /// Exposed to subclasses through Precedence and to IDual callers through IDual.Precedence.
      /// </summary>
      private readonly DualPrecedence _precedence;
      /// <summary>
      /// Read through GetRequireJsonEscape, which subclasses may override, and checked by the
      /// arithmetic and negation operators.
      /// </summary>
      private readonly bool _requireJsonEscape;

      private Tuple<LimitedExpressionWriter, int, int> _cachedSpan;
      private string _cachedText;

      /// <summary>
      /// Each subclass writes its own form into the writer and returns a writer; the static
      /// overload at the end lets code call this on any Dual.
      /// </summary>
      protected abstract LimitedExpressionWriter UncachedAppendTo(LimitedExpressionWriter writer);

      protected Dual(DualPrecedence precedence, bool requireJsonEscape)
      {
        this._precedence = precedence;
        this._requireJsonEscape = requireJsonEscape;
      }

      public Dual AsString()
      {
        return new Wrapped<string>(this);
      }

      /// <summary>
      /// Rendering is deferred until the returned Dual is written. The value is taken from
      /// GetObject, or from this when GetObject returns null, and serialized with Json.NET; the
      /// characters between the first and last are then copied inside fresh quotes. For a value of
      /// He said "hi", the JSON text is "He said \"hi\"", so the inner escapes are kept.
      /// </summary>
      public Dual AsJsonString()
      {
        return new RuntimeFuncDual((expressionWriter) =>
        {
          expressionWriter.Append('\"');

          var stringWriter = new StringWriter();

          using (var jsonWriter = new JsonTextWriter(stringWriter))
          {
            jsonWriter.QuoteChar = '\"';
            jsonWriter.WriteValue((this.GetObject<DualJsonConverter.IJsonDual>() ?? (DualJsonConverter.IJsonDual)this).Value);
          }

          var text = stringWriter.ToString();
          var closingQuoteIndex = text.Length - 1;

          // Starting at 1 and stopping before closingQuoteIndex drops the first and last
          // characters the JSON writer produced, which for a string value are its quotes.
          for (var i = 1; i < closingQuoteIndex; i++)
          {
            expressionWriter.Append(text[i]);
          }

          return expressionWriter.Append('\"');
        }, false).AsString();
      }

      protected DualPrecedence Precedence => this._precedence;

      /// <summary>
      /// On the base class Text and Number always throw; only subclasses that override them return
      /// data.
      /// </summary>
      public virtual string Text => throw new NotSupportedException(
        $"{nameof(Text)} property is supported on deserialized json dual");

      public virtual double? Number => throw new NotSupportedException(
        $"{nameof(Number)} property is supported on deserialized json dual");

      /// <summary>
      /// Returns this when it is a TResult, or when the first type from
      /// GetGenericArguments(typeof(Nullable&lt;&gt;)) is non-null and this is an instance of it;
      /// otherwise throws NotSupportedException.
      /// </summary>
      protected virtual TResult GetObject<TResult>()
      {
        if (this is TResult)
        {
          return (TResult)(object)this;
        }

        var genericArgument = typeof(TResult).GetGenericArguments(typeof(Nullable<>))[0];
        if (genericArgument != null && genericArgument.IsInstanceOfType(this))
        {
          return (TResult)(object)this;
        }

        throw new NotSupportedException();
      }

      TResult IDual.GetObject<TResult>()
      {
        return this.GetObject<TResult>();
      }

      public static implicit operator Dual(string textConst)
      {
        // A null string becomes the shared NullValue, not a Const<string> holding null.
        return textConst == null ? NullValue : new Const<string>(textConst);
      }

      public static implicit operator Dual(double numberConst)
      {
        return new Const<double>(numberConst);
      }

      public static implicit operator Dual(bool boolConst)
      {
        return new Const<bool>(boolConst);
      }

      /// <summary>
      /// Fields and variables go through the Field and Variable conversions, so they can be mixed
      /// directly with constants in operators.
      /// </summary>
      public static implicit operator Dual(TGarvovexField field)
      {
        return (Field)field;
      }

      public static implicit operator Dual(TGarvovexVariable variable)
      {
        return (Variable)variable;
      }

      public static Dual operator +(Dual x, Dual y)
      {
        Dual result;
        // If neither operand is a Value<string>, the operands are summed as numbers, and a left
        // operand needing JSON escape throws. Otherwise they are concatenated, the escape flag is
        // kept if either side needs it, and the result is marked as a string with AsString.
        if (!(x is Value<string>) && !(y is Value<string>))
        {
          if (x.GetRequireJsonEscape())
          {
            throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodBase.GetCurrentMethod());
          }

          result = RuntimeMathDual.Sum(x, y, false);
        }
        else
        {
          result = RuntimeMathDual.Concat(x, y, x.GetRequireJsonEscape() || y.GetRequireJsonEscape()).AsString();
        }

        return result;
      }

      public static Dual operator -(Dual x, Dual y)
      {
        // Only the left operand's escape flag is checked here, as in *, / and !.
        if (x.GetRequireJsonEscape())
        {
          throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodBase.GetCurrentMethod());
        }

        return RuntimeMathDual.Substract(x, y, false);
      }

      public static Dual operator *(Dual x, Dual y)
      {
        if (x.GetRequireJsonEscape())
        {
          throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodBase.GetCurrentMethod());
        }

        return RuntimeMathDual.Multiply(x, y, false);
      }

      public static Dual operator /(Dual x, Dual y)
      {
        if (x.GetRequireJsonEscape())
        {
          throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodBase.GetCurrentMethod());
        }

        return RuntimeMathDual.Divide(x, y, false);
      }

      public static Dual operator ==(Dual x, Dual y)
      {
        // == and != always throw when executed. Inside an expression tree the operator is only
        // referenced, and VisitBinary replaces Dual-typed Equal and NotEqual nodes, so comparisons
        // must be written in expressions that pass through that rewriter.
        throw new NotSupportedException("Dual values have means just inside a CreateFormula call.");
      }

      public static Dual operator !=(Dual x, Dual y)
      {
        throw new NotSupportedException("Dual values have means just inside a CreateFormula call.");
      }

      public static Dual operator <=(Dual x, Dual y)
      {
        // Ordering and boolean operators build a Dual through RuntimeLogical.Evaluate; note that |
        // maps to OrElse and & to AndAlso.
        return RuntimeLogical.Evaluate(x, System.Linq.Expressions.ExpressionType.LessThanOrEqual, y);
      }

      public static Dual operator >=(Dual x, Dual y)
      {
        return RuntimeLogical.Evaluate(x, System.Linq.Expressions.ExpressionType.GreaterThanOrEqual, y);
      }

      public static Dual operator <(Dual x, Dual y)
      {
        return RuntimeLogical.Evaluate(x, System.Linq.Expressions.ExpressionType.LessThan, y);
      }

      public static Dual operator >(Dual x, Dual y)
      {
        return RuntimeLogical.Evaluate(x, System.Linq.Expressions.ExpressionType.GreaterThan, y);
      }

      public static Dual operator |(Dual x, Dual y)
      {
        return RuntimeLogical.Evaluate(x, System.Linq.Expressions.ExpressionType.OrElse, y);
      }

      public static Dual operator &(Dual x, Dual y)
      {
        return RuntimeLogical.Evaluate(x, System.Linq.Expressions.ExpressionType.AndAlso, y);
      }

      public static Dual operator ^(Dual x, Dual y)
      {
        return RuntimeLogical.Evaluate(x, System.Linq.Expressions.ExpressionType.ExclusiveOr, y);
      }

      public static Dual operator !(Dual x)
      {
        if (x.GetRequireJsonEscape())
        {
          throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodBase.GetCurrentMethod());
        }

        return RuntimeMathDual.LogicalNegate(x, false);
      }

      public static Dual operator -(Dual x)
      {
        // Unlike the other arithmetic operators, unary minus does not check the escape flag.
        return RuntimeMathDual.Negate(x, false);
      }

      /// <summary>
      /// The base returns false, so operator true and operator false both report false. For x
      /// &amp;&amp; y, C# calls operator false(x); since it returns false, x &amp; y is evaluated,
      /// building an AndAlso Dual.
      /// </summary>
      protected virtual bool Is(bool value)
      {
        return false;
      }

      protected virtual bool GetRequireJsonEscape()
      {
        return this._requireJsonEscape;
      }

      bool IDual.RequireJsonEscape => this.GetRequireJsonEscape();

      DualPrecedence IDual.Precedence => this.Precedence;

      bool IDual.Is(bool value) => this.Is(value);

      public static bool operator false(Dual x)
      {
        return x.Is(false);
      }

      public static bool operator true(Dual x)
      {
        return x.Is(true);
      }

      protected static LimitedExpressionWriter UncachedAppendTo(Dual dual,
        LimitedExpressionWriter writer)
      {
        return dual.UncachedAppendTo(writer);
      }
    }
  }
}
