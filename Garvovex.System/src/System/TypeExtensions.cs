using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System
{
	public static class TypeExtensions
	{
		/// <summary>
		/// Per-type cache of the lazily computed checks used by IsPossibleClosureType and
		/// IsFullStructType.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, TypeInfo> _typeInfos = new ConcurrentDictionary<Type, TypeInfo>();

		/// <summary>
		///     Find the CoClass for coClassInterface
		/// </summary>
		/// <param name="coClassInterface">
		///     An Interface Type which is marked as CoClass of another type.
		///     e.g IEnumFilters
		/// </param>
		/// <returns>
		///     The concrete type of the COM object which is marked as the coClassInterface CoClass.
		///     e.g EnumFilters
		/// </returns>
		public static Type GetCoClassType(this Type coClassInterface)
		{
			object[] attributes = coClassInterface.GetCustomAttributes(typeof(CoClassAttribute), true);
			if (attributes.Length == 0)
			{
				// Null when the interface has no CoClass attribute, including inherited ones.
				return null;
			}

			return attributes
				.OfType<CoClassAttribute>()
				.Select(attr => attr.CoClass)
				.FirstOrDefault();
		}

		/// <summary>
		///     Checks if type is generic subclass of c.
		/// </summary>
		/// <param name="this">The type.</param>
		/// <param name="c">The generic type definition.</param>
		/// <returns>
		///     Returns true if type is assignable type to you c.
		///     Example: typeof(List&lt;string&gt;).IsGenericSubclassOf(typeof(IEnumerable&lt;&gt;)); // True.
		///     typeof(List&lt;string&gt;).IsGenericSubclassOf(typeof(ISet&lt;&gt;)); // False.
		///     typeof(List&lt;string&gt;).IsGenericSubclassOf(typeof(IEnumerable&lt;string&gt;)); // True.
		///     typeof(List&lt;string&gt;).IsGenericSubclassOf(typeof(ISet&lt;int&gt;)); // False.
		/// </returns>
		public static bool IsGenericSubclassOf(this Type @this, Type c)
		{
			// Open definitions are matched against the generic definitions of the bases and
			// interfaces. Anything else uses plain assignability.
			if (c.IsGenericTypeDefinition)
			{
				return @this.GetAllBaseAndGenericTypes().Contains(c);
			}

			return c.IsAssignableFrom(@this);
		}

		/// <summary>
		///     Return all base types, interfaces and their generic type definitions of a type.
		/// </summary>
		/// <param name="this"></param>
		/// <returns></returns>
		public static IEnumerable<Type> GetAllBaseAndGenericTypes(this Type @this)
		{
			return GetAllBaseAndGenericTypes(@this, new HashSet<Type>());
		}

		public static bool IsPartialGenericTypeDefinition(this Type @this)
		{
			// Also true for types that are only partly open, e.g. a closed type built with an open
			// parameter.
			return @this.IsGenericTypeDefinition || @this.ContainsGenericParameters;
		}

		/// <summary>
		///     Return an array of the closed type argument of a generic type.
		/// </summary>
		/// <param name="this">The type.</param>
		/// <param name="genericTypeDefinition">The generic type definition</param>
		/// <returns>
		///     An array containing the closed type argument.
		///     Example:
		///     typeof(List&lt;string&gt;).GetGenericArguments(typeof(IEnumerable&lt;&gt;)); // [string] (Length = 1).
		///     typeof(Dictionary&lt;string,int&gt;).GetGenericArguments(typeof(IDictionary&lt;,&gt;)); // [string,int]
		///     (Length = 2).
		///     typeof(Dictionary&lt;string,int&gt;).GetGenericArguments(typeof(ISet&lt;&gt;)); // [null]
		///     (Length = 1).
		/// </returns>
		public static Type[] GetGenericArguments(this Type @this, Type genericTypeDefinition)
		{
			if (genericTypeDefinition == null)
				throw new ArgumentNullException(nameof(genericTypeDefinition));

			if (!genericTypeDefinition.IsGenericTypeDefinition)
				throw new ArgumentException("genericTypeDefinition must be a generic type definition", nameof(genericTypeDefinition));

			Type match = @this
				.ToEnumerable() // Handle argument being pure generic
				.Union(@this.GetAllBaseAndGenericTypes())
				.FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == genericTypeDefinition);
			// Nothing matched, so this returns nulls sized to the definition's arity, e.g. two for
			// IDictionary<,>.
			if (match == null)
				return new Type[genericTypeDefinition.GetGenericArguments().Length];

			return match.GenericTypeArguments;
		}

		public static Type GetClosedTypeOf(this Type @this, Type genericTypeDefinition)
		{
			if (genericTypeDefinition == null)
				throw new ArgumentNullException(nameof(genericTypeDefinition));

			if (!genericTypeDefinition.IsGenericTypeDefinition)
				throw new ArgumentException("genericTypeDefinition must be a generic type definition", nameof(genericTypeDefinition));

			Type match = @this
				.ToEnumerable() // Handle argument being pure generic
				.Union(@this.GetAllBaseAndGenericTypes())
				.FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == genericTypeDefinition);
			// Null when nothing matches.
			return match;
		}

		public static Type GetBaseClosedTypeOf(this Type @this, Type genericTypeDefinition)
		{
			if (genericTypeDefinition == null)
				throw new ArgumentNullException(nameof(genericTypeDefinition));

			if (!genericTypeDefinition.IsGenericTypeDefinition)
				throw new ArgumentException("genericTypeDefinition must be a generic type definition", nameof(genericTypeDefinition));

			// Unlike GetClosedTypeOf, the type itself is never a candidate.
			Type match = @this
				.GetAllBaseAndGenericTypes()
				.FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == genericTypeDefinition);
			return match;
		}

		public static bool IsReplacebleWith(this Type @this, Type otherType)
		{
			if (!@this.IsGenericParameter)
				return false;

			if ((@this.GenericParameterAttributes & GenericParameterAttributes.ReferenceTypeConstraint) != 0)
				if (otherType.IsValueType)
					return false;

			if ((@this.GenericParameterAttributes & GenericParameterAttributes.NotNullableValueTypeConstraint) != 0)
				if (!otherType.IsValueType || (otherType.IsGenericType && otherType.GetGenericTypeDefinition() == typeof(Nullable<>)))
					return false;

			if ((@this.GenericParameterAttributes & GenericParameterAttributes.DefaultConstructorConstraint) != 0)
				if (!otherType.IsValueType && otherType.GetConstructor(Type.EmptyTypes) == null)
					return false;

			// A parameter constrained by another generic parameter is judged by the first such
			// parameter alone.
			Type[] left = @this.GetAllBaseAndGenericTypes().Where(t => t != typeof(object)).ToArray();
			Type innerGenericParam = left.FirstOrDefault(t => t.IsGenericParameter);
			if (innerGenericParam != null)
				return innerGenericParam.IsReplacebleWith(otherType);

			Type[] right = otherType
				.ToEnumerable()
				.Union(otherType.GetAllBaseAndGenericTypes())
				.Where(t => t != typeof(object))
				.ToArray();
			// Passes only when every non-object type of the parameter's hierarchy also appears in
			// the candidate's hierarchy.
			if (!left.Intersect(right).SequenceEqual(left))
				return false;

			return true;
		}

		/// <summary>
		///     Checks if <paramref name="this" /> is assignable to type <typeparamref name="T"/>.
		/// </summary>
		/// <param name="this">The type to check whether or not it is assignable.</param>
		/// <typeparam name="T">The type to check whether or not <paramref name="this"/> is assignable to.</typeparam>
		/// <returns><c>true</c> if <paramref name="this"/> is assignable to type <typeparamref name="T"/>; <c>false</c> otherwise.</returns>
		/// <exception cref="ArgumentNullException">The type <paramref name="this"/> is null.</exception>
		public static bool IsAssignableTo<T>(this Type @this)
		{
			if (@this == null)
				throw new ArgumentNullException(nameof(@this));

			return typeof(T).IsAssignableFrom(@this);
		}

		public static bool IsAssignableTo(this Type @this, Type otherType)
		{
			if (@this == null)
				throw new ArgumentNullException(nameof(@this));

			if (otherType == null)
				throw new ArgumentNullException(nameof(otherType));

			return otherType.IsAssignableFrom(@this);
		}

		private static readonly ConcurrentDictionary<Tuple<Type, Type>, bool> IsAssignableImplicitlyFrom = new ConcurrentDictionary<Tuple<Type, Type>, bool>();

		public static bool IsAssignableFrom(this Type @this, Type c, bool considerImplicitOperators)
		{
			if (@this.IsAssignableFrom(c))
				return true;

			if (!considerImplicitOperators)
				return false;

			// The cache is keyed by (target, source) and is only consulted after plain
			// assignability has failed.
			return IsAssignableImplicitlyFrom.GetOrAdd(Tuple.Create(@this, c), key =>
			{
				try
				{
					var testParam = Expression.Parameter(c, "test");
					// Throws when no conversion exists, which the catch turns into false.
					var testCast = Expression.Convert(testParam, @this);
					// A null Method means a built-in conversion with no user-defined operator.
					return testCast.Method == null ||
						testCast.Method.Name == "op_Implicit";
				}
				catch
				{
					return false;
				}
			});
		}

		public static bool IsPossibleClosureType(this Type @this)
		{
			// Calculate ones time.
			return _typeInfos.GetOrAdd(@this, key => new TypeInfo(key)).IsPossibleClosureType;
		}

		public static bool IsFullStructType(this Type @this)
		{
			// Calculate ones time.
			return _typeInfos.GetOrAdd(@this, key => new TypeInfo(key)).IsFullStructType;
		}

		/// <summary>
		///     Save type information for fast processing.
		/// </summary>
		[SuppressMessage("ReSharper", "ArrangeModifiersOrder")]
		private class TypeInfo
		{
			private readonly Type _type;
			private bool? _isPossibleClosureType;
			private bool? _isFullStructType;

			public TypeInfo(Type type)
			{
				_type = type;
			}

			private bool GetIsPossibleClosureType()
			{
				// A compiler-generated closure class is nested, sealed, not visible, derives
				// directly from object, has one parameterless constructor, no properties, and only
				// public instance fields, at least one of them.
				if (_type.IsSealed == false || _type.IsVisible || _type.IsNested == false || _type.IsClass == false)
					return false;

				if (_type.BaseType != typeof(object))
					return false;

				ConstructorInfo[] cs = _type.GetConstructors();
				if (cs.Length != 1 || cs[0].GetParameters().Length != 0 || _type.GetProperties().Length != 0)
					return false;

				FieldInfo[] fs = _type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
				if (fs.Any(f => f.IsStatic || f.IsPublic == false) || fs.Length == 0)
					return false;

				if (_type.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length == 0)
					return false;

				return true;
			}

			private bool GetIsFullStructType()
			{
				// These are treated as leaves that count as pure value structure.
				if(_type == typeof(string) || _type == typeof(ValueType) || _type == typeof(Enum) || _type.IsPrimitive)
					return true;

				if(_type.IsInterface)
					return false;

				if(_type.IsArray)
					return _type.GetElementType().IsFullStructType();

				if(_type.IsValueType)
					return _type.GetFields(BindingFlags.Public | BindingFlags.Instance).AsParallel().All(f => f.FieldType.IsFullStructType());

				return false;
			}

			public bool IsPossibleClosureType
			{
				// Computed on first read. Under concurrent reads it may be computed twice with the
				// same result.
				get { return _isPossibleClosureType ?? (_isPossibleClosureType = GetIsPossibleClosureType()).Value; }
			}

			public bool IsFullStructType
			{
				get { return _isFullStructType ?? (_isFullStructType = GetIsFullStructType()).Value; }
			}
		}

		/// <summary>
		/// Walks base classes, then interfaces, then the generic type definitions of those closed
		/// types and their own hierarchies. The except set stops types already yielded from being
		/// returned or walked again.
		/// </summary>
		private static IEnumerable<Type> GetAllBaseAndGenericTypes(this Type @this, HashSet<Type> except)
		{
			if (@this == null)
				yield break;

			Type[] interfaces = null;
			var set = new HashSet<Type>();
			if (@this.IsGenericParameter)
			{
				// Only constraints that are themselves generic parameters are taken here. Class
				// and interface constraints come through BaseType and GetInterfaces.
				interfaces = @this.GetGenericParameterConstraints().Where(t => t.IsGenericParameter).ToArray();
				set.UnionWith(interfaces);
				foreach (Type iter in interfaces)
				{
					if (except.Contains(iter))
						continue;

					yield return iter;
				}
			}

			Type bt = @this.BaseType;
			while (bt != null)
			{
				if (except.Contains(bt))
					break;

				// Skips a base type that was already yielded as a constraint.
				if (set.Contains(bt))
				{
					bt = bt.BaseType;
					continue;
				}

				set.Add(bt);

				yield return bt;

				bt = bt.BaseType;
			}

			Type[] bis = @this.GetInterfaces().Except(except).ToArray();
			foreach (Type iter in bis)
				yield return iter;

			// A new set is built so the caller's set is never changed. Later recursion skips
			// everything yielded so far.
			except = new HashSet<Type>(except.Union(set).Union(bis));
			foreach (
				Type iter in
				set.Concat(bis)
					.Where(t => t.IsGenericType)
					.Select(t => t.GetGenericTypeDefinition())
					.Except(except)
					.SelectMany(gtd => gtd.ToEnumerable().Concat(gtd.GetAllBaseAndGenericTypes(except)))
					.Except(except)
					.Distinct())
			{
				yield return iter;
			}
		}
	}
}
