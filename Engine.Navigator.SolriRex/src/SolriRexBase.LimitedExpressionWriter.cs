using System.Text;

namespace Engine.Navigator.SolriRex
{
  public abstract partial class SolriRexBase
  {
    protected partial class LimitedExpressionWriter
    {
      public LimitedExpressionWriter Append(char value)
      {
        return Append(value.ToString());
      }

      /// <summary>
      /// Writes one piece of a quoted text literal that expressions interrupt. A piece that does
      /// not open the literal is reopened with "&amp;'", a piece that does not close it is closed
      /// with "'&amp;", so the pieces and the expressions between them join by concatenation.
      /// </summary>
      public LimitedExpressionWriter Write(string quotedLiteralPiece)
      {
        var result = quotedLiteralPiece.StartsWith("'") ? this : Append("&'");
        result = result.Append(quotedLiteralPiece);
        return quotedLiteralPiece.EndsWith("'") ? result : result.Append("'&");
      }

      /// <summary>
      /// Writes an expression as it stands.
      /// </summary>
      public LimitedExpressionWriter WriteExpression(IAppendableToLimitedExpressionWriter expression)
      {
        return Append(expression);
      }

      /// <summary>
      /// Writes "name(arguments)".
      /// </summary>
      public LimitedExpressionWriter CallFunction(string functionName, ExpressionPart arguments)
      {
        return Append(functionName).Append("(").Append(arguments.ToString()).Append(")");
      }

      /// <summary>
      /// The text the code gives, as a part to be combined before it is written.
      /// </summary>
      public ExpressionPart Func<T>(System.Func<T> code)
      {
        return new ExpressionPart(System.Convert.ToString(code(), System.Globalization.CultureInfo.InvariantCulture));
      }

      /// <summary>
      /// The part in parentheses.
      /// </summary>
      public ExpressionPart Parenthesis(ExpressionPart inner)
      {
        return new ExpressionPart("(" + inner.ToString() + ")");
      }

      /// <summary>
      /// The expression's text followed by the suffix, as a part; this writer is left unchanged.
      /// </summary>
      public ExpressionPart Append(IAppendableToLimitedExpressionWriter expression, string suffix)
      {
        return new ExpressionPart(expression.AppendTo(new LimitedExpressionWriter()).ToString() + suffix);
      }
    }

    /// <summary>
    /// A piece of formula text that LimitedExpressionWriter helpers combine before writing it.
    /// </summary>
    protected sealed class ExpressionPart
    {
      private readonly string _text;

      public ExpressionPart(string text)
      {
        _text = text ?? string.Empty;
      }

      /// <summary>
      /// This part followed by the two given parts.
      /// </summary>
      public ExpressionPart Append(ExpressionPart first, ExpressionPart second)
      {
        return new ExpressionPart(new StringBuilder(_text).Append(first).Append(second).ToString());
      }

      public static implicit operator ExpressionPart(string text)
      {
        return new ExpressionPart(text);
      }

      public static ExpressionPart operator +(ExpressionPart a, ExpressionPart b)
      {
        return new ExpressionPart(a.ToString() + b.ToString());
      }

      public override string ToString()
      {
        return _text;
      }
    }
  }
}
