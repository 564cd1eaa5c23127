// Stands in for the expression engine of the IxroRa host, for the formulas that the navigator writes:
// numbers, 'texts', fields ([Name] or Name) and variables by name, $(variable) and $(=expression)
// expansion, & + - * / comparisons and/or/not, aggregations (Sum, Count, Avg, Min, Max, Only, Concat,
// MinString, MaxString) with distinct/total and a set ({1}, {$}, {$<Field={'a',2,"b*","=cond"},
// Other=, Third*=P({1<A={x}>})>}, joined by + - * /, with P()/E() and the += -= *= /= modifiers), and
// the scalar functions If, Chr, Num, Num# (hexadecimal), Pow, Log, Text, Dual, Replace, Len, Upper,
// Lower, IsNull, IsText, Round, Now, Today, DocumentPath, DocumentName, ComputerName and GetFieldSelections.
// Values are numbers (double), texts or null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Garvovex.IxroRa11
{
    internal sealed class HostExpression
    {
        private static readonly string[] Aggregations = { "sum", "count", "avg", "min", "max", "only", "concat", "minstring", "maxstring" };
        private readonly HostDocument _document;
        private string _text;
        private int _at;

        public HostExpression(HostDocument document)
        {
            _document = document;
        }

        public static string ToText(object value)
            => value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : (string)value;

        private static double? ToNumber(object value)
            => value is double d ? d : double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : (double?)null;

        public string EvaluateText(string expression) => ToText(Evaluate(expression)) ?? "-";

        /// <summary>The value of the expression (with or without its leading '=') over rows (the selected rows by default).</summary>
        public object Evaluate(string expression, List<JObject> rows = null)
        {
            lock (this)
            {
                var text = Expand(expression.Trim());
                var parser = new HostExpression(_document) { _text = text.StartsWith("=") ? text.Substring(1) : text };
                var node = parser.Expression();
                parser.Skip();
                if (parser._at < parser._text.Length)
                    throw new ArgumentException("Error in expression: " + expression);
                return node(new Scope(rows ?? _document.SelectedRows().ToList(), null));
            }
        }

        /// <summary>Dollar expansions, before the expression is read: $(name) gives the variable's value, $(=expression) the expression's.</summary>
        private string Expand(string text)
        {
            var start = text.IndexOf("$(", StringComparison.Ordinal);
            if (start < 0)
                return text;
            int end = start + 2, depth = 1;
            for (; end < text.Length && depth > 0; end++)
                depth += text[end] == '(' ? 1 : text[end] == ')' ? -1 : 0;
            var inner = Expand(text.Substring(start + 2, end - start - 3));
            var value = inner.StartsWith("=") ? ToText(Evaluate(inner))
                : _document.Variables.TryGetValue(inner, out var variable) ? ToText(variable.GetContentValue()) : "";
            return text.Substring(0, start) + value + Expand(text.Substring(end));
        }

        private sealed class Scope
        {
            public readonly List<JObject> Rows;
            public readonly JObject Row;
            public Scope(List<JObject> rows, JObject row) { Rows = rows; Row = row; }
        }

        private void Skip()
        {
            while (_at < _text.Length && char.IsWhiteSpace(_text[_at])) _at++;
        }

        private bool Take(string token)
        {
            Skip();
            if (string.Compare(_text, _at, token, 0, token.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            if (char.IsLetter(token[0]) && _at + token.Length < _text.Length && (char.IsLetterOrDigit(_text[_at + token.Length]) || _text[_at + token.Length] == '_'))
                return false;
            _at += token.Length;
            return true;
        }

        private void Expect(string token)
        {
            if (!Take(token))
                throw new ArgumentException("Error in expression: '" + token + "' expected at " + _at + " in " + _text);
        }

        private Func<Scope, object> Expression()
        {
            var left = And();
            while (Take("or")) { var l = left; var r = And(); left = s => Truth(l(s)) || Truth(r(s)) ? -1d : 0d; }
            return left;
        }

        private Func<Scope, object> And()
        {
            var left = Not();
            while (Take("and")) { var l = left; var r = Not(); left = s => Truth(l(s)) && Truth(r(s)) ? -1d : 0d; }
            return left;
        }

        private Func<Scope, object> Not()
        {
            if (Take("not")) { var inner = Not(); return s => Truth(inner(s)) ? 0d : -1d; }
            return Comparison();
        }

        private static bool Truth(object value) => ToNumber(value) is double d && d != 0;

        private Func<Scope, object> Comparison()
        {
            var left = Concatenation();
            foreach (var op in new[] { "<>", "<=", ">=", "=", "<", ">" })
            {
                if (!Take(op)) continue;
                var right = Concatenation();
                return s =>
                {
                    object a = left(s), b = right(s);
                    var order = ToNumber(a) is double x && ToNumber(b) is double y ? x.CompareTo(y) : string.Compare(ToText(a), ToText(b), StringComparison.OrdinalIgnoreCase);
                    var result = op == "=" ? order == 0 : op == "<>" ? order != 0 : op == "<" ? order < 0 : op == ">" ? order > 0 : op == "<=" ? order <= 0 : order >= 0;
                    return result ? -1d : 0d;
                };
            }
            return left;
        }

        private Func<Scope, object> Concatenation()
        {
            var left = Sum();
            while (Take("&")) { var l = left; var r = Sum(); left = s => ToText(l(s)) + ToText(r(s)); }
            return left;
        }

        private Func<Scope, object> Sum()
        {
            var left = Product();
            while (true)
            {
                var l = left;
                if (Take("+")) { var r = Product(); left = s => Arithmetic(l(s), r(s), (a, b) => a + b); }
                else if (Take("-")) { var r = Product(); left = s => Arithmetic(l(s), r(s), (a, b) => a - b); }
                else return left;
            }
        }

        private Func<Scope, object> Product()
        {
            var left = Unary();
            while (true)
            {
                var l = left;
                if (Take("*")) { var r = Unary(); left = s => Arithmetic(l(s), r(s), (a, b) => a * b); }
                else if (Take("/")) { var r = Unary(); left = s => Arithmetic(l(s), r(s), (a, b) => b == 0 ? double.NaN : a / b); }
                else return left;
            }
        }

        private static object Arithmetic(object a, object b, Func<double, double, double> op)
            => ToNumber(a) is double x && ToNumber(b) is double y && !double.IsNaN(op(x, y)) ? op(x, y) : (object)null;

        private Func<Scope, object> Unary()
        {
            if (Take("-")) { var inner = Unary(); return s => Arithmetic(0d, inner(s), (a, b) => a - b); }
            return Primary();
        }

        private Func<Scope, object> Primary()
        {
            Skip();
            if (_at >= _text.Length)
                throw new ArgumentException("Error in expression: " + _text);
            var c = _text[_at];
            if (Take("("))
            {
                var inner = Expression();
                Expect(")");
                return inner;
            }
            if (c == '\'')
            {
                var value = Quoted('\'');
                return s => value;
            }
            if (char.IsDigit(c) || c == '.')
            {
                var match = Regex.Match(_text.Substring(_at), @"^\d*\.?\d+([eE][-+]?\d+)?");
                _at += match.Length;
                var value = double.Parse(match.Value, CultureInfo.InvariantCulture);
                return s => value;
            }
            string name;
            if (c == '[' || c == '"')
                name = Quoted(c == '[' ? ']' : '"');
            else
            {
                var match = Regex.Match(_text.Substring(_at), @"^[\w.#%$]+");
                if (!match.Success)
                    throw new ArgumentException("Error in expression: " + _text);
                _at += match.Length;
                name = match.Value;
                if (Take("("))
                    return Function(name.ToLowerInvariant());
            }
            return s => Field(name, s);
        }

        private string Quoted(char end)
        {
            var open = _text[_at++];
            var text = new StringBuilder();
            while (true)
            {
                if (_at >= _text.Length)
                    throw new ArgumentException("Error in expression: unterminated " + open + " in " + _text);
                if (_text[_at] == end)
                {
                    if (_at + 1 < _text.Length && _text[_at + 1] == end) { text.Append(end); _at += 2; continue; }
                    _at++;
                    return text.ToString();
                }
                text.Append(_text[_at++]);
            }
        }

        /// <summary>A field's value (in the row, or the only value of the rows), or else a variable's value (a number where its text is one).</summary>
        private object Field(string name, Scope scope)
        {
            if (!_document.Fields.ContainsKey(name) && _document.Variables.TryGetValue(name, out var variable))
            {
                var value = variable.GetContentValue();
                return ToNumber(value) ?? value;
            }
            if (!_document.Fields.ContainsKey(name) && string.Equals(name, "null", StringComparison.OrdinalIgnoreCase))
                return null;
            if (!_document.Fields.ContainsKey(name))
                throw new ArgumentException("Error in expression: no field " + name);
            if (scope.Row != null)
                return Value(scope.Row[name]);
            var values = scope.Rows.Select(r => Value(r[name])).Where(v => v != null).Distinct().ToList();
            return values.Count == 1 ? values[0] : null;
        }

        private static object Value(JToken token)
            => token == null || token.Type == JTokenType.Null ? null : token.Type == JTokenType.Integer || token.Type == JTokenType.Float ? (object)(double)token : (string)token;

        private List<Func<Scope, object>> Arguments()
        {
            var arguments = new List<Func<Scope, object>>();
            if (Take(")"))
                return arguments;
            do arguments.Add(Expression()); while (Take(","));
            Expect(")");
            return arguments;
        }

        private Func<Scope, object> Function(string name)
        {
            if (Aggregations.Contains(name))
                return Aggregation(name);
            var a = Arguments();
            object Arg(int i, Scope s) => i < a.Count ? a[i](s) : null;
            switch (name)
            {
                case "if": return s => Truth(Arg(0, s)) ? Arg(1, s) : Arg(2, s);
                case "chr": return s => ((char)(int)(ToNumber(Arg(0, s)) ?? 0)).ToString();
                case "num": return s => ToNumber(Arg(0, s));
                // Num#(text, '(HEX)', '.', ',') reads a hexadecimal number with a point, as the navigator writes exact numbers.
                case "num#": return s => ToText(Arg(1, s)) == "(HEX)" ? HexNumber(ToText(Arg(0, s))) : ToNumber(Arg(0, s));
                case "pow": return s => Arithmetic(Arg(0, s), Arg(1, s), Math.Pow);
                case "log": return s => ToNumber(Arg(0, s)) is double d ? Math.Log(d) : (object)null;
                case "text": return s => ToText(Arg(0, s));
                case "dual": return s => Arg(1, s);
                case "replace": return s => ToText(Arg(0, s))?.Replace(ToText(Arg(1, s)), ToText(Arg(2, s)));
                case "len": return s => (double)(ToText(Arg(0, s)) ?? "").Length;
                case "upper": return s => ToText(Arg(0, s))?.ToUpperInvariant();
                case "lower": return s => ToText(Arg(0, s))?.ToLowerInvariant();
                case "isnull": return s => Arg(0, s) == null ? -1d : 0d;
                case "istext": return s => Arg(0, s) is string ? -1d : 0d;
                case "round": return s => ToNumber(Arg(0, s)) is double d ? Math.Round(d / (ToNumber(Arg(1, s)) ?? 1)) * (ToNumber(Arg(1, s)) ?? 1) : (object)null;
                // Now(0) is the time of the last reload (the document file's), Now() the time now.
                case "now": return s => a.Count > 0 && ToNumber(Arg(0, s)) == 0 ? System.IO.File.GetLastWriteTime(_document.GetPathName()).ToOADate() : DateTime.Now.ToOADate();
                case "today": return s => DateTime.Today.ToOADate();
                case "documentpath": return s => _document.GetPathName();
                case "documentname": return s => System.IO.Path.GetFileName(_document.GetPathName());
                case "computername": return s => Environment.MachineName;
                case "getfieldselections":
                    return s => _document.Selections.TryGetValue(ToText(Arg(0, s)) ?? "", out var selected) ? string.Join(ToText(Arg(1, s)) ?? ", ", selected.OrderBy(v => v, StringComparer.Ordinal)) : null;
                default: throw new ArgumentException("Error in expression: unknown function " + name);
            }
        }

        private static object HexNumber(string text)
        {
            var parts = (text ?? "").Split('.');
            var digits = parts[0] + (parts.Length > 1 ? parts[1] : "");
            if (digits.Length == 0 || !digits.All(Uri.IsHexDigit))
                return null;
            return digits.Aggregate(0d, (n, c) => n * 16 + Convert.ToInt32(c.ToString(), 16)) / Math.Pow(16, parts.Length > 1 ? parts[1].Length : 0);
        }

        private Func<Scope, object> Aggregation(string name)
        {
            bool distinct = false, total = false;
            Func<List<JObject>> set = null;
            while (true)
            {
                if (Take("distinct")) distinct = true;
                else if (Take("total")) total = true;
                else if (Take("{")) set = SetExpression();
                else break;
            }
            var a = Arguments();
            return s =>
            {
                var rows = set != null ? set() : total ? _document.SelectedRows().ToList() : s.Rows;
                var values = rows.Select(r => a[0](new Scope(rows, r))).Where(v => v != null).ToList();
                if (distinct) values = values.Distinct().ToList();
                var numbers = values.Select(ToNumber).Where(n => n != null).Select(n => n.Value).ToList();
                switch (name)
                {
                    case "sum": return numbers.Sum();
                    case "count": return (double)values.Count;
                    case "avg": return numbers.Count == 0 ? null : (object)numbers.Average();
                    case "min": return numbers.Count == 0 ? null : (object)numbers.Min();
                    case "max": return numbers.Count == 0 ? null : (object)numbers.Max();
                    case "minstring": return values.Select(ToText).OrderBy(v => v, StringComparer.Ordinal).FirstOrDefault();
                    case "maxstring": return values.Select(ToText).OrderBy(v => v, StringComparer.Ordinal).LastOrDefault();
                    case "only": return values.Distinct().Count() == 1 ? values[0] : null;
                    default:
                        var separator = a.Count > 1 ? ToText(a[1](s)) : "";
                        var order = a.Count > 2 ? rows.Select(r => a[2](new Scope(rows, r))).ToList() : null;
                        var texts = order == null ? values.Select(ToText) : rows.Select((r, i) => new { v = a[0](new Scope(rows, r)), o = order[i] }).Where(x => x.v != null).OrderBy(x => ToNumber(x.o) ?? 0).Select(x => ToText(x.v));
                        return string.Join(separator, distinct ? texts.Distinct() : texts);
                }
            };
        }

        /// <summary>A set after its '{', up to its '}': identifiers with modifiers, joined by + (union), - (exclusion), * (intersection) and / (symmetric difference).</summary>
        private Func<List<JObject>> SetExpression()
        {
            var set = SetTerms(SetOperand);
            Expect("}");
            return set;
        }

        private Func<List<JObject>> SetTerms(Func<Func<List<JObject>>> operand)
        {
            Func<List<JObject>> Product()
            {
                var left = operand();
                while (true)
                {
                    var l = left;
                    if (Take("*")) { var r = operand(); left = () => l().Intersect(r()).ToList(); }
                    else if (Take("/")) { var r = operand(); left = () => { var x = l(); var y = r(); return x.Except(y).Concat(y.Except(x)).ToList(); }; }
                    else return left;
                }
            }
            var sum = Product();
            while (true)
            {
                var l = sum;
                if (Take("+")) { var r = Product(); sum = () => l().Union(r()).ToList(); }
                else if (Take("-")) { var r = Product(); sum = () => l().Except(r()).ToList(); }
                else return () => { var rows = new HashSet<JObject>(l()); return _document.Rows.Where(rows.Contains).ToList(); };
            }
        }

        /// <summary>An identifier (1: all rows, $ or none: the selections) with its modifiers (Field=elements, Field= to clear, +=, -=, *=, /=).</summary>
        private Func<List<JObject>> SetOperand()
        {
            if (Take("("))
            {
                var inner = SetTerms(SetOperand);
                Expect(")");
                return inner;
            }
            var all = Take("1");
            if (!all) Take("$");
            var modifiers = new List<Action<Dictionary<string, HashSet<string>>>>();
            if (Take("<"))
            {
                do
                {
                    var field = Word(@"^[\w.#%$]+");
                    if (!_document.Fields.ContainsKey(field))
                        throw new ArgumentException("Error in expression: no field " + field + " in " + _text);
                    var op = new[] { "+=", "-=", "*=", "/=", "=" }.First(Take);
                    Skip();
                    if (op == "=" && (_text[_at] == ',' || _text[_at] == '>'))
                    {
                        modifiers.Add(selections => selections.Remove(field));
                        continue;
                    }
                    var elements = Elements(field);
                    modifiers.Add(selections =>
                    {
                        var values = elements(selections);
                        var current = selections.TryGetValue(field, out var selected) ? selected : FieldValues(field, _document.Rows);
                        if (values == null && op == "=") selections.Remove(field);
                        else selections[field] = op == "=" ? values
                            : new HashSet<string>(op == "+=" ? current.Union(values ?? current) : op == "-=" ? current.Except(values ?? current) : op == "*=" ? current.Intersect(values ?? current) : current.Except(values ?? current).Concat((values ?? current).Except(current)));
                    });
                } while (Take(","));
                Expect(">");
            }
            return () =>
            {
                var selections = all ? new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
                    : _document.Selections.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase);
                foreach (var modifier in modifiers)
                    modifier(selections);
                return _document.SelectedRows(selections).ToList();
            };
        }

        private static HashSet<string> FieldValues(string field, IEnumerable<JObject> rows)
            => new HashSet<string>(rows.Select(r => HostDocument.Text(r[field])).Where(v => v != null));

        /// <summary>
        /// The element set of a modifier of field: {'text', 2, "search*", "=condition"}, P(set) and E(set) (the
        /// possible and excluded values of the field, or of the field named after the set), joined by + - * /.
        /// The empty list {} leaves the field free (null), as the navigator writes it for "every value".
        /// </summary>
        private Func<Dictionary<string, HashSet<string>>, HashSet<string>> Elements(string field)
        {
            Func<Dictionary<string, HashSet<string>>, HashSet<string>> Operand()
            {
                if (Take("("))
                {
                    var inner = Elements(field);
                    Expect(")");
                    return inner;
                }
                var function = Take("P(") ? "P" : Take("E(") ? "E" : null;
                if (function != null)
                {
                    Expect("{");
                    var set = SetExpression();
                    Skip();
                    var of = _text[_at] == ')' ? field : Word(@"^[\w.#%$]+");
                    Expect(")");
                    return selections =>
                    {
                        var possible = FieldValues(of, set());
                        return function == "P" ? possible : new HashSet<string>(FieldValues(of, _document.Rows).Except(possible));
                    };
                }
                Expect("{");
                var matches = new List<Func<string, bool>>();
                if (!Take("}"))
                {
                    do matches.Add(Element(field)); while (Take(","));
                    Expect("}");
                }
                return selections => matches.Count == 0 ? null : new HashSet<string>(FieldValues(field, _document.Rows).Where(v => matches.Any(m => m(v))));
            }
            HashSet<string> Combine(HashSet<string> x, HashSet<string> y, string op)
            {
                var all = FieldValues(field, _document.Rows);
                x = x ?? all;
                y = y ?? all;
                return new HashSet<string>(op == "+" ? x.Union(y) : op == "-" ? x.Except(y) : op == "*" ? x.Intersect(y) : x.Except(y).Concat(y.Except(x)));
            }
            Func<Dictionary<string, HashSet<string>>, HashSet<string>> Product()
            {
                var left = Operand();
                while (true)
                {
                    var l = left;
                    var op = Take("*") ? "*" : Take("/") ? "/" : null;
                    if (op == null) return left;
                    var r = Operand();
                    left = s => Combine(l(s), r(s), op);
                }
            }
            var sum = Product();
            while (true)
            {
                var l = sum;
                var op = Take("+") ? "+" : Take("-") ? "-" : null;
                if (op == null) return sum;
                var r = Product();
                sum = s => Combine(l(s), r(s), op);
            }
        }

        /// <summary>One element of a list: 'text' or a number matches that value; "text" is a search (* and ?), "=condition" keeps the values it holds true for.</summary>
        private Func<string, bool> Element(string field)
        {
            Skip();
            if (_text[_at] == '"')
            {
                var search = Quoted('"');
                if (search.StartsWith("="))
                    return value => Truth(Evaluate(search, _document.Rows.Where(r => HostDocument.Text(r[field]) == value).ToList()));
                return value => Search(value, search);
            }
            var wanted = Word(@"^-?[^,}\s]+");
            return value => value == wanted || ToNumber(value) is double a && ToNumber(wanted) is double b && a == b;
        }

        /// <summary>Whether a value matches a search text, ignoring case, where * stands for any text and ? for one character.</summary>
        internal static bool Search(string value, string search)
            => Regex.IsMatch(value, "^" + Regex.Escape(search).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);

        /// <summary>A quoted name or text ([..], "..", '..'), or the word the pattern matches.</summary>
        private string Word(string pattern)
        {
            Skip();
            var c = _text[_at];
            if (c == '[' || c == '"' || c == '\'')
                return Quoted(c == '[' ? ']' : c);
            var word = Regex.Match(_text.Substring(_at), pattern).Value;
            _at += word.Length;
            return word;
        }
    }
}
