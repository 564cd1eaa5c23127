/*
 * Holds an object strongly for a short time after creation and then only weakly. Each new
 * ObjectRef is queued, and a background thread started by the static constructor drains the queue
 * every 100 ms, replacing each strong reference with a WeakReference; ReleaseObjectRefs does the
 * same at once for chosen objects. Equality and hashing follow the target's identity, and
 * SoftObjectRefEqualityComparer lets a raw object and an ObjectRef to it match.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Garvovex.Diagnostics;

namespace Garvovex
{
    public sealed class ObjectRef
    {
        private static readonly WeakReference EmptyWeakReference = new WeakReference(null);

        private static readonly ConcurrentQueue<ObjectRef> NewObjectRefs = new ConcurrentQueue<ObjectRef>();

        private object _object;

        private WeakReference _wr;

        private readonly int _hashCode;

        static ObjectRef()
        {
            // Runs once per process on first use of the type; as a background thread it does not
            // keep the process alive.
            var t = new Thread(ConvertObjectRefsToWeakReferences) { IsBackground = true, Name = "ConvertObjectRefsToWeakReferences", Priority = ThreadPriority.BelowNormal };
            t.Start();
        }

        private static void ConvertObjectRefsToWeakReferences()
        {
            while (true)
            {
                // An object stays strongly held from construction until the next drain, so for
                // about 100 ms plus the time to drain earlier entries.
                Thread.Sleep(100/*ms*/);
                ObjectRef objRef;
                while (NewObjectRefs.TryDequeue(out objRef))
                {
                    objRef.ConvertToWeakReference(false);
                }
            }

            // ReSharper disable once FunctionNeverReturns
        }

        public static ObjectRef New(object @object)
        {
            return new ObjectRef(@object);
        }

        public static void ReleaseObjectRefs(IEnumerable<object> objects)
        {
            if (objects == null)
            {
                return;
            }

            // Distinct folds objects that share a target, and the Join matches them to refs still
            // in the queue, which are converted now instead of waiting; they stay queued, and the
            // later drain finds their weak reference already made.
            var newObjRefs =
                objects.Distinct(SoftObjectRefEqualityComparer.Default)
                    .Join(NewObjectRefs, o => o, objRef => objRef, (o, objRef) => objRef, SoftObjectRefEqualityComparer.Default);
            foreach (var objRef in newObjRefs)
            {
                objRef.ConvertToWeakReference(true);
            }
        }

        private ObjectRef(object @object)
        {
            if (@object == null)
            {
                throw new ArgumentNullException("object");
            }
            _object = @object;
            // The identity hash is taken while the target is alive, so GetHashCode stays the same
            // after the target is collected.
            _hashCode = RuntimeHelpers.GetHashCode(@object);
            NewObjectRefs.Enqueue(this);
        }

        private WeakReference UnsafeCreateWeakReference()
        {
            // _object is null when another thread has already cleared it; the shared empty
            // reference then stands in, with a null Target and IsAlive false.
            if (_object == null)
            {
                return EmptyWeakReference;
            }
            try
            {
                return new WeakReference(_object);
            }
            catch
            {
                return EmptyWeakReference;
            }
        }

        private WeakReference ConvertToWeakReference(bool drop)
        {
            // EnsureInitialized publishes one WeakReference even if threads race, so every caller
            // gets the same instance.
            var wr = _wr ?? LazyInitializer.EnsureInitialized(ref _wr, UnsafeCreateWeakReference);
            // The strong reference is cleared once the weak reference is published, whether or not
            // the weak reference could be made.
            _object = null;
            return wr;
        }

        public object Object
        {
            get
            {
                // Returns the strong reference while held and afterwards the weak target, which is
                // null once the object is collected.
                return _object ?? ConvertToWeakReference(false).Target;
            }
        }

        public bool IsFinalized
        {
            get
            {
                return GetIsFinalized(false);
            }
        }

        public override int GetHashCode()
        {
            return _hashCode;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ObjectRef;
            return other != null && ReferenceEquals(other.Object, Object);
        }

        public bool GetIsFinalized(bool forced)
        {
            if (forced)
            {
                // Forcing drops the strong reference first, so the answer reflects only the weak
                // reference; unforced, a held strong reference returns false without touching the
                // weak one.
                return !ConvertToWeakReference(false).IsAlive;
            }
            return _object == null && !ConvertToWeakReference(false).IsAlive;
        }

        public sealed class SoftObjectRefEqualityComparer : EqualityComparer<object>
        {
            public static readonly SoftObjectRefEqualityComparer Default = new SoftObjectRefEqualityComparer();
            public override bool Equals(object x, object y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }
                var xOr = x as ObjectRef;
                var yOr = y as ObjectRef;
                // An ObjectRef is compared by its target and a raw object by itself, so a ref
                // matches its target and refs sharing a target match. Two plain objects give two
                // null casts, making the middle test false; they were already found distinct
                // above.
                return !ReferenceEquals(xOr, yOr) && ReferenceEquals(xOr == null ? x : xOr.Object, yOr == null ? y : yOr.Object);
            }

            public override int GetHashCode(object obj)
            {
                var objRef = obj as ObjectRef;
                // A ref hashes to its stored identity hash and a raw object to its own, so a ref
                // and its target land in the same bucket, as Distinct and Join need.
                return @objRef != null ? objRef.GetHashCode() : RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
