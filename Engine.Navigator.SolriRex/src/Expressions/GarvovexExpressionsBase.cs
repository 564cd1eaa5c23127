/*
 * Declares operator precedence levels and the contract for IDual operands, which report their own
 * precedence and append themselves to a LimitedExpressionWriter, given the precedence of the
 * enclosing expression.
 */
using Newtonsoft.Json;
using Garvovex.JaldaRex.Common.Utils;
using Engine.Navigator.SolriRex.Expressions;

namespace Engine.Navigator.SolriRex.Expressions
{
	public class GarvovexExpressionsBase : SolriRexBase
	{
		#region Protected Enums

		/// <remarks>Best source for precedence sequence: https://en.wikipedia.org/wiki/Order_of_operations</remarks>
		protected enum DualPrecedence
		{
			None = -100,
			Const = -1,
			InsideParentheses = 0,
			/// <summary>
			/// Lower values bind tighter. Names that share a value, here 1 and 3, are aliases, so
			/// turning such a value back into a name gives only one of them.
			/// </summary>
			BitwiseShlShrNot = 1, MultiplicationAndDivision = 1,
			AdditionSubtractionAndConcatenation = 2,
			BitwiseAndOrXor = 3, Comparisons = 3,
			Not = 4,
			And = 5,
			OrXor = 6,
			Assignment = 7,
			LeftToRight = 8,
			ParameterOrExternalFormula = 9,
			Unknown = 100,
		}

		#endregion

		#region Protected Interfaces

		protected interface IDual : IAppendableToLimitedExpressionWriter
		{
			#region Methods

			LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer, DualPrecedence parentPrecedence);

			TResult GetObject<TResult>();

			bool Is(bool value);

			#endregion

			#region Properties

			bool RequireJsonEscape { get; }

			DualPrecedence Precedence { get; }

			#endregion
		}

		#endregion
	}
}
