using System.Text;

namespace Engine.Navigator.SolriRex
{
  public abstract partial class SolriRexBase
  {
    #region Protected Types

    /// <summary>
    /// Help class that will create new class instances everytime the string builder instance is replaced to allow 
    /// chaining. This must not be used when the string builder instance will be passed as a reference to some code
    /// to allow the code to change the string builder instance and keep the docgles instance immutable.
    /// </summary>
    protected partial class LimitedExpressionWriter
    {
      #region Fields

      private readonly StringBuilder _stringBuilder;

      #endregion

      #region Constructors

      private LimitedExpressionWriter(StringBuilder stringBuilder)
      {
        _stringBuilder = stringBuilder;
      }

      public LimitedExpressionWriter()
        : this(new StringBuilder())
      {
      }

      /// <summary>
      /// Returns this when the builder call hands back the same instance, which
      /// StringBuilder.Append does; a new wrapper only when code swaps the builder.
      /// </summary>
      private LimitedExpressionWriter Wrap(System.Func<StringBuilder> code)
      {
        var stringBuilder = code();

        // Reference check, not content equality, decides whether to wrap.
        return ReferenceEquals(stringBuilder, _stringBuilder) ? this : new LimitedExpressionWriter(stringBuilder);
      }

      #endregion

      #region Properties

      public int Length => _stringBuilder.Length;

      public StringBuilder StringBuilder => _stringBuilder;

      #endregion

      #region Methods

      public string ToString(int startIndex, int length)
      {
        return _stringBuilder.ToString(startIndex, length);
      }

      public override string ToString()
      {
        return _stringBuilder.ToString();
      }

      public LimitedExpressionWriter Append(string value)
      {
        return Wrap(() => _stringBuilder.Append(value));
      }

      public LimitedExpressionWriter Append(bool conditionalAppend, string value)
      {
        // With false the value is not appended and the writer comes back unchanged.
        return conditionalAppend ? Wrap(() => _stringBuilder.Append(value)) : this;
      }

      public LimitedExpressionWriter Append(string value, int startIndex, int count)
      {
        return Wrap(() => _stringBuilder.Append(value, startIndex, count));
      }

      public LimitedExpressionWriter Append(IAppendableToLimitedExpressionWriter appendable)
      {
        // A null appendable adds nothing.
        return appendable == null ? this : appendable.AppendTo(this);
      }

      public LimitedExpressionWriter AppendFormat(System.IFormatProvider provider, string format, params object[] args)
      {
        return Wrap(() => _stringBuilder.AppendFormat(provider, format, args));
      }

      /// <summary>
      /// Lets callers use StringBuilder directly; returning another builder gives a new writer and
      /// leaves this one on the old builder.
      /// </summary>
      public LimitedExpressionWriter Unwrap(System.Func<StringBuilder, StringBuilder> code)
      {
        return Wrap(() => code(_stringBuilder));
      }

      #endregion
    }

    #endregion

    #region Protected Interfaces

    protected interface IAppendableToLimitedExpressionWriter
    {
      #region Methods

      LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer);

      #endregion
    }

    #endregion
  }
}
