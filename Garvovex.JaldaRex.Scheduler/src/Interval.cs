/*
 * Models a non-empty range between two comparable bounds, each of which may be open or closed.
 * Instances come only from Create, which normalises the result: start below end gives an Interval,
 * equal closed bounds give a SingletonInterval, and anything else gives the shared EmptyInterval.
 * Map, the Trim methods and Intersect build their results through Create, so a range that
 * collapses comes back as one of those other kinds.
 */
using System;

namespace Garvovex.JaldaRex.Scheduler
{
    public class Interval<T> : IInterval<T> where T: IComparable
    {
        private Interval(T start, T end, bool lowerInclusive = true, bool upperInclusive = true)
        {
            if (start.CompareTo(end) > 0)
                throw new ArgumentException("Start must ne less or equals than End");

            Start = start;
            End = end;
            LowerInclusive = lowerInclusive;
            UpperInclusive = upperInclusive;
        }

        public bool LowerInclusive { get; private set; }

        public bool UpperInclusive { get; private set; }


        public T Start { get; private set; }

        public T End { get; private set; }

        /// <summary>
        /// The function is applied to both bounds. If it reverses their order, e.g. x =&gt; -x on
        /// [1,2] gives Create(-1,-2), the result is empty.
        /// </summary>
        public IInterval<S> Map<S>(Func<T, S> func) where S : IComparable
        {
            return Interval<S>.Create(func(Start), func(End), LowerInclusive, UpperInclusive);
        }

        public bool IsEmpty { get { return false; } }
        /// <summary>
        /// A point strictly between the bounds is inside. A point equal to a bound is inside only
        /// when that side is inclusive, e.g. 1 is in [1,5) but 5 is not.
        /// </summary>
        public bool Contains(T point)
        {
            if (Start.CompareTo(point) < 0 && point.CompareTo(End) < 0)
                return true;
            if (LowerInclusive)
            {
                if (Start.CompareTo(point) == 0)
                    return true;
            }

            if (UpperInclusive)
            {
                if (End.CompareTo(point) == 0)
                    return true;
            }

            return false;
        }

        public bool Contains(IInterval<T> other)
        {
            /*  othr start
            /   this start
	        /       othr end
	        /       this end	ok
            -----------------------
            S-------------E
            OO
            * * * * * */
            if (Start.CompareTo(other.Start) <= 0 && other.End.CompareTo(End) <= 0)
            {
                // The bounds alone fit here. At a shared endpoint, the other must not include a
                // point this one excludes, e.g. [1,5) does not contain [1,5], but (1,5) contains
                // [2,5).
                if (Start.CompareTo(other.Start) == 0)
                {
                    if (other.LowerInclusive && !LowerInclusive)
                        return false;
                }

                if (End.CompareTo(other.End) == 0)
                {

                    if (other.UpperInclusive && !UpperInclusive)
                        return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// The checks run in order: the other ends before this starts, ends exactly at this start,
        /// starts after this ends, or starts exactly at this end. Touching bounds overlap only when
        /// both sides include the shared point, so [1,3] and [3,5] overlap but [1,3) and [3,5] do
        /// not.
        /// </summary>
        public bool Overlap(IInterval<T> other)
        {
            if (other.IsEmpty)
                return false;

            /*
            othr start
                         othr end	this start
                         this end	ok
            -----------------------
            S-------------E
            OO
            * * * * * */
            if (other.End.CompareTo(Start) < 0)
                return false;

            /*
            othr start
            othr end	this start
                        this end	special
            -----------------------
            S-------------E
            OO
            * * * * * */
            if (other.End.CompareTo(Start) == 0)
                return other.UpperInclusive && LowerInclusive;

            /*
            othr start
                        this start
            othr end	this end	ok
            -----------------------
            S-------------E
                        OO
            * * * * * */
            if (other.Start.CompareTo(End) > 0)
                return false;

            /*
                        this start
            othr start
            othr end	this end	special
            -----------------------
            S-------------E
                        OO
            * * * * * */
            if (other.Start.CompareTo(End) == 0)
                return other.LowerInclusive && UpperInclusive;

            return true;
        }

        /// <summary>
        /// The result spans the later start and the earlier end. Each bound is inclusive only if
        /// both intervals contain it, e.g. [1,5] with (3,8] gives (3,5], and [1,3] with [3,5] gives
        /// the singleton 3.
        /// </summary>
        public IInterval<T> Intersect(IInterval<T> other)
        {
            if (!Overlap(other))
                return EmptyInterval<T>.Instance;

            var newStart = Max(Start, other.Start);
            var newEnd = Min(End, other.End);
            return Create(newStart, newEnd,
                          Contains(newStart) && other.Contains(newStart),
                          Contains(newEnd) && other.Contains(newEnd));
        }
        

        /// <summary>
        /// Min means trimming can only pull the end inward. An end moved below Start, e.g. [0,10]
        /// with x =&gt; x - 12, makes Create return the empty interval.
        /// </summary>
        public IInterval<T> TrimEnd(Func<T, T> trimFunc)
        {
            var p = Min(End, trimFunc(End));
            return Interval<T>.Create(Start, p, LowerInclusive, UpperInclusive);
        }

        /// <summary>
        /// Mirrors TrimEnd: Max lets the start move only upward.
        /// </summary>
        public IInterval<T> TrimStart(Func<T, T> trimFunc)
        {
            var p = Max(Start, trimFunc(Start));
            return Interval<T>.Create(p, End, LowerInclusive, UpperInclusive);
        }

        /// <summary>
        /// Equal bounds give a SingletonInterval only when both sides are inclusive, so
        /// Create(3,3,true,false) returns the empty interval, as does a start above the end.
        /// </summary>
        public static IInterval<T> Create(T start, T end, bool lowerInclusive = true, bool upperInclusive = true)
        {
            /*
            S-------------E     OOK */
            if (start.CompareTo(end) < 0)
                return new Interval<T>(start, end, lowerInclusive, upperInclusive);

            /*
            SE
            O*        Impossible
            OK       if start==end, singleton intrerval */
            if (start.CompareTo(end) == 0)
            {
                if (lowerInclusive && upperInclusive)
                    return new SingletonInterval<T>(start);
            }

            /*
            EO       Impossible
            SO       Impossible
            */

            return EmptyInterval<T>.Instance;
        }

        private T Min(T a, T b)
        {
            if (a.CompareTo(b) < 0)
                    return a;
            return b;
        }

        private T Max(T a, T b)
        {
            if (a.CompareTo(b) < 0)
                return b;
            return a;
        }

    }
}
