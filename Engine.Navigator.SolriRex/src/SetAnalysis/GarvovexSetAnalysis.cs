/*
 * Builds set-analysis expressions as object graphs and renders them as text such as {$+1} or
 * {$<Year=>}. An Identifier holds a document, a start text ("$" or "1") and a map from each
 * field's expression id to a modifier expression, where a null entry means the field is cleared.
 * Identifiers become SetAnalysis nodes, which combine with +, -, * and / into a LINQ expression
 * tree of constants and binary nodes; that tree is walked both for rendering and for selection
 * queries. Modifier values are FieldModifierOperand objects (field references, value sets,
 * unresolved field names, P/E functions and arithmetic over these), and they are rebound to the
 * target field when stored. Callers edit identifiers through IHelper lambdas passed to the
 * Identifier indexer, and each lambda works on a fresh copy, so the source identifier keeps its
 * own modifiers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Engine.Navigator.SolriRex.Expressions;

namespace Engine.Navigator.SolriRex.SetAnalysis
{
    public abstract partial class GarvovexSetAnalysis<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper> : SolriRexBase
        where TGarvovexExpressionContext : GarvovexExpressions<TGarvovexExpressionContext, GarvovexSetAnalysis<
            TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>.
            SetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
        where TGarvovexSetAnalysis : GarvovexSetAnalysis<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
        where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexVariable : class, IGarvovexVariable
        where TGarvovexHelper : GarvovexHelper<TGarvovexHelper>, new()
    {
        /// <summary>
        /// Entry point: a fresh identifier on the document with the default "$" start and no field
        /// modifiers, so it renders as {$}.
        /// </summary>
        public static Identifier New(TGarvovexDocument document)
            => new RuntimeIdentifier(document);

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each combination of type
        /// arguments reads its own default helper instance.
        /// </summary>
        private static readonly TGarvovexHelper GarvovexHelper = GarvovexHelper<TGarvovexHelper>.Default;

        /// <summary>
        /// A node of a set-analysis expression holds only a readonly expression tree, either a
        /// single identifier leaf or a binary combination of two nodes, so the operators build new
        /// nodes instead of altering their operands.
        /// </summary>
        public abstract class SetAnalysis : SolriRexBase, IGarvovexSetAnalysis<SetAnalysis>, IAppendableToLimitedExpressionWriter
        {
            /// <summary>
            /// The leaves are ConstantExpressions holding an Identifier, and the inner nodes are
            /// Add, Subtract, Multiply or Divide binaries; every walker below relies on no other
            /// node kinds appearing apart from Convert wrappers.
            /// </summary>
            private readonly Expression _expression;

            /// <summary>
            /// Each operator wraps both operands' trees into a new binary node, and C# precedence
            /// still applies. For example, a + b * c yields Add(a, Multiply(b, c)), which is
            /// rendered as a+b*c inside one pair of braces.
            /// </summary>
            public static SetAnalysis operator +(SetAnalysis a, SetAnalysis b)
                => new RuntimeSetAnalysis(a, b, ExpressionType.Add);

            public static SetAnalysis operator -(SetAnalysis a, SetAnalysis b)
                => new RuntimeSetAnalysis(a, b, ExpressionType.Subtract);

            public static SetAnalysis operator *(SetAnalysis a, SetAnalysis b)
                => new RuntimeSetAnalysis(a, b, ExpressionType.Multiply);

            public static SetAnalysis operator /(SetAnalysis a, SetAnalysis b)
                => new RuntimeSetAnalysis(a, b, ExpressionType.Divide);

            /// <summary>
            /// The Convert from Identifier to SetAnalysis goes through the implicit operator
            /// declared on Identifier. This gives the leaf the same static type as the binary
            /// nodes, so Expression.MakeBinary can bind to the SetAnalysis operator methods.
            /// </summary>
            protected SetAnalysis(Identifier identifier)
            {
                if (identifier == null)
                    throw new ArgumentNullException(nameof(identifier));

                _expression = Expression.Convert(Expression.Constant(identifier, typeof(Identifier)), typeof(SetAnalysis));
            }

            /// <summary>
            /// Expression.MakeBinary needs operand types that match an operator method, or it
            /// throws, so both sides are typed as SetAnalysis again; an extra Convert is harmless
            /// because every walker strips Convert wrappers first.
            /// </summary>
            protected SetAnalysis(SetAnalysis a, SetAnalysis b, ExpressionType @operator)
            {
                if (a == null)
                    throw new ArgumentNullException(nameof(a));

                if (b == null)
                    throw new ArgumentNullException(nameof(b));

                _expression = Expression.MakeBinary(@operator, Expression.Convert(a._expression, typeof(SetAnalysis)), Expression.Convert(b._expression, typeof(SetAnalysis)));
            }

            /// <summary>
            /// Renders the tree recursively. A leaf delegates to its identifier, which writes no
            /// braces because it receives an existing writer. A binary writes left, operator,
            /// right, with brackets decided from this node and its parent. Any node other than a
            /// constant or one of the four arithmetic binaries throws NotSupportedException.
            /// </summary>
            private LimitedExpressionWriter ExpressionToString(LimitedExpressionWriter writer, Expression expression, ExpressionType? parentexpressionType = null)
            {
                // The chain ends on the first node that is not a Convert, the same chain
                // RemoveConvertExpression uses, so the checks below see the constant or binary
                // beneath any conversion wrappers.
                expression = expression
                    .Y(e => e.NodeType == ExpressionType.Convert ? ((UnaryExpression)e).Operand.ToEnumerable() : null)
                    .First(e => e.NodeType != ExpressionType.Convert);

                if (expression is ConstantExpression ce)
                    return ((IAppendableToLimitedExpressionWriter)(Identifier)ce.Value).AppendTo(writer);

                var be = expression as BinaryExpression;

                if (be == null)
                    throw new NotSupportedException();

                var @operator = default(String);

                switch (be.NodeType)
                {
                    case ExpressionType.Add:
                        @operator = "+";
                        break;
                    case ExpressionType.Subtract:
                        @operator = "-";
                        break;
                    case ExpressionType.Multiply:
                        @operator = "*";
                        break;
                    case ExpressionType.Divide:
                        @operator = "/";
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // Parentheses go around a + or - that sits under * or /, since those bind
                // tighter in the rendered text. For example a*(b+c) keeps its brackets, while
                // (a*b)+c is written a*b+c with none.
                bool b = (be.NodeType == ExpressionType.Add || be.NodeType == ExpressionType.Subtract) &&
                         (parentexpressionType == ExpressionType.Multiply || parentexpressionType == ExpressionType.Divide);

                if (b)
                    writer = writer.Append("(");

                // The left side is written, then the operator, then the right side, each with this
                // node's type as the parent; a right side at the same level is bracketed.
                bool rb = FieldModifierExpression.BracketsRightOperand(be);

                // Passing this node's type as the parent is what lets a child + or - under * or /
                // add its own brackets, while rb covers the right side. Trace: for a-(b-c), rb is
                // true and the output keeps the brackets; for a+(b+c), rb is false and the output
                // is a+b+c.
                writer = ExpressionToString(writer, be.Left, expression.NodeType).Append(@operator);
                if (rb)
                    writer = writer.Append("(");
                writer = ExpressionToString(writer, be.Right, expression.NodeType);
                if (rb)
                    writer = writer.Append(")");

                if (b)
                    writer = writer.Append(")");

                return writer;
            }

            /// <summary>
            /// Wraps the whole tree in one pair of braces. Leaves written inside get none of their
            /// own, so $ + 1 renders as {$+1}, not {{$}+{1}}.
            /// </summary>
            private LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer)
            {
                return ExpressionToString(writer.Append("{"), _expression).Append("}");
            }

            /// <summary>
            /// Sealed, so every subclass renders through this one path; a fresh writer is passed so
            /// the output starts with the opening brace.
            /// </summary>
            public sealed override String ToString()
            {
                return AppendTo(new LimitedExpressionWriter()).ToString();
            }

            /// <summary>
            /// True when any RuntimeIdentifier leaf in the tree has a non-null modifier for the
            /// field; leaves of other Identifier types count as false. The unchecked
            /// BinaryExpression cast relies on the constructors building only constants and
            /// binaries.
            /// </summary>
            private static Boolean ExpressionHasSelectionsFor(Expression expression, TGarvovexField field)
            {
                expression = expression
                    .Y(e => e.NodeType == ExpressionType.Convert ? ((UnaryExpression)e).Operand.ToEnumerable() : null)
                    .First(e => e.NodeType != ExpressionType.Convert);

                if (expression is ConstantExpression ce)
                {
                    var runtimeIdentifier = ce.Value as RuntimeIdentifier;

                    return runtimeIdentifier != null ? runtimeIdentifier.HasSelectionsFor(field) : false;
                }

                var be = (BinaryExpression)expression;

                return ExpressionHasSelectionsFor(be.Left, field) || ExpressionHasSelectionsFor(be.Right, field);
            }

            /// <summary>
            /// Same walk as ExpressionHasSelectionsFor, but it asks for a cleared entry, that is, a
            /// key stored with a null modifier. Either side of a binary is enough, so a tree with
            /// {$&lt;Year=&gt;} on one side reports a clear for Year.
            /// </summary>
            private static Boolean ExpressionHasClearFor(Expression expression, TGarvovexField field)
            {
                expression = expression
                    .Y(e => e.NodeType == ExpressionType.Convert ? ((UnaryExpression)e).Operand.ToEnumerable() : null)
                    .First(e => e.NodeType != ExpressionType.Convert);

                if (expression is ConstantExpression ce)
                {
                    var runtimeIdentifier = ce.Value as RuntimeIdentifier;

                    return runtimeIdentifier != null ? runtimeIdentifier.HasClearFor(field) : false;
                }

                var be = (BinaryExpression)expression;

                return ExpressionHasClearFor(be.Left, field) || ExpressionHasClearFor(be.Right, field);
            }

            /// <summary>
            /// A null field is rejected here, before the walk, so the recursive helpers never
            /// receive a null field.
            /// </summary>
            public Boolean HasSelectionsFor(TGarvovexField field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));

                return ExpressionHasSelectionsFor(_expression, field);
            }

            public Boolean HasClearFor(TGarvovexField field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));

                return ExpressionHasClearFor(_expression, field);
            }

            /// <summary>
            /// The explicit implementation lets a SetAnalysis be appended into a writer already in
            /// use, as FieldModifierFunction does after writing P( or E(.
            /// </summary>
            LimitedExpressionWriter IAppendableToLimitedExpressionWriter.AppendTo(LimitedExpressionWriter writer)
            {
                return AppendTo(writer);
            }
        }

        /// <summary>
        /// The only concrete SetAnalysis type, so nodes are created only through the operators and
        /// the Identifier conversion.
        /// </summary>
        private class RuntimeSetAnalysis : SetAnalysis
        {
            public RuntimeSetAnalysis(Identifier identifier)
                : base(identifier)
            { }

            public RuntimeSetAnalysis(SetAnalysis a, SetAnalysis b, ExpressionType @operator)
                : base(a, b, @operator)
            { }
        }

        /// <summary>
        /// Holds the document, the start text and the modifier map. The map is keyed by
        /// IxroRaExpressionId, so two field objects with the same id share one entry, and a later
        /// assignment replaces an earlier one.
        /// </summary>
        public abstract class Identifier : SolriRexBase, IAppendableToLimitedExpressionWriter
        {
            private readonly TGarvovexDocument _document;

            /// <summary>
            /// The default start is "$"; the copy constructors can replace it, for example with "1"
            /// through One.
            /// </summary>
            private readonly String _identifier = "$";
            /// <summary>
            /// A key mapped to null records a cleared field, rendered as Field= with nothing after
            /// it, and a key mapped to an expression records a selection. HasSelectionsFor,
            /// HasClearFor and HasModifierFor tell these cases apart.
            /// </summary>
            private readonly Dictionary<String, FieldModifierExpression> _fieldModifiers = new Dictionary<String, FieldModifierExpression>();

            /// <summary>
            /// These let an existing SetAnalysis combine with an Identifier without a cast. A null
            /// identifier converts to a null operand, which the SetAnalysis constructor rejects
            /// with ArgumentNullException.
            /// </summary>
            public static SetAnalysis operator +(SetAnalysis a, Identifier b)
                => a + (SetAnalysis)b;

            public static SetAnalysis operator -(SetAnalysis a, Identifier b)
                => a - (SetAnalysis)b;

            public static SetAnalysis operator *(SetAnalysis a, Identifier b)
                => a * (SetAnalysis)b;

            public static SetAnalysis operator /(SetAnalysis a, Identifier b)
                => a / (SetAnalysis)b;

            /// <summary>
            /// Null maps to null; each non-null identifier gets its own new leaf node.
            /// </summary>
            public static implicit operator SetAnalysis(Identifier identifier)
            {
                return identifier != null ? new RuntimeSetAnalysis(identifier) : null;
            }

            /// <summary>
            /// The document is stored without a null check; GetIxroRaField and the Function
            /// overloads that make new identifiers read it later.
            /// </summary>
            protected Identifier(TGarvovexDocument document)
            {
                _document = document;
            }

            /// <summary>
            /// Copy constructor: the start text is copied and the entries go into a new dictionary.
            /// Adding or clearing entries on the copy leaves the source map unchanged, while the
            /// modifier objects themselves are shared.
            /// </summary>
            protected Identifier(Identifier identifier)
                : this(identifier._document)
            {
                _identifier = identifier._identifier;
                _fieldModifiers = new Dictionary<String, FieldModifierExpression>(identifier._fieldModifiers);
            }

            /// <summary>
            /// Copy with a new start text. Dollar and One use it and keep all field modifiers, so
            /// {$&lt;Year=&gt;} seen through One renders as {1&lt;Year=&gt;}.
            /// </summary>
            protected Identifier(Identifier identifier, String newIdentifier)
                : this(identifier)
            {
                _identifier = newIdentifier;
            }

            /// <summary>
            /// Resolves a name through the document and turns a missing field into a
            /// KeyNotFoundException that names it, so string-based helper calls fail at once
            /// instead of storing a null field.
            /// </summary>
            protected TGarvovexField GetIxroRaField(String fieldName)
            {
                if (fieldName == null)
                    throw new ArgumentNullException(nameof(fieldName));

                var field = _document.GetField(fieldName);

                if (field == null)
                    throw new KeyNotFoundException(String.Format("{0} not found", fieldName));

                return field;
            }

            /// <summary>
            /// The getter always returns a plain reference to the field, whatever is stored, so
            /// helper code like h["Year"] + h[2020] starts from the field itself; Modify reads the
            /// stored selection instead.
            /// </summary>
            protected FieldModifier this[TGarvovexField field]
            {
                get
                {
                    return new FieldModifier(field);
                }

                // The setter converts the value to FieldModifierExpression, with null staying
                // null, and Correct rebinds its operands to this field. Assigning null therefore
                // records a clear, just as Clear does.
                set
                {
                    _fieldModifiers[field.IxroRaExpressionId] = FieldModifierExpression.Correct(value, field);
                }
            }

            /// <summary>
            /// Returns the stored selection, turned back into a FieldModifier through the
            /// expression-operand conversion, or a plain field reference when the key is missing or
            /// cleared.
            /// </summary>
            protected FieldModifier Modify(TGarvovexField field)
            {
                var fieldModifier = default(FieldModifierExpression);

                return _fieldModifiers.TryGetValue(field.IxroRaExpressionId, out fieldModifier) && fieldModifier != null ? (FieldModifier)fieldModifier : new FieldModifier(field);
            }

            /// <summary>
            /// A field counts as selected only if its key exists with a non-null modifier; cleared
            /// fields and absent fields both give false.
            /// </summary>
            public Boolean HasSelectionsFor(TGarvovexField field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));

                FieldModifierExpression fieldModifierExpression;

                return _fieldModifiers.TryGetValue(field.IxroRaExpressionId, out fieldModifierExpression) && fieldModifierExpression != null;
            }

            /// <summary>
            /// A clear means the key exists and maps to null. An absent key gives false, which is
            /// how a clear differs from a field that was never touched.
            /// </summary>
            public Boolean HasClearFor(TGarvovexField field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));

                FieldModifierExpression fieldModifierExpression;

                return _fieldModifiers.TryGetValue(field.IxroRaExpressionId, out fieldModifierExpression) && fieldModifierExpression == null;
            }

            /// <summary>
            /// True for both selections and clears, since only the presence of the key is checked.
            /// </summary>
            public Boolean HasModifierFor(TGarvovexField field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));

                FieldModifierExpression fieldModifierExpression;

                return _fieldModifiers.TryGetValue(field.IxroRaExpressionId, out fieldModifierExpression);
            }

            /// <summary>
            /// Wraps raw values in a Values-kind set, normalised by the value-set constructor.
            /// </summary>
            protected static FieldMofierValueSet V(IEnumerable<Object> values)
            {
                return new FieldMofierValueSet(values);
            }

            /// <summary>
            /// Records a clear by storing null under the field's key, replacing any selection. It
            /// returns null so a helper lambda can end with h.Clear(...) and still match
            /// Func&lt;IHelper, IFieldModifier&gt;.
            /// </summary>
            protected IFieldModifier Clear(TGarvovexField field)
            {
                _fieldModifiers[field.IxroRaExpressionId] = null;

                return null;
            }

            /// <summary>
            /// The static overloads take a finished SetAnalysis. The overload with a field checks
            /// the field here; the two-argument form leaves the inner field null.
            /// </summary>
            protected static FieldModifierFunction Function(string functionName, SetAnalysis setAnalysis, TGarvovexField field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));

                return new FieldModifierFunction(functionName, setAnalysis, field);
            }

            protected static FieldModifierFunction Function(string functionName, SetAnalysis setAnalysis)
            {
                return new FieldModifierFunction(functionName, setAnalysis);
            }

            /// <summary>
            /// The lambda overloads hand the lambda a fresh identifier on the same document, with
            /// "$" and no modifiers, rather than a copy of this one, so the inner analysis starts
            /// empty.
            /// </summary>
            protected FieldModifierFunction Function(string functionName, Func<Identifier, SetAnalysis> setAnalysisFunc, TGarvovexField field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));

                return new FieldModifierFunction(functionName, setAnalysisFunc(new RuntimeIdentifier(Document)), field);
            }

            protected FieldModifierFunction Function(string functionName, Func<Identifier, SetAnalysis> setAnalysisFunc)
            {
                return new FieldModifierFunction(functionName, setAnalysisFunc(new RuntimeIdentifier(Document)));
            }

            protected TGarvovexDocument Document
            {
                get
                {
                    return _document;
                }
            }

            /// <summary>
            /// Writes each entry as its key followed by its modifier, joined by commas. The
            /// Aggregate seed is null, so the first entry writes straight to the writer and later
            /// ones add a comma first. A cleared entry writes "=", as in Year=,Month=. An empty map
            /// writes nothing.
            /// </summary>
            private static LimitedExpressionWriter FieldsToStringBuilder(LimitedExpressionWriter writer, Dictionary<String, FieldModifierExpression> fields)
            {
                if (fields.Count <= 0)
                    return writer;

                writer = fields.Aggregate(default(LimitedExpressionWriter), (sb, cur) =>
                {
                    sb = (sb == null ? writer : sb.Append(","))
                        .Append(cur.Key);

                    return cur.Value == null ? sb.Append("=") : sb.Append((IAppendableToLimitedExpressionWriter)cur.Value);
                });

                return writer;
            }

            /// <summary>
            /// Passing a null writer makes AppendTo create its own writer and add the outer braces,
            /// so a bare identifier renders as {$}.
            /// </summary>
            public sealed override String ToString()
            {
                return AppendTo(null).ToString();
            }

            /// <summary>
            /// Dollar and One are copies that keep the modifiers and change only the start text, to
            /// "$" or "1".
            /// </summary>
            public Identifier Dollar
            {
                get
                {
                    return new RuntimeIdentifier(this, "$");
                }
            }

            public Identifier One
            {
                get
                {
                    return new RuntimeIdentifier(this, "1");
                }
            }

            public string StartingIdentifier
            {
                get { return _identifier; }
            }

            /// <summary>
            /// Applies helper lambdas to copies. The seed is a copy of this identifier; before each
            /// lambda runs, a further copy is made, the lambda edits it through IHelper, and it
            /// becomes the next accumulator. The original is never edited, and the lambdas' return
            /// values are ignored, so only what they set or clear counts. For example, {$} indexed
            /// with h =&gt; h.Clear("Year") yields a new identifier rendering {$&lt;Year=&gt;},
            /// while the original still renders {$}.
            /// </summary>
            public Identifier this[params Func<IHelper, IFieldModifier>[] fieldModifiers]
            {
                get
                {
                    return fieldModifiers
                        .NotNull()
                        .Aggregate(new RuntimeIdentifier(this), (an, modifier) => 
                        {
                            // The cast succeeds because every copy made here is a
                            // RuntimeIdentifier, the class that implements IHelper.
                            modifier((IHelper)(an = new RuntimeIdentifier(an)));

                            return an;
                        });
                }
            }

            /// <summary>
            /// A writer from the caller means the identifier sits inside a SetAnalysis that has
            /// already written the braces; with null, it makes its own writer and braces. Angle
            /// brackets appear only when the map has entries, so an identifier without modifiers
            /// writes just its start text.
            /// </summary>
            private LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer)
            {
                var hasWriter = writer != null;

                writer = writer ?? new LimitedExpressionWriter();

                writer = hasWriter ? writer : writer.Append("{");

                writer.Append(_identifier);

                var modifierExpressions = _fieldModifiers;

                if (modifierExpressions.Count > 0)
                    writer = FieldsToStringBuilder(writer.Append("<"), modifierExpressions).Append(">");

                return hasWriter ? writer : writer.Append("}");
            }

            LimitedExpressionWriter IAppendableToLimitedExpressionWriter.AppendTo(LimitedExpressionWriter writer)
            {
                return AppendTo(writer);
            }
        }

        /// <summary>
        /// The concrete identifier and the IHelper implementation. Its members resolve names
        /// through GetIxroRaField or null-check fields, then delegate to the protected members of
        /// Identifier; helper lambdas receive this type, so their edits land on the copy made for
        /// them.
        /// </summary>
        private class RuntimeIdentifier : Identifier, IHelper
        {
            public RuntimeIdentifier(TGarvovexDocument document)
                : base(document)
            { }

            public RuntimeIdentifier(Identifier identifier, String newIdentifier)
                : base(identifier, newIdentifier)
            { }

            public RuntimeIdentifier(Identifier identifier)
                : base(identifier)
            { }

            /// <summary>
            /// By-name indexer: an unknown name throws KeyNotFoundException in both the getter and
            /// the setter, and the setter stores through the protected indexer, so the value is
            /// rebound to the field.
            /// </summary>
            FieldModifier IHelper.this[String fieldName]
            {
                get
                {
                    var field = GetIxroRaField(fieldName);

                    return this[field];
                }

                set
                {
                    var field = GetIxroRaField(fieldName);

                    this[field] = value;
                }
            }

            FieldModifier IHelper.this[TGarvovexField field]
            {
                get
                {
                    if (field == null)
                        throw new ArgumentNullException(nameof(field));

                    return this[field];
                }

                set
                {
                    if (field == null)
                        throw new ArgumentNullException(nameof(field));

                    this[field] = value;
                }
            }

            /// <summary>
            /// Passes the plain field reference, not the stored modifier, to the function and
            /// stores the result. The value returned is the function's result as given, before
            /// rebinding.
            /// </summary>
            FieldModifier IHelper.Assign(string fieldName, Func<FieldModifier, FieldModifier> assignFunc)
            {
                var field = GetIxroRaField(fieldName);

                return this[field] = assignFunc(this[field]);
            }

            FieldModifier IHelper.Assign(TGarvovexField field, Func<FieldModifier, FieldModifier> assignFunc)
            {
                return this[field] = assignFunc(this[field]);
            }

            /// <summary>
            /// Unlike the indexer getter, Modify returns the existing selection for the field when
            /// there is one.
            /// </summary>
            FieldModifier IHelper.Modify(string fieldName)
            {
                var field = GetIxroRaField(fieldName);

                return Modify(field);
            }

            FieldModifier IHelper.Modify(TGarvovexField field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));

                return Modify(field);
            }

            /// <summary>
            /// Value indexers build Values-kind sets with no field; storing one through a field
            /// indexer recreates it bound to that field.
            /// </summary>
            FieldMofierValueSet IHelper.this[params object[] values]
            {
                get { return V(values); }
            }

            FieldMofierValueSet IHelper.this[IEnumerable<object> values]
            {
                get { return V(values); }
            }

            /// <summary>
            /// A formula expression gives an AdvancedSearch-kind set holding that expression as its
            /// only value.
            /// </summary>
            FieldModifierExpressionOperand IHelper.this[Expression<GarvovexExpressions<TGarvovexExpressionContext, SetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>.IxroRaFormula> advancedSearch]
            {
                get { return new FieldMofierValueSet(advancedSearch); }
            }

            FieldMofierValueSet IHelper.V(params object[] values)
            {
                return V(values);
            }

            FieldMofierValueSet IHelper.V(IEnumerable<object> values)
            {
                return V(values);
            }

            /// <summary>
            /// Clear by name throws KeyNotFoundException for an unknown name before anything is
            /// stored.
            /// </summary>
            IFieldModifier IHelper.Clear(string fieldName)
            {
                return Clear(GetIxroRaField(fieldName));
            }

            IFieldModifier IHelper.Clear(TGarvovexField field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));

                return Clear(field);
            }

            /// <summary>
            /// The P and E overloads differ only in the function name they write. A field argument
            /// names a field inside the call, and it is printed only when it differs from the field
            /// the function is finally stored under.
            /// </summary>
            FieldModifierFunction IHelper.P(Func<Identifier, SetAnalysis> setAnalysisFunc, string fieldName)
            {
                return Function("P", setAnalysisFunc, GetIxroRaField(fieldName));
            }

            FieldModifierFunction IHelper.P(Func<Identifier, SetAnalysis> setAnalysisFunc, TGarvovexField field)
            {
                return Function("P", setAnalysisFunc, field);
            }

            FieldModifierFunction IHelper.P(Func<Identifier, SetAnalysis> setAnalysisFunc)
            {
                return Function("P", setAnalysisFunc);
            }

            FieldModifierFunction IHelper.P(SetAnalysis setAnalysis, string fieldName)
            {
                return Function("P", setAnalysis, GetIxroRaField(fieldName));
            }

            FieldModifierFunction IHelper.P(SetAnalysis setAnalysis, TGarvovexField field)
            {
                return Function("P", setAnalysis, field);
            }

            FieldModifierFunction IHelper.P(SetAnalysis setAnalysis)
            {
                return Function("P", setAnalysis);
            }

            /// <summary>
            /// The parameterless form uses a plain {$} as the inner analysis, so it renders as
            /// P({$}).
            /// </summary>
            FieldModifierFunction IHelper.P()
            {
                return Function("P", sa => (SetAnalysis)sa.Dollar);
            }

            FieldModifierFunction IHelper.E(Func<Identifier, SetAnalysis> setAnalysisFunc, string fieldName)
            {
                return Function("E", setAnalysisFunc, GetIxroRaField(fieldName));
            }

            FieldModifierFunction IHelper.E(Func<Identifier, SetAnalysis> setAnalysisFunc, TGarvovexField field)
            {
                return Function("E", setAnalysisFunc, field);
            }

            FieldModifierFunction IHelper.E(Func<Identifier, SetAnalysis> setAnalysisFunc)
            {
                return Function("E", setAnalysisFunc);
            }

            FieldModifierFunction IHelper.E(SetAnalysis setAnalysis, string fieldName)
            {
                return Function("E", setAnalysis, GetIxroRaField(fieldName));
            }

            FieldModifierFunction IHelper.E(SetAnalysis setAnalysis, TGarvovexField field)
            {
                return Function("E", setAnalysis, field);
            }

            FieldModifierFunction IHelper.E(SetAnalysis setAnalysis)
            {
                return Function("E", setAnalysis);
            }

            /// <summary>
            /// Same as P() but named E, so it renders as E({$}).
            /// </summary>
            FieldModifierFunction IHelper.E()
            {
                return Function("E", sa => (SetAnalysis)sa.Dollar);
            }

            /// <summary>
            /// Builds a Search-kind set from filter strings; the params overload forwards here, so
            /// both paths share one constructor.
            /// </summary>
            public FieldMofierValueSet AdvancedSearch(params string[] filters)
            {
                return AdvancedSearch((IEnumerable<string>)filters);
            }

            public FieldMofierValueSet AdvancedSearch(IEnumerable<string> filters)
            {
                return new FieldMofierValueSet(true, filters);
            }
        }

        /// <summary>
        /// Base of every value that can stand on the right of a field modifier. Each operand
        /// remembers the field it is bound to, which is null until it is rebound. Recreate produces
        /// a copy bound to another field, and the arithmetic operators combine operands into
        /// FieldModifierExpression trees whose leaves are the operands held as constants.
        /// </summary>
        public abstract class FieldModifierOperand : SolriRexBase, IAppendableToLimitedExpressionWriter
        {
            /// <summary>
            /// The field this operand is bound to. FieldModifierFunction and
            /// FieldModifierExpression compare it by reference with other fields to choose how to
            /// render.
            /// </summary>
            private readonly TGarvovexField _field;

            protected abstract FieldModifierOperand Recreate(TGarvovexField field);
            protected abstract LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer);

            /// <summary>
            /// A null operand gives a null field instead of throwing.
            /// </summary>
            protected static TGarvovexField GetIxroRaFieldFrom(FieldModifierOperand operand)
            {
                return operand != null ? operand._field : default(TGarvovexField);
            }

            /// <summary>
            /// Makes sure the returned tree has the type FieldModifierOperand, adding a Convert
            /// when a subclass returns a node of another type, so different operand kinds can be
            /// children of one binary node. The operand must not be null here.
            /// </summary>
            protected static Expression GetExpressionFrom(FieldModifierOperand operand)
            {
                var expression = operand.GetExpression();

                return expression.Type == typeof(FieldModifierOperand) ? expression : Expression.Convert(expression, typeof(FieldModifierOperand));
            }

            /// <summary>
            /// Rebinds only when needed: a null operand, or one already bound to the field, comes
            /// back as the same object, and CorrectingVisitor uses that reference equality to spot
            /// unchanged leaves.
            /// </summary>
            protected static FieldModifierOperand Recreate(FieldModifierOperand operand, TGarvovexField field)
            {
                return operand != null && GetIxroRaFieldFrom(operand) != field ? operand.Recreate(field) : operand;
            }

            protected FieldModifierOperand(TGarvovexField field)
            {
                _field = field;
            }

            /// <summary>
            /// The default leaf is the operand itself as a constant of its runtime type;
            /// GetExpressionFrom adds the Convert to the base type.
            /// </summary>
            protected virtual Expression GetExpression()
            {
                return Expression.Constant(this);
            }

            public static FieldModifierExpression operator +(FieldModifierOperand a, FieldModifierOperand b)
            {
                return new FieldModifierExpression(a, b, ExpressionType.Add);
            }

            public static FieldModifierExpression operator -(FieldModifierOperand a, FieldModifierOperand b)
            {
                return new FieldModifierExpression(a, b, ExpressionType.Subtract);
            }

            public static FieldModifierExpression operator *(FieldModifierOperand a, FieldModifierOperand b)
            {
                return new FieldModifierExpression(a, b, ExpressionType.Multiply);
            }

            public static FieldModifierExpression operator /(FieldModifierOperand a, FieldModifierOperand b)
            {
                return new FieldModifierExpression(a, b, ExpressionType.Divide);
            }

            /// <summary>
            /// These conversions let field names, field objects and int, double or string arrays
            /// appear directly in modifier expressions. A name becomes an unresolved field, looked
            /// up once the expression is bound, and an array becomes a Values-kind set.
            /// </summary>
            public static implicit operator FieldModifierOperand(string fieldName)
            {
                return new FieldModifierUnknownField(fieldName);
            }

            public static implicit operator FieldModifierOperand(TGarvovexField field)
            {
                return new FieldModifier(field);
            }

            public static implicit operator FieldModifierOperand(int[] values)
            {
                return new FieldMofierValueSet(values.OfType<Object>());
            }

            public static implicit operator FieldModifierOperand(double[] values)
            {
                return new FieldMofierValueSet(values.OfType<Object>());
            }

            public static implicit operator FieldModifierOperand(string[] values)
            {
                return new FieldMofierValueSet(values.OfType<Object>());
            }

            /// <summary>
            /// Sealed and given a fresh writer, so an operand prints on its own without braces; a
            /// direct field reference prints only its expression id.
            /// </summary>
            public sealed override String ToString()
            {
                return AppendTo(new LimitedExpressionWriter()).ToString();
            }

            LimitedExpressionWriter IAppendableToLimitedExpressionWriter.AppendTo(LimitedExpressionWriter writer)
            {
                return AppendTo(writer);
            }
        }

        /// <summary>
        /// Either a direct reference to a bound field or a wrapper around an expression operand. A
        /// wrapper has a null field and forwards tree building, rebinding and rendering to the
        /// operand it wraps.
        /// </summary>
        public class FieldModifier : FieldModifierOperand, IFieldModifier
        {
            private readonly FieldModifierExpressionOperand _modifierExpressionOperand;

            /// <summary>
            /// The direct form requires a field; the wrapping form below always has a null field.
            /// </summary>
            public FieldModifier(TGarvovexField field)
                : base(field)
            {
                if (field == null)
                    throw new ArgumentNullException(nameof(field));
            }

            private FieldModifier(FieldModifierExpressionOperand modifierExpressionOperand)
                : base(default(TGarvovexField))
            {
                _modifierExpressionOperand = modifierExpressionOperand;
            }

            /// <summary>
            /// A wrapped operand is rebound and returned in place of this wrapper. A direct
            /// reference cannot move to another field: asking for a different field throws
            /// InvalidOperationException, so an expression stored under Year may mention the Year
            /// field object but no other field object.
            /// </summary>
            protected override FieldModifierOperand Recreate(TGarvovexField field)
            {
                if (_modifierExpressionOperand != null)
                {
                    return (FieldModifierOperand.Recreate (_modifierExpressionOperand, field));
                }

                if (GetIxroRaFieldFrom(this) != field)
                    throw new InvalidOperationException();

                return this;
            }

            /// <summary>
            /// A wrapper yields the wrapped operand's tree, typed as FieldModifierOperand, so a
            /// wrapped expression is inlined rather than nested as a constant.
            /// </summary>
            protected override Expression GetExpression()
            {
                return _modifierExpressionOperand == null ? base.GetExpression() : FieldModifierOperand.GetExpressionFrom(_modifierExpressionOperand);
            }

            public TGarvovexField Field
            {
                get
                {
                    return FieldModifierOperand.GetIxroRaFieldFrom(this);
                }
            }

            /// <summary>
            /// A direct reference writes the field's expression id, the same text used as its key
            /// in the identifier map.
            /// </summary>
            protected override LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer)
            {
                return _modifierExpressionOperand != null ? ((IAppendableToLimitedExpressionWriter)_modifierExpressionOperand).AppendTo(writer) : writer.Append(Field.IxroRaExpressionId);
            }

            /// <summary>
            /// Wraps any expression operand, and a null operand becomes a wrapper with nothing
            /// inside it.
            /// </summary>
            public static implicit operator FieldModifier(FieldModifierExpressionOperand modifierExpressionOperand)
            {
                return new FieldModifier(modifierExpressionOperand);
            }

            /// <summary>
            /// Routes a value through the FieldModifierOperand conversions and returns a
            /// FieldModifier: expression operands are wrapped, while a direct FieldModifier, which
            /// is what a field object converts to, is returned as is. For example, "Year" becomes a
            /// FieldModifierUnknownField inside a wrapper, and an int array becomes a wrapped
            /// Values set.
            /// </summary>
            private static FieldModifier FromModifierOperand(FieldModifierOperand otherOperand)
            {
                var otherExpressionOperand = otherOperand as FieldModifierExpressionOperand;

                return otherOperand is FieldModifierExpressionOperand ? otherExpressionOperand : otherOperand as FieldModifier;
            }

            public static implicit operator FieldModifier(string fieldName)
            {
                return FromModifierOperand(fieldName);
            }

            public static implicit operator FieldModifier(TGarvovexField field)
            {
                return FromModifierOperand(field);
            }

            public static implicit operator FieldModifier(int[] values)
            {
                return FromModifierOperand(values);
            }

            public static implicit operator FieldModifier(double[] values)
            {
                return FromModifierOperand(values);
            }

            public static implicit operator FieldModifier(string[] values)
            {
                return FromModifierOperand(values);
            }
        }

        /// <summary>
        /// Common base of operands other than direct field references; FieldModifier can wrap any
        /// of them.
        /// </summary>
        public abstract class FieldModifierExpressionOperand : FieldModifierOperand
        {
            protected FieldModifierExpressionOperand(TGarvovexField field)
                : base(field)
            { }
        }

        public partial class FieldMofierValueSet : FieldModifierExpressionOperand
        {
            /// <summary>
            /// Kind records how the values are read: as plain values, as search filters, or as one
            /// advanced-search formula.
            /// </summary>
            private readonly Kind _kind;
            private readonly Object[] _values;

            private FieldMofierValueSet(TGarvovexField field, Kind kind, IEnumerable values)
                : base(field)
            {
                _kind = kind;
                _values = (values ?? Enumerable.Empty<object>())
                    .OfType<object>()
                    .Y<object>(func => elem =>
                    {
                        if (elem is String)
                            return elem.ToEnumerable();

                        var enumerable = elem as IEnumerable;

                        return enumerable != null ? (IEnumerable<object>)enumerable.ToEnumerable() : elem.ToEnumerable();
                    })
                    .Select<object, object>(v =>
                    {
                        if (v == null)
                            return null;

                        var str = v as String;

                        if (str != null)
                            return str;

                        var expression = v as Expression<GarvovexExpressions<TGarvovexExpressionContext, SetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>.IxroRaFormula>;

                        if (expression != null)
                            return expression;

                        try
                        {
                            return Convert.ToDouble(v);
                        }
                        catch
                        {
                            return v.ToString();
                        }
                    }).ToArray();
            }

            /// <summary>
            /// Plain values, not yet bound to any field.
            /// </summary>
            public FieldMofierValueSet(IEnumerable values)
                : this(default(TGarvovexField), Kind.Values, values)
            {
            }

            /// <summary>
            /// With useSearch false, the filters become a Values-kind set of ordinary strings.
            /// </summary>
            public FieldMofierValueSet(Boolean useSearch, IEnumerable<String> filters)
                : this(default(TGarvovexField), useSearch ? Kind.Search : Kind.Values, filters)
            { }

            /// <summary>
            /// The formula is stored as the only value; its type matches the check in the main
            /// constructor, so it is kept rather than converted.
            /// </summary>
            public FieldMofierValueSet(Expression<GarvovexExpressions<TGarvovexExpressionContext, SetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>.IxroRaFormula> advancedSearch)
                : this(default(TGarvovexField), Kind.AdvancedSearch, new[]{ advancedSearch })
            {
            }

            /// <summary>
            /// Rebinding copies the already normalised values under the same kind.
            /// </summary>
            protected override FieldModifierOperand Recreate(TGarvovexField field)
            {
                return new FieldMofierValueSet(field, _kind, _values);
            }

            private enum Kind
            {
                Values,
                Search,
                AdvancedSearch,
            }
        }

        /// <summary>
        /// A field known only by its name until it is bound. Recreate looks the name up in the
        /// target field's document and returns a direct FieldModifier, so if GetField gives null
        /// for the name, the FieldModifier constructor throws ArgumentNullException. Before
        /// binding, the operand renders as "Unknown field" followed by the name.
        /// </summary>
        public class FieldModifierUnknownField : FieldModifierExpressionOperand
        {
            private readonly String _fieldName;

            /// <summary>
            /// The constructor accepts a null name; only the conversion below rejects one.
            /// </summary>
            public FieldModifierUnknownField(String fieldName)
                : base(default(TGarvovexField))
            {
                _fieldName = fieldName;
            }

            public static implicit operator FieldModifierUnknownField(String fieldName)
            {
                if (fieldName == null)
                    throw new ArgumentNullException(nameof(fieldName));

                return new FieldModifierUnknownField(fieldName);
            }

            /// <summary>
            /// When called through CorrectingVisitor, the field is never null here, because the
            /// visitor only runs for a non-null field.
            /// </summary>
            protected override FieldModifierOperand Recreate(TGarvovexField field)
            {
                var document = field.Document;

                return new FieldModifier(document.GetField(_fieldName));
            }

            protected override LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer)
            {
                return writer.AppendFormat(CultureInfo.InvariantCulture, "Unknown field {0}" , _fieldName);
            }
        }

        public sealed partial class FieldModifierExpression : FieldModifierExpressionOperand
        {
            /// <summary>
            /// A tree of FieldModifierOperand constants combined by binary nodes, already rebound
            /// to this expression's field when one is set.
            /// </summary>
            private readonly Expression _expression;

            /// <summary>
            /// Every construction runs CorrectingVisitor, so each operand constant in the tree is
            /// rebound to the field; with a null field the tree is kept unchanged.
            /// </summary>
            private FieldModifierExpression(TGarvovexField field, Expression expression)
                : base(field)
            {
                _expression = CorrectingVisitor.Correct(expression, field);
            }

            /// <summary>
            /// Builds an expression from one operand, taking over its field and tree; a
            /// FieldModifier wrapper contributes the tree of the operand it wraps.
            /// </summary>
            private FieldModifierExpression(FieldModifierOperand operand)
                : this(GetIxroRaFieldFrom(operand), GetExpressionFrom(operand))
            {   
            }

            /// <summary>
            /// Rebinding runs the correction again over the same tree with the new field.
            /// </summary>
            protected override FieldModifierOperand Recreate(TGarvovexField field)
            {
                return new FieldModifierExpression(field, _expression);
            }

            /// <summary>
            /// Rewrites a tree so every operand leaf is bound to one field; constants that are not
            /// FieldModifierOperand pass through unchanged.
            /// </summary>
            private class CorrectingVisitor : ExpressionVisitor
            {
                private readonly TGarvovexField _field;

                private CorrectingVisitor(TGarvovexField field)
                {
                    _field = field;
                }

                public static Expression Correct(Expression expression, TGarvovexField field)
                {
                    return field != null ? new CorrectingVisitor(field).Visit(expression) : expression;
                }

                protected override Expression VisitConstant(ConstantExpression node)
                {
                    var operand = node.Value as FieldModifierOperand;

                    if (operand == null)
                        return base.VisitConstant(node);

                    var correctOperand = FieldModifierOperand.Recreate(operand, _field);

                    // A new constant is made only when Recreate returned a different object, so
                    // unchanged leaves keep their original node.
                    return base.VisitConstant(!ReferenceEquals(correctOperand, operand) ? Expression.Constant(correctOperand) : node);
                }
            }

            /// <summary>
            /// Chooses the compound form. When the tree is a binary whose left leaf is a direct
            /// reference to this expression's own field, only the right side is written, after +=,
            /// -=, *= or /=; otherwise = and the whole tree are written. For example, stored under
            /// Year, Year-[2020] makes the entry read Year-= followed by the set, while [2020]+Year
            /// makes it read Year= followed by the whole expression.
            /// </summary>
            protected override LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer)
            {
                // Holds the field this expression is bound to; it is compared with the left leaf's
                // Field by reference, since the field type is a class.
                var fieldName = GetIxroRaFieldFrom(this);

                var expression = RemoveConvertExpression(_expression);

                Func<BinaryExpression> needsCompareToThis = () => expression as BinaryExpression;

                Func<LimitedExpressionWriter> getExpressionWhenNotSameField = () =>  ExpressionToString(writer.Append("="), expression);

                var be = needsCompareToThis();

                if (be == null)
                    return getExpressionWhenNotSameField();

                var leftOperand = RemoveConvertExpression(be.Left) as ConstantExpression;

                if (leftOperand == null)
                    return getExpressionWhenNotSameField();

                var fieldModifier = leftOperand.Value as FieldModifier;

                if (fieldModifier == null || fieldModifier.Field != fieldName)
                    return getExpressionWhenNotSameField();

                switch (be.NodeType)
                {
                    case ExpressionType.Add:
                        return ExpressionToString(writer.Append("+="), be.Right);
                    case ExpressionType.Subtract:
                        return ExpressionToString(writer.Append("-="), be.Right);
                    case ExpressionType.Multiply:
                        return ExpressionToString(writer.Append("*="), be.Right);
                    case ExpressionType.Divide:
                        return ExpressionToString(writer.Append("/="), be.Right);
                    default:
                        throw new NotSupportedException(); 
                }
            }

            /// <summary>
            /// Strips Convert wrappers with the same chain the SetAnalysis renderer uses and
            /// returns the first node that is not a Convert.
            /// </summary>
            public static Expression RemoveConvertExpression(Expression expression)
            {
                var operand = expression
                     .Y(e => e.NodeType == ExpressionType.Convert ? ((UnaryExpression)e).Operand.ToEnumerable() : null)
                     .First(e => e.NodeType != ExpressionType.Convert);

                return operand;
            }

            /// <summary>
            /// A right operand at the same level as its parent is bracketed unless both are the
            /// same +, * or /, so a-(b-c) and a+(b-c) keep their brackets.
            /// </summary>
            public static bool BracketsRightOperand(BinaryExpression be)
            {
                var right = RemoveConvertExpression(be.Right);
                // Worked cases: a*(b/c) has different types in the same precedence group, so this
                // returns true. a*(b+c) mixes groups, so this returns false, and the child adds
                // its own brackets because its parent is Multiply.
                return right is BinaryExpression && (right.NodeType != be.NodeType || be.NodeType == ExpressionType.Subtract) &&
                       (be.NodeType == ExpressionType.Add || be.NodeType == ExpressionType.Subtract) == (right.NodeType == ExpressionType.Add || right.NodeType == ExpressionType.Subtract);
            }

            /// <summary>
            /// Same bracket rules as the SetAnalysis renderer, but leaves may hold any value.
            /// Appendable operands write themselves, and anything else is formatted with the
            /// invariant culture, so 2.5 always prints with a dot.
            /// </summary>
            private static LimitedExpressionWriter ExpressionToString(LimitedExpressionWriter writer, Expression expression, ExpressionType? parentType = null)
            {
                expression = RemoveConvertExpression(expression);

                if (expression is ConstantExpression ce)
                {
                    var appendable = ce.Value as IAppendableToLimitedExpressionWriter;

                    return appendable != null ? appendable.AppendTo(writer) : writer.AppendFormat(CultureInfo.InvariantCulture, "{0}", ce.Value);
                }

                var be = expression as BinaryExpression;

                if (be == null)
                    throw new NotSupportedException();

                var @operator = default(String);

                switch (be.NodeType)
                {
                    case ExpressionType.Add:
                        @operator = "+";
                        break;
                    case ExpressionType.Subtract:
                        @operator = "-";
                        break;
                    case ExpressionType.Multiply:
                        @operator = "*";
                        break;
                    case ExpressionType.Divide:
                        @operator = "/";
                        break;
                    default:
                        throw new NotSupportedException();
                }

                var b = (be.NodeType == ExpressionType.Add || be.NodeType == ExpressionType.Subtract) && 
                        (parentType == ExpressionType.Multiply || parentType == ExpressionType.Divide);

                if (b)
                    writer = writer.Append("(");

                var rb = BracketsRightOperand(be);

                writer = ExpressionToString(writer, be.Left, expression.NodeType).Append(@operator);
                if (rb)
                    writer = writer.Append("(");
                writer = ExpressionToString(writer, be.Right, expression.NodeType);
                if (rb)
                    writer = writer.Append(")");

                if (b)
                    writer = writer.Append(")");

                return writer;
            }

            /// <summary>
            /// Returns the tree itself, so nesting this expression inside another inlines its nodes
            /// instead of adding a constant leaf.
            /// </summary>
            protected override Expression GetExpression()
            {
                return _expression;
            }

            /// <summary>
            /// Null stays null, so a null FieldModifier stored through the identifier indexer still
            /// records a clear.
            /// </summary>
            private static FieldModifierExpression FromModifierOperand(FieldModifierOperand operand)
            {
                return operand != null ? new FieldModifierExpression(operand) : null;
            }

            public static implicit operator FieldModifierExpression(FieldModifier field)
            {
                return FromModifierOperand(field);
            }

            public static implicit operator FieldModifierExpression(FieldModifierUnknownField field)
            {
                return FromModifierOperand(field); 
            }

            public static implicit operator FieldModifierExpression(FieldModifierFunction function)
            {
                return FromModifierOperand(function);  
            }

            /// <summary>
            /// A field name goes through the unknown-field conversion, which throws
            /// ArgumentNullException for null, unlike the conversions here that map null to null.
            /// </summary>
            public static implicit operator FieldModifierExpression(String fieldName)
            {
                return new FieldModifierExpression((FieldModifierOperand)(FieldModifierUnknownField)fieldName);
            }

            public static implicit operator FieldModifierExpression(FieldMofierValueSet values)
            {
                return FromModifierOperand(values);
            }

            /// <summary>
            /// An int array first becomes a Values set, then an expression with that set as its
            /// single leaf.
            /// </summary>
            public static implicit operator FieldModifierExpression(int[] values)
            {
                return (FieldModifierExpression)new FieldMofierValueSet(values.OfType<object>());
            }

            /// <summary>
            /// Rebinds a stored value by building a new expression over the same tree bound to the
            /// target field. The argument itself is left untouched, and null passes through as a
            /// clear.
            /// </summary>
            public static FieldModifierExpression Correct(FieldModifierExpression value, TGarvovexField field)
            {
                return value != null ? new FieldModifierExpression(field, value._expression) : null;
            }
        }

        /// <summary>
        /// A P or E function applied to a nested SetAnalysis. _field is an optional field named
        /// inside the call, while the base field is the one the function is stored under, which
        /// only rebinding sets.
        /// </summary>
        public class FieldModifierFunction : FieldModifierExpressionOperand
        {
            private readonly String _functionName;
            private readonly SetAnalysis _setAnalysis;
            private readonly TGarvovexField _field;

            /// <summary>
            /// The private constructor lets Recreate keep a null _field without hitting the null
            /// check that the public three-argument constructor applies.
            /// </summary>
            private FieldModifierFunction(String functionName, SetAnalysis setAnalysis, TGarvovexField field, Boolean throwOnNullField, TGarvovexField parentField)
                : base(parentField)
            {
                if (functionName == null)
                    throw new ArgumentNullException(nameof(functionName));

                if (setAnalysis == null)
                    throw new ArgumentNullException(nameof(setAnalysis));

                if (throwOnNullField && field == null)
                    throw new ArgumentNullException(nameof(field));

                _functionName = functionName;
                _setAnalysis = setAnalysis;
                _field = field;
            }

            public FieldModifierFunction(String functionName, SetAnalysis setAnalysis, TGarvovexField field)
                : this(functionName, setAnalysis, field, true, default(TGarvovexField))
            { }

            public FieldModifierFunction(String functionName, SetAnalysis setAnalysis)
                : this(functionName, setAnalysis, default(TGarvovexField), false, default(TGarvovexField))
            { }

            /// <summary>
            /// With the same parent field, this object is returned; otherwise a copy keeps the
            /// name, the analysis and the inner field under the new parent.
            /// </summary>
            protected override FieldModifierOperand Recreate(TGarvovexField field)
            {
                return GetIxroRaFieldFrom(this) == field ? this : new FieldModifierFunction(_functionName, _setAnalysis, _field, false, field);
            }

            /// <summary>
            /// Writes name(analysis) and, when an inner field is set and differs from the parent
            /// field, adds that field's expression id after a space. Stored under Month, a P over
            /// {1} naming Year renders P({1} Year), while one naming Month renders P({1}).
            /// </summary>
            protected override LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer)
            {
                var fieldName = GetIxroRaFieldFrom(this);

                return (_field != null && _field != fieldName) ? ((IAppendableToLimitedExpressionWriter)_setAnalysis).AppendTo(writer.Append(_functionName).Append("(")).AppendFormat(CultureInfo.InvariantCulture, " {0})", _field.IxroRaExpressionId) : ((IAppendableToLimitedExpressionWriter)_setAnalysis).AppendTo(writer.Append(_functionName).Append("(")).Append(")");
            }
        }

        /// <summary>
        /// The surface given to helper lambdas. The indexers, Assign, Modify and Clear edit the
        /// identifier copy behind it, while V, the value indexers, P, E and AdvancedSearch only
        /// build operands to assign. The string overloads resolve names on the identifier's
        /// document and throw KeyNotFoundException for unknown names.
        /// </summary>
        public interface IHelper
        {
            FieldModifier this[string fieldName] { get; set; }

            FieldModifier this[TGarvovexField field] { get; set; }

            FieldModifier Assign(string fieldName, Func<FieldModifier, FieldModifier> assignFunc);

            FieldModifier Assign(TGarvovexField field, Func<FieldModifier, FieldModifier> assignFunc);

            FieldModifier Modify(string fieldName);

            FieldModifier Modify(TGarvovexField field);

            FieldMofierValueSet this[params Object[] values]
            {
                get;
            }

            FieldMofierValueSet this[IEnumerable<Object> values]
            {
                get;
            }

            FieldModifierExpressionOperand this[Expression<GarvovexExpressions<TGarvovexExpressionContext, SetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>.IxroRaFormula> conditionlExpression]
            {
                get;
            }

            FieldMofierValueSet V(params Object[] values);

            FieldMofierValueSet V(IEnumerable<Object> values);

            IFieldModifier Clear(string fieldName);

            IFieldModifier Clear(TGarvovexField field);

            FieldModifierFunction P(Func<Identifier, SetAnalysis> setAnalysisFunc, string fieldName);

            FieldModifierFunction P(Func<Identifier, SetAnalysis> setAnalysisFunc, TGarvovexField field);

            FieldModifierFunction P(Func<Identifier, SetAnalysis> setAnalysisFunc);

            FieldModifierFunction P(SetAnalysis setAnalysis, string fieldName);

            FieldModifierFunction P(SetAnalysis setAnalysis, TGarvovexField field);

            FieldModifierFunction P(SetAnalysis setAnalysis);

            FieldModifierFunction P();


            FieldModifierFunction E(Func<Identifier, SetAnalysis> setAnalysisFunc, string fieldName);

            FieldModifierFunction E(Func<Identifier, SetAnalysis> setAnalysisFunc, TGarvovexField field);

            FieldModifierFunction E(Func<Identifier, SetAnalysis> setAnalysisFunc);

            FieldModifierFunction E(SetAnalysis setAnalysis, string fieldName);

            FieldModifierFunction E(SetAnalysis setAnalysis, TGarvovexField field);

            FieldModifierFunction E(SetAnalysis setAnalysis);

            FieldModifierFunction E();

            /// <summary>
            /// Filters give a Search-kind set; plain values go through V or the value indexers
            /// instead.
            /// </summary>
            FieldMofierValueSet AdvancedSearch(params String[] filters);

            FieldMofierValueSet AdvancedSearch(IEnumerable<String> filters);
        }
    }
}
