/*
 * Holds pending ExecutionConfig items in priority buckets and hands out the highest-priority item
 * whose task type the caller supports. Enqueue adds each item to the tail of its priority bucket.
 * Dequeue scans buckets from the highest priority down, and each bucket from head to tail. Both
 * methods lock the instance, so the bucket map and the shared count change together.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Scheduler;
using FluentNHibernate.Conventions;

namespace Garvovex.JaldaRex.Scheduler
{
    public class DefaultMasterQueue : IMasterQueue
    {
        private readonly int _defaultPriority;

        /// <summary>
        /// Keys iterate from highest to lowest because of PriorityComparer. Each list keeps arrival
        /// order, and Dequeue removes a key as soon as its list becomes empty.
        /// </summary>
        private readonly SortedDictionary<int, LinkedList<ExecutionConfig>> _queueBuckets =
            new SortedDictionary<int, LinkedList<ExecutionConfig>>(new PriorityComparer());

        /// <summary>
        /// Total number of items across all buckets; it lets Dequeue tell an empty queue apart from
        /// one that has no item of a supported type.
        /// </summary>
        private int _size;

        public DefaultMasterQueue(int defaultTaskPriority)
        {
            _defaultPriority = defaultTaskPriority;
        }

        public void Enqueue(ExecutionConfig execConfig)
        {
            lock (this)
            {
                var priority = NormalizePriority(execConfig);
                // The bucket is created on the first item at a priority, so every key present has
                // at least one item.
                if (!_queueBuckets.ContainsKey(priority)) _queueBuckets.Add(priority, new LinkedList<ExecutionConfig>());
                var bucket = _queueBuckets[priority];
                bucket.AddLast(execConfig);
                _size++;
            }
        }

        public ExecutionConfig Dequeue(IList<string> supportedTaskTypes)
        {
            if (supportedTaskTypes == null)
                throw new ArgumentNullException("supportedTaskTypes");

            lock (this)
            {
                // An empty queue and a queue with no matching item both throw
                // InvalidOperationException, but with different messages.
                if (_size == 0)
                    throw new InvalidOperationException("queue is empty");

                // Example: items at priorities 700 and 500, where the caller supports only the 500
                // item's type. The 700 bucket is scanned and skipped, and the 500 item is
                // returned.
                foreach (var currentPriority in _queueBuckets.Keys)
                {
                    var currentBucket = _queueBuckets[currentPriority];
                    foreach (var execution in currentBucket)
                    {
                        if (supportedTaskTypes.Contains(execution.TaskType))
                        {
                            // Both collections are modified while they are being enumerated. This
                            // works only because the method returns straight away and never
                            // advances those enumerators again.
                            currentBucket.Remove(execution);
                            if (currentBucket.IsEmpty()) _queueBuckets.Remove(currentPriority);
                            _size--;
                            return execution;
                        }
                    }
                }

                throw new InvalidOperationException("queue is not empty but there is no matching element for supportedTypes");
            }
        }

        private int NormalizePriority(ExecutionConfig cfg)
        {
            var schedulingOptions = cfg.SchedulingOptions;
            // Missing scheduling options and a null Priority both fall back to the priority given
            // to the constructor.
            if (schedulingOptions == null) return _defaultPriority;

            return (schedulingOptions.Priority != null)
                ? schedulingOptions.Priority.Value
                : _defaultPriority;
        }

        class PriorityComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                // Returns a positive value when y is greater than x, so larger priority numbers
                // sort first.
                return y - x; // reverse order
            }
        }
    }
}
