namespace Garvovex.Collections
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Provides type-safe implementation of the <see cref="IEqualityComparer{T}"/> generic interface that compares objects by references.
	/// </summary>
	/// <typeparam name="T">
	/// The type of objects to compare.
	/// </typeparam>
	public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T>, IEqualityComparer
		where T : class
	{
        /// <summary>
        /// One shared instance per T; the comparer has no state, so sharing it is enough.
        /// </summary>
        private static readonly ReferenceEqualityComparer<T> DefaultField = new ReferenceEqualityComparer<T>();

        /// <summary>
        /// Gets default <see cref="ReferenceEqualityComparer"/> instance.
        /// </summary>
        public static ReferenceEqualityComparer<T> Default => DefaultField;

        /// <summary>
        /// Returns a hash code for the specified object.
        /// For object the hash code is determined using the hash code provided by <see cref="RuntimeHelpers.GetHashCode"/>.
        /// </summary>
        public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);

        /// <summary>
        /// Determines whether the specified objects are equal by references.
        /// </summary>
        public bool Equals(T x, T y) => ReferenceEquals(x, y);

        /// <summary>
        /// The non-generic members use the same reference semantics so both interfaces give the
        /// same results for the same objects.
        /// </summary>
        bool IEqualityComparer.Equals(object x, object y) => ReferenceEquals(x, y);
        int IEqualityComparer.GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }

    /// <summary>
    /// Provides a default <see cref="ReferenceEqualityComparer{T}"/> instance that compares references of any objects.
    /// </summary>
    public static class ReferenceEqualityComparer
    {
        /// <summary>
        /// Gets default <see cref="ReferenceEqualityComparer{Object}"/> instance.
        /// </summary>
        public static ReferenceEqualityComparer<object> Default => DefaultField;

        private static readonly ReferenceEqualityComparer<object> DefaultField = new ReferenceEqualityComparer<object>();
    }
}
