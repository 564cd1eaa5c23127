/*
 * Declares a generic interval over comparable values with per-end inclusiveness and an empty flag,
 * plus containment, overlap and intersection tests, mapping to another type, and end-trimming by a
 * caller-supplied function.
 */
using System;

namespace Garvovex.JaldaRex.Scheduler
{
	public interface IInterval<T> where T : IComparable
	{
		bool LowerInclusive { get; }
		bool UpperInclusive { get; }
		T Start { get; }
		T End { get; }
		bool IsEmpty { get; }
		IInterval<S> Map<S>(Func<T, S> func) where S : IComparable;
		bool Contains(T point);
		bool Contains(IInterval<T> other);
		bool Overlap(IInterval<T> other);
		IInterval<T> Intersect(IInterval<T> other);
		IInterval<T> TrimEnd(Func<T, T> trimFunc);
		IInterval<T> TrimStart(Func<T, T> trimFunc);
	}
}
