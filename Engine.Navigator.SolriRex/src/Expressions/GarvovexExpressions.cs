/*
 * Reads "dual" JSON values by temporarily swapping the serializer's contract resolver. On the
 * first `ReadJson` call, a `ContractResolver<T>` for the requested type wraps the current resolver
 * and is installed. `ReadJson` then calls itself, deserializes into the resolved value type, and
 * restores the previous resolver. The resolver uses default contracts for `IJsonDual` types and
 * forwards every other type to the wrapped resolver, so existing settings still apply there.
 * `CanConvert` returns false, so the converter works only where it is attached explicitly; writing
 * is unsupported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using NodaTime;
using System.Runtime.CompilerServices;


namespace Engine.Navigator.SolriRex.Expressions
{
    public partial class GarvovexExpressions : GarvovexExpressionsBase
    {
        protected partial class DualJsonConverter : JsonConverter
        {
            private abstract class ContractResolver : DefaultContractResolver
            {
                private readonly IContractResolver _contractResolver;
                /// <summary>
                /// Only `IJsonDual` types get default contracts here; all other types keep the
                /// behaviour of the wrapped resolver.
                /// </summary>
                public override JsonContract ResolveContract(Type type)
                {
                    return type.IsAssignableTo<IJsonDual>() ? base.ResolveContract(type) : _contractResolver.ResolveContract(type);
                }

                /// <summary>
                /// For value types no contract converter is resolved, so deserializing into them
                /// does not re-enter this converter's `ReadJson`.
                /// </summary>
                protected override JsonConverter ResolveContractConverter(Type objectType)
                {
                    return objectType.IsAssignableTo<IJsonDualValueEx>() ? null : base.ResolveContractConverter(objectType);
                }

                public abstract Type DualType { get; }
                public abstract Type DualValueExType { get; }


                /// <summary>
                /// Finds the dual type and its value type among nested types reached from
                /// `contractDualType`, and fills both out parameters.
                /// </summary>
                protected static void Initialize(Type contractDualType, out Type dualType, out Type dualValueExType)
                {
                    // The lambda steps to the base type and yields null once the base is `object`.
                    var interfaces = contractDualType.Y(t => t.BaseType == typeof(object) ? null : t.BaseType.NotNull()).ToArray();
                    var declaringTypeInterfaces = interfaces.Y(t => t.ReflectedType.NotNull()).ToArray();
                    var nestedTypes = declaringTypeInterfaces.Y(t => t.GetNestedTypes()).ToArray();
                    // Keeps only nested types that are `IJsonDual`; these are the candidates for
                    // both results.
                    var dualValueTypes = nestedTypes.Where(t => t.IsAssignableTo<IJsonDual>()).ToArray();
                    // For a closed generic contract type, an open candidate whose declaring type
                    // matches that of the contract's definition and has the same arity is closed
                    // over the contract's arguments; for example, with contract `X<string>`, a
                    // one-parameter sibling `V<>` becomes `V<string>`.
                    if (contractDualType.IsGenericType && !contractDualType.IsGenericTypeDefinition)
                    {
                        var args = contractDualType.GetGenericArguments();
                        var dt = contractDualType.GetGenericTypeDefinition().DeclaringType;

                        dualValueTypes = dualValueTypes.Select(t =>
                        {
                            if (!t.IsGenericTypeDefinition)
                                return t;
                            var declaringType = t.DeclaringType;
                            if (declaringType != dt)
                                return t;
                            var arguments = t.GetGenericArguments();
                            if (arguments.Length != args.Length)
                                return t;

                            return t.MakeGenericType(args);
                        }).ToArray();
                    }

                    // Pairs each distinct candidate with the interfaces it declares itself, i.e.
                    // those its base type does not already implement.
                    var genericDualTypes =
                        dualValueTypes
                        .Distinct()
                        .Select(t => new {t, interfaces = t.GetInterfaces().Except(t.BaseType.NotNull().SelectMany(tb => tb.GetInterfaces())).ToArray()})
                        .ToArray();

                    // The dual type is the first candidate the contract type derives from that
                    // directly implements `IJsonDual`; `First` throws if there is none.
                    var match = genericDualTypes.First(
                        o => o.t.IsAssignableFrom(contractDualType) && o.interfaces.Contains(typeof(IJsonDual)) );

                    dualType = match.t;

                    // Copied to a local because a lambda cannot capture an out parameter.
                    var localDualType = dualType;

                    // The value type is the first candidate derived from the dual type that
                    // directly implements `IJsonDualValueEx`.
                    dualValueExType = genericDualTypes.First(
                        o => localDualType.IsAssignableFrom(o.t) && o.interfaces.Contains(typeof(IJsonDualValueEx))).t;

                    
                }

                protected ContractResolver(IContractResolver contractResolver)
                {
                    _contractResolver = contractResolver;
                }
            }

            private class ContractResolver<TDual> : ContractResolver where TDual: IJsonDual
            {
                /// <summary>
                /// Runs the reflection once per closed `TDual` and caches both types in static
                /// fields; if `Initialize` throws, each later use of that closed type fails with
                /// `TypeInitializationException`.
                /// </summary>
                static ContractResolver()
                {
                    Initialize(typeof(TDual), out _dualType, out _dualValueExType);
                }

                public ContractResolver(IContractResolver contractResolver) : base(contractResolver)
                {
                }


                public override Type DualType => _dualType;
                private static readonly Type _dualValueExType;
                public override Type DualValueExType => _dualValueExType;

                private static readonly Type _dualType;
            }

            /// <summary>
            /// Text and optional numeric form of a dual value.
            /// </summary>
            public interface IJsonDualValueEx
            {
                string Text { get; }
                double? Number { get; }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                // Second pass: the swapped-in resolver is present, so its resolved types are
                // known.
                if (serializer.ContractResolver is ContractResolver contractResolver)
                {
                    // A requested type already derived from the value type is read as itself;
                    // otherwise the value type is read instead.
                    var result = objectType.IsAssignableTo(contractResolver.DualValueExType) 
                        ? serializer.Deserialize(reader, objectType) 
                        : serializer.Deserialize(reader, contractResolver.DualValueExType);
                    return result;
                }
                // The resolver is set on the serializer only for this call and the previous one
                // is put back afterwards.
                var contractType = typeof(ContractResolver<>).MakeGenericType(objectType);
                var previousResolver = serializer.ContractResolver;
                var resolver = (ContractResolver)Activator.CreateInstance(contractType, previousResolver);
                serializer.ContractResolver = resolver;
                try
                {
                    // The recursive call finds a `ContractResolver` and takes the branch above.
                    return ReadJson(reader, objectType, existingValue, serializer);
                }
                finally
                {
                    serializer.ContractResolver = previousResolver;
                }
            }



            public override bool CanConvert(Type objectType)
            {
                return false;            
            }

            public override bool CanWrite => false;
        }

        protected struct JsonCharMap
        {
            public string DotNetChar;
            public string QvCharString;
            public string JsonCharString;
        }


        public GarvovexExpressions()
        {
        }
    }
}
