/*
 * Builds expression nodes for string and aggregate script functions. Each method checks its
 * arguments with GetRequireJsonEscape, then wraps them, under the function's name, in a
 * RuntimeFuncDual. Most functions reject any argument that needs JSON escaping and throw
 * JsonObjectExpressionNotSupportedInFunction, naming the offending parameter. The variadic
 * functions (WildMatch, Pick, Match, MixMatch) let their expression list need escaping as long as
 * every element agrees, and they pass that shared flag to the node. Their params overloads only
 * forward to the IEnumerable overloads, so the checks live in one place.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Garvovex.Reporting.Common;

namespace Engine.Navigator.SolriRex.Expressions
{
	public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper> : GarvovexExpressions, IGarvovexExpressions<TGarvovexExpressionContext>
		where TGarvovexExpressionContext : GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
		where TGarvovexSetAnalysis : class, IGarvovexSetAnalysis<TGarvovexSetAnalysis>
		where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
		where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
		where TGarvovexVariable : class, IGarvovexVariable
		where TGarvovexHelper : GarvovexHelper<TGarvovexHelper>, new()
	{
		private partial class Context : GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField,
			TGarvovexVariable, TGarvovexHelper>.IContext, GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField,
				TGarvovexVariable, TGarvovexHelper>.ISystemFields
		{
			public Dual Dual(Dual text, Dual number)
			{
				// Null arguments are swapped for a constant holding null, so the node always
				// receives two argument objects and never a null entry.
				text = text ?? new Const<object>(null);
				number = number ?? new Const<object>(null);

				return new RuntimeFuncDual("Dual", new object[] {text, number});
			}

			public Dual GetSelectedCount(Field field)
			{
				// Defaults includeExcluded to false.
				return GetSelectedCount(field, false);
			}

			public Dual GetSelectedCount(Field field, bool includeExcluded)
			{
				if (GetRequireJsonEscape(field))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "field");

				// The flag goes to the node as text, "-1" when includeExcluded is true and "0"
				// otherwise.
				return new RuntimeFuncDual("GetSelectedCount", new object[] {field, includeExcluded ? "-1" : "0"});
			}

			public Dual Rank(Dual expr)
			{
				// Unlike the other functions here, Rank does not reject an expression that needs
				// escaping. It passes the expression's escape need on to the node instead.
				return new RuntimeFuncDual("Rank", GetRequireJsonEscape(expr), new object[] {expr});
			}

			public Dual Max(Dual expr)
			{
				// Forwards with a null set analysis.
				return Max(null, expr);
			}

			public Dual Max(TGarvovexSetAnalysis setAnalysis, Dual expr)
			{
				if (GetRequireJsonEscape(expr))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "expr");

				// The set analysis, possibly null, is handed to the node along with the
				// expression.
				return new RuntimeFuncDual("Max", GetRequireJsonEscape(expr), setAnalysis, new object[] {expr});
			}

			public Dual Len(Dual expr)
			{
				if (GetRequireJsonEscape(expr))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "expr");
				// Only the expression is checked and wrapped, and no string conversion is applied,
				// unlike KeepChar below.
				return new RuntimeFuncDual("Len", new object[] {expr});
			}

			public Dual KeepChar(Dual expr, Dual keepChars)
			{
				if (GetRequireJsonEscape(expr))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "expr");
				if (GetRequireJsonEscape(keepChars))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "keepChars");

				// Each argument is validated in order, so the first offending parameter is the one
				// reported. The result is marked as a string with AsString.
				return new RuntimeFuncDual("KeepChar", new object[] {expr, keepChars}).AsString();
			}

			public Dual TextBetween(Dual s, Dual beforetext, Dual aftertext, Dual n)
			{
				if (GetRequireJsonEscape(s))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "s");
				if (GetRequireJsonEscape(beforetext))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "beforetext");
				if (GetRequireJsonEscape(aftertext))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "aftertext");
				if (GetRequireJsonEscape(n))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "n");

				// All four arguments must be free of JSON escaping. They keep their declared order
				// in the node, which is s, beforetext, aftertext, n.
				return new RuntimeFuncDual("TextBetween", new object[] {s, beforetext, aftertext, n}).AsString();
			}

			public Dual WildMatch(Dual str, params Dual[] exprs)
			{
				// The cast selects the IEnumerable overload rather than recursing into this one.
				return WildMatch(str, (IEnumerable<Dual>) exprs);
			}

			public Dual WildMatch(Dual str, IEnumerable<Dual> exprs)
			{
				if (GetRequireJsonEscape(str))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "str");
				// Reuses the array when one is given. Otherwise the sequence is enumerated once,
				// so the Select and Concat below do not enumerate it again. A null sequence makes
				// ToArray throw.
				var exprsArray = (exprs as Dual[]) ?? exprs.ToArray();
				// Distinct leaves at most two values. For elements whose escape needs are {false,
				// true} the result has length 2 and the call throws. For an empty list it has
				// length 0.
				var exprsRequiedJsonEscapeArray = exprsArray.Select(GetRequireJsonEscape).Distinct().ToArray();
				if (exprsRequiedJsonEscapeArray.Length > 1)
					throw ExceptionManager.AllOrNoElementsMustBeJsonObject(MethodBase.GetCurrentMethod(), "exprs");
				// The flag is true only when the list is non-empty and every element needs
				// escaping, for example {true, true} gives [true]. str was already checked above,
				// and it is placed first in the argument list.
				return new RuntimeFuncDual("WildMatch", exprsRequiedJsonEscapeArray.Length > 0 && exprsRequiedJsonEscapeArray[0],
					new[] {str}.Concat(exprsArray.NotNull()));
			}

			public Dual Pick(Dual n, params Dual[] exprs)
			{
				// Same forwarding as WildMatch, with n in place of str.
				return Pick(n, (IEnumerable<Dual>) exprs);
			}

			public Dual Pick(Dual n, IEnumerable<Dual> exprs)
			{
				// The index n must not need escaping, but the expressions it picks from may,
				// provided they all agree.
				if (GetRequireJsonEscape(n))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "n");
				var exprsArray = (exprs as Dual[]) ?? exprs.ToArray();
				var exprsRequiedJsonEscapeArray = exprsArray.Select(GetRequireJsonEscape).Distinct().ToArray();
				if (exprsRequiedJsonEscapeArray.Length > 1)
					throw ExceptionManager.AllOrNoElementsMustBeJsonObject(MethodBase.GetCurrentMethod(), "exprs");
				// n is placed ahead of the expressions.
				return new RuntimeFuncDual("Pick", exprsRequiedJsonEscapeArray.Length > 0 && exprsRequiedJsonEscapeArray[0],
					new[] {n}.Concat(exprsArray.NotNull()));
			}

			public Dual Match(Dual str, params Dual[] exprs)
			{
				// Forwards to the IEnumerable overload.
				return Match(str, (IEnumerable<Dual>) exprs);
			}

			/// <summary>
			/// Follows the same validation and argument layout as WildMatch, under the name
			/// "Match".
			/// </summary>
			public Dual Match(Dual str, IEnumerable<Dual> exprs)
			{
				if (GetRequireJsonEscape(str))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "str");
				var exprsArray = (exprs as Dual[]) ?? exprs.ToArray();
				var exprsRequiedJsonEscapeArray = exprsArray.Select(GetRequireJsonEscape).Distinct().ToArray();
				if (exprsRequiedJsonEscapeArray.Length > 1)
					throw ExceptionManager.AllOrNoElementsMustBeJsonObject(MethodBase.GetCurrentMethod(), "exprs");
				return new RuntimeFuncDual("Match", exprsRequiedJsonEscapeArray.Length > 0 && exprsRequiedJsonEscapeArray[0],
					new[] {str}.Concat(exprsArray.NotNull()));
			}

			public Dual MixMatch(Dual str, params Dual[] exprs)
			{
				// Forwards to the IEnumerable overload.
				return MixMatch(str, (IEnumerable<Dual>) exprs);
			}

			/// <summary>
			/// Follows the same validation and argument layout as WildMatch, under the name
			/// "MixMatch".
			/// </summary>
			public Dual MixMatch(Dual str, IEnumerable<Dual> exprs)
			{
				if (GetRequireJsonEscape(str))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "str");
				var exprsArray = (exprs as Dual[]) ?? exprs.ToArray();
				var exprsRequiedJsonEscapeArray = exprsArray.Select(GetRequireJsonEscape).Distinct().ToArray();
				if (exprsRequiedJsonEscapeArray.Length > 1)
					throw ExceptionManager.AllOrNoElementsMustBeJsonObject(MethodBase.GetCurrentMethod(), "exprs");
				return new RuntimeFuncDual("MixMatch", exprsRequiedJsonEscapeArray.Length > 0 && exprsRequiedJsonEscapeArray[0],
					new[] {str}.Concat(exprsArray.NotNull()));
			}

			public Dual PurgeChar(Dual expr, Dual purgeChars)
			{
				if (GetRequireJsonEscape(expr))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "expr");
				if (GetRequireJsonEscape(purgeChars))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "purgeChars");
				// Both the text and the characters to purge are validated, and the result is
				// marked as a string.
				return new RuntimeFuncDual("PurgeChar", new object[] {expr, purgeChars}).AsString();
			}

			public Dual Repeat(Dual s, Dual n)
			{
				if (GetRequireJsonEscape(s))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "s");
				if (GetRequireJsonEscape(n))
					throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), "n");
				// Both the text and the count are validated, and the result is marked as a string.
				return new RuntimeFuncDual("Repeat", new object[] {s, n}).AsString();
			}
		}
	}
}
