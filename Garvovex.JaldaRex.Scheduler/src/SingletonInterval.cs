/*
 * Models an interval holding exactly one point, closed at both ends. It is built by
 * Interval.Create for equal closed bounds or by mapping another singleton. Operations that would
 * drop the point return the shared EmptyInterval.
 */
using System;

namespace Garvovex.JaldaRex.Scheduler
{
    public class SingletonInterval<T> : IInterval<T> where T : IComparable
    {
        private readonly T _value;
        internal SingletonInterval(T value)
        {
            _value = value;
        }


        public bool LowerInclusive
        {
            get { return true; }
        }
        public bool UpperInclusive
        {
            get { return true; }
        }

        public T Start { get { return _value; } }
        public T End { get { return _value; } }


        public bool IsEmpty { get { return false; } }

        /// <summary>
        /// Unlike Interval.Map, this skips Create, so the result is always a singleton whatever the
        /// function returns.
        /// </summary>
        public IInterval<S> Map<S>(Func<T, S> func) where S : IComparable
        {
            return new SingletonInterval<S>(func(_value));
        }

        public bool Contains(T point)
        {
            return point.CompareTo(_value) == 0;
        }

        /// <summary>
        /// Only an interval whose start and end both equal the point is contained; the other's
        /// inclusivity flags are not checked.
        /// </summary>
        public bool Contains(IInterval<T> other)
        {
            if (other.IsEmpty)
                return false;

            var start = other.Start;
            if (start.CompareTo(_value) == 0)
                return other.End.CompareTo(_value) == 0;
                
                return false;
        }

        /// <summary>
        /// The point must lie within the other's bounds, and a bound equal to the point counts only
        /// on an inclusive side: 3 overlaps [3,5] but not (3,5].
        /// </summary>
        public bool Overlap(IInterval<T> other)
        {
            if (other.IsEmpty)
                return false;

            if (other.LowerInclusive)
            {
                var iOtherStart = other.Start;
                if (iOtherStart.CompareTo(_value) > 0)
                    return false;
            }
            if (!other.LowerInclusive)
            {
                var otherStart = other.Start;
                if (otherStart.CompareTo(_value) >= 0)
                    return false;
            }

            if (other.UpperInclusive)
            {
                var iOtherEnd = other.End;
                if (iOtherEnd.CompareTo(_value) < 0)
                    return false;
            }
            if (!other.UpperInclusive)
            {
                var otherEnd = other.End;
                if (otherEnd.CompareTo(_value) <= 0)
                    return false;
            }

            return true;
        }

        public IInterval<T> Intersect(IInterval<T> other)
        {
            if (Overlap(other))
                return this;

            return EmptyInterval<T>.Instance;
        }

        /// <summary>
        /// The point survives only if trimFunc does not move it down; any smaller value empties the
        /// interval.
        /// </summary>
        public IInterval<T> TrimEnd(Func<T, T> trimFunc)
        {
            if (trimFunc(_value).CompareTo(_value) >= 0)
                return this;
            
            return EmptyInterval<T>.Instance;
        }

        /// <summary>
        /// The point survives only if trimFunc does not move it up.
        /// </summary>
        public IInterval<T> TrimStart(Func<T, T> trimFunc)
        {
            if (trimFunc(_value).CompareTo(_value) <= 0)
                return this;
            
            return EmptyInterval<T>.Instance;
        }
    }
}
