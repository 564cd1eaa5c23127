/*
 * Static helpers that create delegates and Lazy<T> instances through generic type inference,
 * passing every argument unchanged to the matching constructor.
 */
using System;
using System.Threading;

public static class New
{
	public static Func<T> Func<T>(Func<T> target) => target;

	public static Lazy<T> Lazy<T>(Func<T> valueFactory) => new Lazy<T>(valueFactory);

	public static Lazy<T> Lazy<T>(Func<T> valueFactory, LazyThreadSafetyMode mode) => new Lazy<T>(valueFactory, mode);

	public static Lazy<T> Lazy<T>(Func<T> valueFactory, bool isThreadSafe) => new Lazy<T>(valueFactory, isThreadSafe);
}
