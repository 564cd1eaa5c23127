/*
 * Represents the interval with no points as one shared instance per element type. Every query
 * answers false and every operation returns the empty interval, so Interval and SingletonInterval
 * can return it whenever a result has no points.
 */
using System;

namespace Garvovex.JaldaRex.Scheduler
{
    public class EmptyInterval<T> : IInterval<T> where T : IComparable
    {
        private static object syncRoot = new Object();
        private static volatile EmptyInterval<T> instance;
 
        private EmptyInterval() { }
 
        /// <summary>
        /// Double-checked locking: the volatile field and the second null test inside the lock mean
        /// only one instance per T is created, even when threads race on first access.
        /// </summary>
        public static EmptyInterval<T> Instance
        {
            get 
            {
                if (instance == null) 
                {
                    lock (syncRoot) 
                    {
                        if (instance == null) 
                            instance = new EmptyInterval<T>();
                    }
                }
 
                return instance;
            }
        }

        public bool LowerInclusive
        {
            get { return false; }
        }
        public bool UpperInclusive
        {
            get { return false; }
        }

        /// <summary>
        /// Callers must test IsEmpty before reading Start or End, because both throw here.
        /// </summary>
        public T Start
        {
            get { throw new InvalidOperationException("Empty interval does not have a start"); }
        }
        public T End
        {
            get { throw new InvalidOperationException("Empty interval does not have a end"); }
        }

        /// <summary>
        /// The mapping function is never called, since there is no point to map.
        /// </summary>
        public IInterval<S> Map<S>(Func<T, S> func) where S : IComparable
        {
            return EmptyInterval<S>.Instance;
        }

        public bool IsEmpty
        {
            get { return true; }
        }

        public bool Contains(T point)
        {
            return false;
        }

        public bool Contains(IInterval<T> other)
        {
            return false;
        }

        public bool Overlap(IInterval<T> other)
        {
            return false;
        }

        public IInterval<T> Intersect(IInterval<T> other)
        {
            return this;
        }

        public IInterval<T> TrimEnd(Func<T, T> trimFunc)
        {
            return this;
        }

        public IInterval<T> TrimStart(Func<T, T> trimFunc)
        {
            return this;
        }
    }
}
