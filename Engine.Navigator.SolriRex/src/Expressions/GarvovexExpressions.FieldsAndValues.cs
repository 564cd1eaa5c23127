/*
 * Builds expression text for function calls, field and variable references and TOTAL modifiers,
 * and holds values made from a text and an encoded number. Each Dual subtype overrides
 * UncachedAppendTo to write itself into a LimitedExpressionWriter, and FuncDual nests its
 * arguments by calling their AppendTo with parameter precedence. A contract resolver lets Json.NET
 * serialize an object graph that contains Dual instances. It writes a fresh GUID string in place
 * of each Dual and collects the converted sub-expressions under those keys, so the keys are read
 * back after serialization.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Engine.Navigator.SolriRex.Expressions
{
    public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper> : GarvovexExpressions, IGarvovexExpressions<TGarvovexExpressionContext> where TGarvovexExpressionContext : GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper> where TGarvovexSetAnalysis : class, IGarvovexSetAnalysis<TGarvovexSetAnalysis> where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField> where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField> where TGarvovexVariable : class, IGarvovexVariable where TGarvovexHelper:GarvovexHelper<TGarvovexHelper>, new()
    {
        #region Nested Types

        public abstract partial class FuncDual : Dual
        {
            #region Overrides

            /// <summary>
            /// Writes the call in a fixed order: name and "(", then the set analysis, then
            /// modifiers, then the total modifier, then the arguments and ")". A formatter, when
            /// present, replaces all of this. The firstParameterProcessed flag records whether
            /// anything has been written after "(", and it is passed to Append with a space so each
            /// later part is separated from what came before it.
            /// </summary>
            protected sealed override LimitedExpressionWriter UncachedAppendTo(LimitedExpressionWriter writer)
            {
                if (_formatter != null) return _formatter(writer);

                var result = writer.Append(_functionName).Append("(");

                var totalModifier = _totalModifier as RuntimeTotalModifier;
                // A set analysis counts as the first parameter, so whatever follows it gets the
                // separating space.
                var firstParameterProcessed = (_setAnalysis != null);

                var firstWriter = firstParameterProcessed ? ((IAppendableToLimitedExpressionWriter)_setAnalysis).AppendTo(result) : result;

                // Builds a format string from up to two placeholders: "{0}" for non-blank
                // modifiers and "{1}" for a total modifier that is not a RuntimeTotalModifier,
                // which is then written through string formatting. With both present the result is
                // "{0} {1}". With neither present, DefaultIfEmpty yields a single null, so
                // Aggregate returns null instead of throwing on an empty sequence.
                var paramFormat = (new[] {
                    (string.IsNullOrWhiteSpace(_modifiers)) ? null : "{0}",
                    (_totalModifier != null && totalModifier == null) ? "{1}" : null
                }).NotNull().DefaultIfEmpty().Aggregate((a, b) => a + " " + b);

                var modifier = (paramFormat == null) ? firstWriter : firstWriter.Append(firstParameterProcessed, " ").AppendFormat(CultureInfo.InvariantCulture, paramFormat, _modifiers, _totalModifier);

                firstParameterProcessed = firstParameterProcessed || (paramFormat != null);
                
                // A RuntimeTotalModifier is left out of the format string and written here through
                // its own AppendTo, so it is emitted exactly once.
                var totalModifierWriter = (totalModifier != null) ? totalModifier.AppendTo(modifier.Append(firstParameterProcessed, " ")) : modifier;

                firstParameterProcessed = firstParameterProcessed || totalModifier != null;

                // With no arguments the call closes right after the prefix parts, for example
                // "Name(" plus modifiers plus ")".
                if (_args.Length == 0) return totalModifierWriter.Append(")");

                totalModifierWriter = totalModifierWriter.Append(firstParameterProcessed, " ");

                var firstArgument = _args[0] as IDual;

                // Dual arguments are written with ParameterOrExternalFormula precedence, which
                // decides whether they need wrapping. Other values are formatted with the
                // invariant culture, so the double 1.5 is written as "1.5" on any machine.
                var firstArgumentWriter = ((firstArgument != null) ? firstArgument.AppendTo(totalModifierWriter, DualPrecedence.ParameterOrExternalFormula) : totalModifierWriter.AppendFormat(CultureInfo.InvariantCulture, "{0}", _args[0]));
                
                // Each later argument is prefixed with a bare comma and no space. For args [a, 2,
                // 3], with a a Dual, the tail is "a,2,3)".
                return _args.Skip(1).Aggregate(firstArgumentWriter, (fc, arg) =>
                {
                    var dual = arg as IDual;
                    return ((dual != null) ? dual.AppendTo(fc.Append(","), DualPrecedence.ParameterOrExternalFormula) : fc.AppendFormat(CultureInfo.InvariantCulture, ",{0}", arg));

                }).Append(")");
            }

            #endregion
        }

        /// <summary>
        /// Every constructor overload except the formatter one ends at the six-parameter base call.
        /// Omitted values become requireJsonEscape false, the default set analysis, and null
        /// modifiers and total modifier.
        /// </summary>
        private class RuntimeFuncDual : FuncDual
        {
            #region Constructors

            public RuntimeFuncDual(string functionName, bool requireJsonEscape, TGarvovexSetAnalysis setAnalysis, string modifiers, TotalModifier totalModifier, params object[] args) : base(functionName, requireJsonEscape, setAnalysis, modifiers, totalModifier, args)
            {

            }

            /// <summary>
            /// Enumerable arguments pass through NotNull before being copied into the array that
            /// the params overloads use.
            /// </summary>
            public RuntimeFuncDual(string functionName, bool requireJsonEscape, TGarvovexSetAnalysis setAnalysis, string modifiers, TotalModifier totalModifier, IEnumerable<object> args) : this(functionName, requireJsonEscape, setAnalysis, modifiers, totalModifier, args.NotNull().ToArray())
            {

            }

            public RuntimeFuncDual(string functionName, TGarvovexSetAnalysis setAnalysis, string modifiers, TotalModifier totalModifier, params object[] args) : this(functionName, false, setAnalysis, modifiers, totalModifier, args)
            {

            }

            public RuntimeFuncDual(string functionName, TGarvovexSetAnalysis setAnalysis, string modifiers, TotalModifier totalModifier, IEnumerable<object> args) : this(functionName, false, setAnalysis, modifiers, totalModifier, args)
            {

            }

            public RuntimeFuncDual(string functionName, bool requireJsonEscape, TGarvovexSetAnalysis setAnalysis, string modifiers, params object[] args) : this(functionName, requireJsonEscape, setAnalysis, modifiers, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, bool requireJsonEscape, TGarvovexSetAnalysis setAnalysis, string modifiers, IEnumerable<object> args) : this(functionName, requireJsonEscape, setAnalysis, modifiers, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, TGarvovexSetAnalysis setAnalysis, string modifiers, params object[] args) : this(functionName, false, setAnalysis, modifiers, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, TGarvovexSetAnalysis setAnalysis, string modifiers, IEnumerable<object> args) : this(functionName, false, setAnalysis, modifiers, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, bool requireJsonEscape, TGarvovexSetAnalysis setAnalysis, params object[] args) : this(functionName, requireJsonEscape, setAnalysis, (string)null, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, bool requireJsonEscape, TGarvovexSetAnalysis setAnalysis, IEnumerable<object> args) : this(functionName, requireJsonEscape, setAnalysis, (string)null, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, TGarvovexSetAnalysis setAnalysis, params object[] args) : this(functionName, false, setAnalysis, (string)null, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, TGarvovexSetAnalysis setAnalysis, IEnumerable<object> args) : this(functionName, false, setAnalysis, (string)null, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, bool requireJsonEscape, params object[] args) : this(functionName, requireJsonEscape, default(TGarvovexSetAnalysis), (string)null, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, bool requireJsonEscape, IEnumerable<object> args) : this(functionName, requireJsonEscape, default(TGarvovexSetAnalysis), (string)null, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, params object[] args) : this(functionName, false, default(TGarvovexSetAnalysis), (string)null, (TotalModifier)null, args)
            {

            }

            public RuntimeFuncDual(string functionName, IEnumerable<object> args) : this(functionName, false, default(TGarvovexSetAnalysis), (string)null, (TotalModifier)null, args)
            {

            }

            /// <summary>
            /// A formatter given here takes over FuncDual's output completely, and all name,
            /// modifier and argument handling is skipped.
            /// </summary>
            public RuntimeFuncDual(Func<LimitedExpressionWriter, LimitedExpressionWriter> formatter, bool requireJsonEscape = false) : base(formatter, requireJsonEscape)
            {

            }

            #endregion
        }

        /// <summary>
        /// A named field reference with Const precedence, written through the helper's name
        /// quoting.
        /// </summary>
        public class Field : Dual
        {
            #region Constructors

            public Field(string fieldName) : base(precedence: DualPrecedence.Const)
            {
                _fieldName = fieldName;
            }

            #endregion

            #region Properties

            public string FieldName
            {
                get
                {
                    return _fieldName;
                }
            }

            #endregion

            #region Operators

            /// <summary>
            /// Uses the field's PartialIxroRaObjectId as the name; a null field throws here.
            /// </summary>
            public static implicit operator Field(TGarvovexField field)
            {
                return new Field(field.PartialIxroRaObjectId);
            }

            #endregion

            #region Overrides

            protected override LimitedExpressionWriter UncachedAppendTo(LimitedExpressionWriter writer)
            {
                // The name goes through QuoteFieldAndVariableName, so names that need quoting are
                // safe to embed in the expression text.
                return writer.Append(GarvovexHelper.QuoteFieldAndVariableName(_fieldName));
            }

            #endregion

            #region Fields

            private readonly string _fieldName;

            #endregion
        }

        /// <summary>
        /// Works like Field but for variables. The implicit conversion takes PartialIxroRaObjectId
        /// from the variable, so converting a null variable throws at the member access.
        /// </summary>
        public sealed class Variable : Dual
        {
            #region Constructors

            public Variable(string variableName) : base(precedence: DualPrecedence.Const)
            {
                _variableName = variableName;
            }

            #endregion

            #region Operators

            public static implicit operator Variable(TGarvovexVariable variable)
            {
                return new Variable(variable.PartialIxroRaObjectId);
            }

            #endregion

            #region Overrides

            protected override LimitedExpressionWriter UncachedAppendTo(LimitedExpressionWriter writer)
            {
                return writer.Append(GarvovexHelper.QuoteFieldAndVariableName(_variableName));
            }

            #endregion

            #region Fields

            private readonly string _variableName;

            #endregion
        }

        /// <summary>
        /// Because it derives from Field, it can be used wherever a Field is accepted, including in
        /// a RuntimeTotalModifier field list.
        /// </summary>
        private sealed class SystemField : Field
        {
            #region Constructors

            public SystemField(string fieldName) : base(fieldName)
            {

            }

            #endregion

            #region Overrides

            protected override LimitedExpressionWriter UncachedAppendTo(LimitedExpressionWriter writer)
            {
                // Writes the name as is, without the quoting that Field applies.
                return writer.Append(FieldName);
            }

            #endregion
        }

        /// <summary>
        /// A plain value holder, not a Dual, pairing display text with an optional number and
        /// optional extra data.
        /// </summary>
        public class DualValue
        {
            #region Constructors

            public DualValue(string text, string number, Dictionary<string, object> additionalInfo)
            {
                _text = text;
                // The number arrives as a string in the helper's base-2 double format and is
                // decoded once here. A null string leaves Number without a value.
                _number = (number == null) ? default(double?) : GarvovexHelper.ToDoubleFromIxroRaDoubleBase2Format(number);

                // A null or empty dictionary leaves _additionalInfo null, and from then on
                // GetAdditionalInfo throws KeyNotFoundException for any key.
                if(additionalInfo == null || additionalInfo.Count == 0) return;

                // The entries are copied into a new dictionary, so later changes to the caller's
                // dictionary do not show up here.
                _additionalInfo = new Dictionary<string, object>(additionalInfo);
            }

            #endregion

            #region Properties

            public string Text
            {
                get
                {
                    return _text;
                }
            }

            public double? Number
            {
                get
                {
                    return _number;
                }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Reads one extra value as type T. A missing key throws KeyNotFoundException from the
            /// indexer. A JToken is converted with ToObject. Any other value goes through
            /// Convert.ChangeType, so a stored long 5 requested as int returns 5.
            /// </summary>
            public T GetAdditionalInfo<T>(string key)
            {
                if(_additionalInfo == null) throw new KeyNotFoundException();

                var value = _additionalInfo[key];
                var jValue = value as JToken;

                return (jValue != null) ? jValue.ToObject<T>() : (T) Convert.ChangeType(value, typeof(T));
            }

            public IxroRaFieldValue ToIxroRaFieldValue()
            {
                // A number takes priority and keeps the text alongside it. Text alone gives a
                // text-only value, and with neither present the result is null.
                return Number.HasValue ? new IxroRaFieldValue(Number.Value, Text) : (Text == null ? null : new IxroRaFieldValue(Text));
            }

            #endregion

            #region Fields

            private readonly double? _number;

            private readonly string _text;

            private readonly Dictionary<string, object> _additionalInfo;

            #endregion
        }

        public partial class DualValueEx : Dual, DualJsonConverter.IJsonDualValueEx
        {
            #region Constructors

            /// <summary>
            /// Marked as the JSON constructor so Json.NET fills text and number through it. It
            /// decodes the number the same way DualValue does and uses Const precedence.
            /// </summary>
            [JsonConstructor]
            protected DualValueEx(string text, string number) : base(GarvovexExpressionsBase.DualPrecedence.Const, false)
            {
                _text = text;
                _number = (number == null) ? default(double?) : GarvovexHelper.ToDoubleFromIxroRaDoubleBase2Format(number);
            }

            #endregion

            #region Properties

            public override string Text
            {
                get
                {
                    return _text;
                }
            }

            public override double? Number
            {
                get
                {
                    return _number;
                }
            }

            #endregion

            #region Fields

            private readonly double? _number;

            private readonly string _text;

            #endregion
        }

        /// <summary>
        /// Adds typed extra data, which Json.NET deserializes straight into T through this
        /// constructor instead of into a dictionary.
        /// </summary>
        public class DualValue<T> : DualValueEx
        {
            #region Constructors

            [JsonConstructor]
            protected DualValue(string text, string number, T additionalInfo) : base(text, number)
            {
                _additionalInfo = additionalInfo;
            }

            #endregion

            #region Properties

            public T AdditionalInfo
            {
                get
                {
                    return _additionalInfo;
                }
            }

            #endregion

            #region Fields

            private readonly T _additionalInfo;

            #endregion
        }

        /// <summary>
        /// Writing is fully delegated to the supplied function.
        /// </summary>
        public abstract class DualJson<T> : MathDual where T : class
        {
            #region Constructors

            protected DualJson(Func<LimitedExpressionWriter, LimitedExpressionWriter> wrappedAppendTo, DualPrecedence precedence, bool requireJsonEscape) : base(precedence, requireJsonEscape)
            {
                // Rejecting null here means UncachedAppendTo never calls a missing delegate.
                if(wrappedAppendTo == null) throw new ArgumentNullException("wrappedAppendTo");
                _wrappedAppendTo = wrappedAppendTo;
            }

            #endregion

            #region Implementation

            protected sealed override LimitedExpressionWriter UncachedAppendTo(LimitedExpressionWriter writer)
            {
                return _wrappedAppendTo(writer);
            }

            #endregion

            #region Fields

            private readonly Func<LimitedExpressionWriter, LimitedExpressionWriter> _wrappedAppendTo;

            #endregion
        }

        private sealed partial class RuntimeDualJson<T> : DualJson<T> where T : class
        {
            #region Constructors

            public RuntimeDualJson(Func<LimitedExpressionWriter, LimitedExpressionWriter> wrappedAppendTo, DualPrecedence precedence, bool requireJsonEscape) : base(wrappedAppendTo, precedence, requireJsonEscape)
            {

            }

            #endregion
        }

        /// <summary>
        /// The base for total modifiers. FuncDual writes a RuntimeTotalModifier through its
        /// AppendTo and writes any other subclass through string formatting.
        /// </summary>
        public abstract class TotalModifier
        {
            #region Constructors

            protected TotalModifier()
            {
                
            }

            #endregion
        }

        /// <summary>
        /// Holds the field list that follows TOTAL in a function call.
        /// </summary>
        private class RuntimeTotalModifier : TotalModifier, IAppendableToLimitedExpressionWriter
        {
            #region Constructors

            public RuntimeTotalModifier(Field[] fields)
            {
                _fields = fields;
            }

            #endregion

            #region Overrides

            /// <summary>
            /// Renders into a new, separate writer, so the result does not depend on any call in
            /// progress.
            /// </summary>
            public override string ToString()
            {
                return AppendTo(new LimitedExpressionWriter()).ToString();
            }

            #endregion

            #region Implementation of IAppendableToLimitedExpressionWriter

            /// <summary>
            /// Writes "TOTAL", then the fields in angle brackets separated by commas, each with
            /// parameter precedence. Fields [A, B] give "TOTAL&lt;A,B&gt;" with each name quoted as
            /// Field quotes it. A null or empty list gives "TOTAL" alone.
            /// </summary>
            public LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer)
            {
                var result = writer.Append("TOTAL");

                if (_fields == null || _fields.Length == 0) return result;

                result = ((IDual)_fields[0]).AppendTo(result.Append("<"), DualPrecedence.ParameterOrExternalFormula);
                
                return _fields.Skip(1).Cast<IDual>().Aggregate(result, (sb, field) => field.AppendTo(sb.Append(","), DualPrecedence.ParameterOrExternalFormula)).Append(">");
            }

            #endregion

            #region Fields

            private readonly Field[] _fields;

            #endregion
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Wraps an existing resolver and attaches a converter to the contract of every type
        /// assignable to Dual, so those objects are serialized through the context instead of by
        /// reflection.
        /// </summary>
        private class ToJsonDualContractResolver : DefaultContractResolver
        {
            #region Constructors

            public ToJsonDualContractResolver(IContractResolver existingContractResolver, Context context)
            {
                _existingContractResolver = existingContractResolver;
                _converter = new Converter(context);
            }

            #endregion

            #region Implementation

            protected override JsonContract CreateContract(Type objectType)
            {
                // When an existing resolver is given, its contract is reused and the converter is
                // set on that same contract object.
                var result = ((_existingContractResolver != null) ? _existingContractResolver.ResolveContract(objectType) : base.CreateContract(objectType));

                if (objectType.IsAssignableTo<Dual>()) result.Converter = _converter;

                return result;
            }

            #endregion

            #region Properties

            /// <summary>
            /// This is the converter's live dictionary. It is complete only after serialization
            /// through this resolver has finished.
            /// </summary>
            public ConcurrentDictionary<string, IDual> FoundSubExpressions
            {
                get
                {
                    return _converter.Expressions;
                }
            }

            #endregion

            #region Nested Types

            private class Converter : JsonConverter
            {
                #region Constructors

                public Converter(Context context)
                {
                    _context = context;
                }

                #endregion

                #region Implementation

                /// <summary>
                /// Converts the Dual through the context's ToJson and stores the result under a new
                /// key. Only that key string is written into the JSON, so the output holds
                /// placeholders that are resolved through FoundSubExpressions.
                /// </summary>
                public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
                {
                    var result = _context.ToJson((Dual)value);
                    // The "D" format gives 32 hex digits in hyphenated groups, and it is
                    // lowercased so keys have one consistent form.
                    var key = Guid.NewGuid().ToString("D").ToLowerInvariant();

                    _expressions[key] = result;
                    
                    serializer.Serialize(writer, key);
                }

                public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                {
                    throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
                }

                /// <summary>
                /// Returning false makes Json.NET skip this converter when reading, so ReadJson is
                /// never reached.
                /// </summary>
                public override bool CanRead
                {
                    get
                    {
                        return false;
                    }
                }

                public override bool CanWrite
                {
                    get
                    {
                        return true;
                    }
                }

                public override bool CanConvert(Type objectType)
                {
                    return objectType.IsAssignableTo<Dual>();
                }

                public ConcurrentDictionary<string, IDual> Expressions
                {
                    get
                    {
                        return _expressions;
                    }
                }

                #endregion

                #region Fields

                private readonly Context _context;

                /// <summary>
                /// A concurrent dictionary shared by every write made through this resolver, keyed
                /// by the GUID strings emitted in the JSON.
                /// </summary>
                private readonly ConcurrentDictionary<string, IDual> _expressions = new ConcurrentDictionary<string, IDual>();

                #endregion
            }

            #endregion

            #region Fields

            private readonly IContractResolver _existingContractResolver;

            private readonly Converter _converter;

            #endregion
        }

        #endregion
    }
}
