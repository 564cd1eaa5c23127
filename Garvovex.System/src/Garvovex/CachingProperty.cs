/*
 * Wraps a value that is read and written through caller-supplied delegates in property objects.
 * Each object caches the last known value, remembers the first value ever read, and skips writes
 * that would not change the value. The public New overloads and WithContext.New only pick a
 * concrete subclass. All caching, locking and timing lives in Property, and every variant derives
 * from it; ConvertProperty adds a map/unmap pair so a TCache is stored while a T is exposed. Reads
 * go through GetValueAsync, which shares one in-flight read among concurrent callers, and writes
 * go through SetValue under the same _sync lock, optionally checked by reading the value back.
 * MultiProperty rebinds the properties that take a context so they share one context instance and
 * one save after a block of code runs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Garvovex
{
	public static partial class CachingProperty
	{
		public delegate T GetFunc<out T>();
		
		public delegate T GetFromContextFunc<in TContext, out T>(TContext context);
		
		public delegate void SetAction<in T>(T newValue);
		
		public delegate void SetActionEx<in T>(T newValue, T currentValue);
		
		public delegate void SetActionEx2<in T>(T newValue, T currentValue, T initialValue);
		
		public delegate bool SetInContextFunc<in TContext, in T>(TContext context, T newValue);
		
		public delegate bool SetInContextFuncEx<in TContext, in T>(TContext context, T newValue, T currentValue);
		
		/// <summary>
		/// The setter form that Property stores as _set. It receives the context, the new value,
		/// the value currently known and the first value read. Returning false makes SetValue
		/// return without saving, without counting a write and without updating the cache.
		/// </summary>
		public delegate bool SetInContextFuncEx2<in TContext, in T>(TContext context, T newValue, T currentValue, T initialValue);
		
		public delegate void SetInContextAction<in TContext, in T>(TContext context, T newValue);
		
		public delegate void SetInContextActionEx<in TContext, in T>(TContext context, T newValue, T currentValue);
		
		/// <summary>
		/// Action form of the setter. The ReadWriteConvertProperty constructor that takes it wraps
		/// it in a SetInContextFuncEx2 that always returns true.
		/// </summary>
		public delegate void SetInContextActionEx2<in TContext, in T>(TContext context, T newValue, T currentValue, T initialValue);
		
		/// <summary>
		/// Property calls this for each read, each write and each verification read-back, so every
		/// access gets a fresh context unless MultiProperty supplies a shared one.
		/// </summary>
		public delegate TContext NewContextFunc<out TContext>();
		
		/// <summary>
		/// When present, SetValue calls this after a successful set and may repeat only this call
		/// when verification fails.
		/// </summary>
		public delegate void SaveContextAction<in TContext>(TContext context);
		
		/// <summary>
		/// Turns the stored TCache into the exposed T; ConvertProperty calls it on every read.
		/// </summary>
		public delegate TMap MapFunc<in T, out TMap>(T sourceValue);
		
		public delegate T UnmapFunc<out T, in TMap>(TMap mappedValue);
		
		public delegate T UnmapFuncEx<out T, in TMap>(TMap mappedValue, Func<TMap> getCurrentMappedValue);
		
		public delegate T UnmapFuncEx2<out T, in TMap>(TMap mappedValue, Func<TMap> getCurrentMappedValue, Func<TMap> getInitialMappedValue);

		public delegate T UnmapFuncEx3<T, in TMap>(TMap mappedValue, Func<T> getCurrentValue, MapFunc<T, TMap> map);
		
		/// <summary>
		/// The unmap form that ConvertProperty stores. It gets the new exposed value, getters for
		/// the current and the initial cached value, and map, and it returns the TCache to store.
		/// </summary>
		public delegate T UnmapFuncEx4<T, in TMap>(TMap mappedValue, Func<T> getCurrentValue, Func<T> getInitialMappedValue, MapFunc<T, TMap> map);

		#region public methods

		/// <summary>
		/// Create a read only property
		/// </summary>
		/// <param name="get">the getter</param>
		public static IReadProperty<T> New<T>(GetFunc<T> get)
		{
			return new ReadProperty<T>(get);
		}

		/// <summary>
		/// Create a read write property
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="set">the setter</param>
		public static IReadWriteProperty<T> New<T>(GetFunc<T> get, SetAction<T> set)
		{
			return new ReadWriteProperty<T>(get, set);
		}

		/// <summary>
		/// Create a read write property with a context
		/// </summary>
		/// <param name="newContext">return a new context</param>
		/// <param name="get">the getter</param>
		/// <param name="set">the setter</param>
		/// <param name="saveContext">called to save a context</param>
		public static IReadWriteProperty<T> New<TContext, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, T> get, SetInContextAction<TContext, T> set, SaveContextAction<TContext> saveContext)
		{
			// Arguments are reordered to (newContext, saveContext, get, set). That constructor
			// throws ArgumentNullException if any of the four is null.
			return new ReadWriteProperty<TContext, T>(newContext, saveContext, get, set);
		}

		/// <summary>
		/// Create a read only property
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		public static IReadProperty<TCache, T> New<TCache, T>(GetFunc<TCache> get, MapFunc<TCache, T> map)
		{
			return new ReadConvertProperty<TCache, T>(get, map);
		}

		/// <summary>
		/// Create a read only property with a context
		/// </summary>
		/// <param name="newContext">return a new context</param>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		public static IReadProperty<TCache, T> New<TContext, TCache, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map)
		{
			// The constructor throws ArgumentNullException for a null newContext, get or map, and
			// it passes null for both the setter and the save action.
			return new ReadConvertProperty<TContext, TCache, T>(newContext, get, map);
		}

		/// <summary>
		/// Create a read write property with
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		public static IReadWriteProperty<TCache, T> New<TCache, T>(GetFunc<TCache> get, MapFunc<TCache, T> map, UnmapFunc<TCache, T> unmap, SetAction<TCache> set)
		{
			return new ReadWriteConvertProperty<TCache, T>(get, set, map, unmap);
		}

		/// <summary>
		/// Create a read write property with
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		public static IReadWriteProperty<TCache, T> New<TCache, T>(GetFunc<TCache> get, MapFunc<TCache, T> map, UnmapFuncEx2<TCache, T> unmap, SetAction<TCache> set)
		{
			return new ReadWriteConvertProperty<TCache, T>(get, set, map, unmap);
		}

		/// <summary>
		/// Create a read write property with a context
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		/// <param name="newContext">return a new context</param>
		/// <param name="saveContext">called to save a context</param>
		public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map, UnmapFunc<TCache, T> unmap, SetInContextAction<TContext, TCache> set, SaveContextAction<TContext> saveContext)
		{
			// The overloads from here on differ only in which unmap and set delegate forms they
			// accept. Each forwards all six delegates in the order (newContext, saveContext, get,
			// set, map, unmap).
			return new ReadWriteConvertProperty<TContext, TCache, T>(newContext, saveContext, get, set, map, unmap);
		}

		/// <summary>
		/// Create a read write property with a context
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		/// <param name="newContext">return a new context</param>
		/// <param name="saveContext">called to save a context</param>
		public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map, UnmapFuncEx<TCache, T> unmap, SetInContextAction<TContext, TCache> set, SaveContextAction<TContext> saveContext)
		{
			return new ReadWriteConvertProperty<TContext, TCache, T>(newContext, saveContext, get, set, map, unmap);
		}

		/// <summary>
		/// Create a read write property with a context
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		/// <param name="newContext">return a new context</param>
		/// <param name="saveContext">called to save a context</param>
		public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map, UnmapFuncEx2<TCache, T> unmap, SetInContextAction<TContext, TCache> set, SaveContextAction<TContext> saveContext)
		{
			return new ReadWriteConvertProperty<TContext, TCache, T>(newContext, saveContext, get, set, map, unmap);
		}

		/// <summary>
		/// Create a read write property with a context
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		/// <param name="newContext">return a new context</param>
		/// <param name="saveContext">called to save a context</param>
		public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map, UnmapFuncEx3<TCache, T> unmap, SetInContextAction<TContext, TCache> set, SaveContextAction<TContext> saveContext)
		{
			return new ReadWriteConvertProperty<TContext, TCache, T>(newContext, saveContext, get, set, map, unmap);
		}
		
		/// <summary>
		/// Create a read write property with a context
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		/// <param name="newContext">return a new context</param>
		/// <param name="saveContext">called to save a context</param>
		public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap, SetInContextAction<TContext, TCache> set, SaveContextAction<TContext> saveContext)
		{
			return new ReadWriteConvertProperty<TContext, TCache, T>(newContext, saveContext, get, set, map, unmap);
		}

		/// <summary>
		/// Create a read write property with a context
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		/// <param name="newContext">return a new context</param>
		/// <param name="saveContext">called to save a context</param>
		public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map, UnmapFunc<TCache, T> unmap, SetInContextActionEx<TContext, TCache> set, SaveContextAction<TContext> saveContext)
		{

			return new ReadWriteConvertProperty<TContext, TCache, T>(newContext, saveContext, get, set, map, unmap);
		}

		/// <summary>
		/// Create a read write property with a context
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		/// <param name="newContext">return a new context</param>
		/// <param name="saveContext">called to save a context</param>
		public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map, UnmapFuncEx<TCache, T> unmap, SetInContextActionEx<TContext, TCache> set, SaveContextAction<TContext> saveContext)
		{
			return new ReadWriteConvertProperty<TContext, TCache, T>(newContext, saveContext, get, set, map, unmap);
		}

		/// <summary>
		/// Create a read write property with a context
		/// </summary>
		/// <param name="get">the getter</param>
		/// <param name="map">Mapping function from the cached type t othe dsired out type</param>
		/// <param name="unmap">Mapping function from the desired type t othe cached type</param>
		/// <param name="set">the setter</param>
		/// <param name="newContext">return a new context</param>
		/// <param name="saveContext">called to save a context</param>
		public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map, UnmapFuncEx2<TCache, T> unmap, SetInContextActionEx<TContext, TCache> set, SaveContextAction<TContext> saveContext)
		{
			return new ReadWriteConvertProperty<TContext, TCache, T>(newContext, saveContext, get, set, map, unmap);
		}

		public static IMultiProperty ExecOnProperties(params IProperty[] properties)
		{
			// The array becomes a sequence through LinqExtensions.ToEnumerable and is handed to
			// the overload below.
			return CachingProperty.ExecOnProperties(LinqExtensions.ToEnumerable<IProperty>(properties));
		}

		public static IMultiProperty ExecOnProperties(IEnumerable<IProperty> properties)
		{
			// A null sequence is treated as empty, so Exec on the result just runs the given code.
			return new MultiProperty(properties ?? Enumerable.Empty<IProperty>());
		}

		public static class WithContext
		{
			/// <summary>
			/// Builds a read-only property whose getter takes a context from newContext on each
			/// read. Both delegates are required, and no setter or save action is stored.
			/// </summary>
			public static IReadProperty<T> New<TContext, T>(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, T> get)
			{
				return new ReadProperty<TContext, T>(newContext, get);
			}
		}

		#endregion

		#region private implementation
		
		/// <summary>
		/// ExecOnProperties returns this type. AddContext returns a new instance, or the same one
		/// when no property matches, and Exec runs the code followed by the collected saves.
		/// </summary>
		public interface IMultiProperty
		{
			IMultiProperty AddContext<TContext>(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext);
			IMultiProperty AddContext<TContext>();
			void Exec(Action code);
		}

		/// <summary>
		/// Implemented by the property classes that take a context, so MultiProperty can read their
		/// context factory and save action and build copies bound to a different pair.
		/// </summary>
		private interface IContextedProperty<TContext>: IProperty
		{
			NewContextFunc<TContext> GetNewContextFunc();
			SaveContextAction<TContext> GetSaveContextAction();
			IContextedProperty<TContext> CloneWithNewContext(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext);
		}

		/// <summary>
		/// Core of every property. It holds the source delegates, the cached and initial values,
		/// the shared in-flight read task, the verification settings and the timing counters.
		/// TProperty is the concrete subclass, so CloneWithNewContext can return it typed.
		/// </summary>
		private abstract class Property<TContext, T, TProperty>: IPropertyCache<T> where TProperty: Property<TContext, T, TProperty>
		{
			private readonly NewContextFunc<TContext> _newContext;
			private readonly SaveContextAction<TContext> _saveContext;
			private readonly GetFromContextFunc<TContext, T> _get;
			private readonly SetInContextFuncEx2<TContext, T> _set;
			/// <summary>
			/// Guards changes to _cache and _initialValue in SetValue, SetCache, ResetCache and the
			/// read closure of GetValueAsync. Code that reads _cache outside the lock takes a local
			/// snapshot first.
			/// </summary>
			private readonly object _sync = new object();
			/// <summary>
			/// The value seen at the first read from the source, null until then. It is passed to
			/// setters and unmap as the initial value, used by IsInitial and RestoreInitialValue,
			/// and kept across ResetCache.
			/// </summary>
			private ValueCache _initialValue;
			/// <summary>
			/// The last value read or written. Null means the next read goes to the source; the
			/// ValueCache wrapper lets a null or default T still count as cached.
			/// </summary>
			private ValueCache _cache;
			/// <summary>
			/// The read currently in progress. Concurrent callers of GetValueAsync get this same
			/// task instead of starting another read.
			/// </summary>
			private Task<T> _readingTask;
			private PropertyVerifySet _verify;
			/// <summary>
			/// The timing counters are sums of Stopwatch ticks added with Interlocked, so
			/// concurrent reads and writes can all update them. The Elasped properties turn the
			/// sums into milliseconds.
			/// </summary>
			private long _getLockTime;
			private long _getTime;
			private long _getCount;
			private long _getOverHead;
			private long _setLockTime;
			private long _setTime;
			private long _setCount;
			private long _setOverhead;
			/// <summary>
			/// In Verify modes other than None and Read, this is invoked each time a read-back
			/// differs from the written value.
			/// </summary>
			private Action _onFailedVerification;

			protected abstract TProperty CloneWithNewContext(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, T> get, SetInContextFuncEx2<TContext, T> set);

			/// <summary>
			/// Stores the delegates as given, with no null checks. Subclasses such as
			/// ReadWriteProperty&lt;TContext, T&gt; check their own arguments.
			/// </summary>
			protected Property(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, T> get, SetInContextFuncEx2<TContext, T> set)
			{
				_newContext = newContext;
				_saveContext = saveContext;
				_get = get;
				_set = set;
			}

			/// <summary>
			/// ConvertProperty uses these helpers so its own Stopwatches add their ticks to the
			/// same counters as the base class.
			/// </summary>
			protected void AddGetOverhead(Stopwatch stopwatch)
			{
				Interlocked.Add(ref _getOverHead, stopwatch.ElapsedTicks);
			}

			protected void AddGetTime(Stopwatch stopwatch)
			{
				Interlocked.Add(ref _getTime, stopwatch.ElapsedTicks);
			}

			/// <summary>
			/// Reads the source first if no initial value is known, so getting this value may block
			/// on a read.
			/// </summary>
			protected T InitialValue
			{
				get
				{
					this.CacheInitialValue();
					return _initialValue.Value;
				}
			}

			public T Value
			{
				get
				{
					var cache = _cache;
					// With nothing cached, this blocks on a synchronous read. GetValueAsync(false)
					// runs the read on this thread unless another read is already in flight, in
					// which case .Result waits for that read.
					return cache == null ? GetValueAsync(false).Result : cache.Value;
				}
				set
				{
					// Every assignment goes through SetValue, which skips the write when the new
					// value equals the current one.
					this.SetValue((cache, initial) => value);
				}
			}

			/// <summary>
			/// getValue computes the value to write from (current, initial) and runs at most once
			/// per call. Each later step reuses newCache once it is set. The steps are: a check
			/// against the cache without the lock, a recheck under _sync if the cache moved, a
			/// first read when no initial value exists, then the write through _set with optional
			/// read-back verification.
			/// </summary>
			protected void SetValue(Func<T, T, T> getValue)
			{
				var overheadSW = Stopwatch.StartNew();
				var setTicks = 0L;

				Func<T, T, T> gv;
				{
					// Wraps getValue so the time spent inside it is counted as set time rather
					// than overhead.
					gv = new Func<T, T, T>((icache, iinitial) => {
						var gvST = overheadSW.ElapsedTicks;
						var o = getValue.Invoke(icache, iinitial);
						setTicks += (overheadSW.ElapsedTicks - gvST);
						return o;
					});
				}

				var getTime = 0L;
				var lockTime = 0L;

				ValueCache newCache = null;

				try
				{
					// Fast path without the lock: if the computed value equals the cached one,
					// nothing is written. For example, with 5 cached and 3 initial, assigning 5
					// returns here, while assigning 7 continues to the lock.
					var cache = _cache;
					if (cache != null && _initialValue != null)
					{
						{
							newCache = new ValueCache(gv(cache.Value, _initialValue.Value));
							if (Equals(cache.Value, newCache.Value))
							{
								return;
							}
						}
					}

					var lockTicks = overheadSW.ElapsedTicks;

					var lockTaken = false;

					try
					{
						Monitor.Enter(_sync, ref lockTaken);
						lockTime = overheadSW.ElapsedTicks - lockTicks;
						// Another thread changed _cache between the snapshot and the lock, so the
						// no-change check is repeated against the newer value. A value already
						// computed from the older snapshot is reused rather than computed again.
						if (!ReferenceEquals(cache, _cache))
						{
							var ic = _cache;
							if (ic != null && _initialValue != null)
							{
								if (newCache == null)
								{
									newCache = new ValueCache(gv(ic.Value, _initialValue.Value));
								}
								if (Equals(ic.Value, newCache.Value))
								{
									return;
								}
							}
						}

						try
						{
							var startTicks = overheadSW.ElapsedTicks;
							// Each write uses a fresh context from _newContext, or
							// default(TContext) when there is none.
							var newContext = _newContext == null ? default(TContext) : _newContext();
							setTicks += overheadSW.ElapsedTicks - startTicks;

							// No read has happened yet, so the source is read now to give getValue
							// and the setter a real current and initial value. If the new value
							// equals what was read, the read value becomes the cache and nothing
							// is written.
							if (_initialValue == null)
							{
								var subStartTicks = overheadSW.ElapsedTicks;
								_initialValue = new ValueCache(_get(newContext));
								getTime += overheadSW.ElapsedTicks - subStartTicks;
								Interlocked.Increment(ref _getCount);
								if (newCache == null)
								{
									newCache = new ValueCache(gv(_initialValue.Value, _initialValue.Value));
								}
								if (Equals(_initialValue.Value, newCache.Value))
								{
									_cache = _initialValue;
									return;
								}
							}

							// The current value passed to the setter: the cache if there is one,
							// otherwise the initial value.
							var setValue = _cache ?? _initialValue;

							if (newCache == null)
							{
								newCache = new ValueCache(gv(setValue.Value, _initialValue.Value));
							}
							// Without a save action, each failed verification calls _set again.
							// The loop ends when the read-back matches, or on the first pass when
							// Verify is None or Read.
							if (_saveContext == null)
							{
								while (true)
								{
									startTicks = overheadSW.ElapsedTicks;
									// A false result aborts the write: the cache keeps its old
									// value and no set is counted.
									if (!_set(newContext, newCache.Value, setValue.Value, _initialValue.Value))
									{
										setTicks += (overheadSW.ElapsedTicks - startTicks);
										return;
									}
									setTicks += (overheadSW.ElapsedTicks - startTicks);
									Interlocked.Increment(ref _setCount);
									if (_verify == PropertyVerifySet.None)
									{
										break;
									}
									else
									{
										// The read-back uses its own fresh context. In Read mode,
										// a mismatch makes the value read back the new cache
										// instead of the intended one.
										var subStartTicks = overheadSW.ElapsedTicks;
										var readBackContext = _newContext == null ? default(TContext) : _newContext();
										var readBackCache = new ValueCache(_get(readBackContext));
										getTime += overheadSW.ElapsedTicks - subStartTicks;
										if (Equals(newCache.Value, readBackCache.Value))
										{
											break;
										}
										else if (_verify == PropertyVerifySet.Read)
										{
											newCache = readBackCache;
											break;
										}
										else
										{
											if (_onFailedVerification != null)
											{
												_onFailedVerification.Invoke();
											}
										}
									}
								}
							}
							else
							{
								// With a save action, _set runs once here, and a failed
								// verification repeats only the save and the read-back.
								startTicks = overheadSW.ElapsedTicks;
								if (!_set(newContext, newCache.Value, setValue.Value, _initialValue.Value))
								{
									setTicks += overheadSW.ElapsedTicks - startTicks;
									return;
								}
								while (true)
								{
									_saveContext(newContext);
									setTicks += overheadSW.ElapsedTicks - startTicks;
									Interlocked.Increment(ref _setCount);
									if (_verify == PropertyVerifySet.None)
									{
										break;
									}
									else
									{
										var subStartTicks = overheadSW.ElapsedTicks;
										var readBackContext = _newContext == null ? default(TContext) : _newContext();
										var readBackCache = new ValueCache(_get(readBackContext));
										getTime += overheadSW.ElapsedTicks - subStartTicks;
										if (Equals(newCache.Value, readBackCache.Value))
										{
											break;
										}
										else if (_verify == PropertyVerifySet.Read)
										{
											newCache = readBackCache;
											break;
										}
										else
										{
											if (_onFailedVerification != null)
											{
												_onFailedVerification.Invoke();
											}
										}
									}
									// Restarts the timing so the next save round is also counted
									// as set time.
									startTicks = overheadSW.ElapsedTicks;
								}
							}
							// Reached only after a write went through. The cache now holds the
							// written value, or in Read mode the value read back.
							_cache = newCache;
						}
						catch
						{
							// Any exception from the read, set, save or verification drops the
							// cache, so the next read goes to the source instead of relying on the
							// old value.
							_cache = null;
							throw;
						}
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(_sync);
						}
					}
				}
				finally
				{
					// Overhead is the total time not counted as lock wait, read time or set time.
					// For example, 900 ticks in total with 100 lock, 200 read and 400 set leaves
					// 200 ticks of overhead.
					Interlocked.Add(ref _setLockTime, lockTime);
					Interlocked.Add(ref _getTime, getTime);
					Interlocked.Add(ref _setTime, setTicks);
					Interlocked.Add(ref _setOverhead, overheadSW.ElapsedTicks - setTicks - lockTime - getTime);
				}
			}

			public bool IsCached
			{
				get
				{
					return _cache != null;
				}
			}

			/// <summary>
			/// True when no initial value exists yet. Otherwise it compares the current value with
			/// the initial one using object.Equals, reading the source first if nothing is cached.
			/// </summary>
			public bool IsInitial
			{
				get
				{
					var initialValue = _initialValue;
					if (initialValue == null)
					{
						return true;
					}
					var cache = this.GetCache();
					return Equals(cache, initialValue.Value);
				}
			}

			/// <summary>
			/// Immutable box for a value, so that a null reference can stand for "not cached" even
			/// when T is a value type or the value itself is null.
			/// </summary>
			private class ValueCache
			{
				private readonly T _value;

				public ValueCache(T value)
				{
					_value = value;
				}

				public T Value
				{
					get
					{
						return _value;
					}
				}
			}

			/// <summary>
			/// Start and end in critical section, but return value outside critical section and only lock posteriori
			/// </summary>
			public Task<T> GetValueAsync(bool deferExecution)
			{
				// For a synchronous read, the finally block below adds the timings. When
				// deferExecution is true, the task adds them itself, because the read happens
				// later.
				var sw = Stopwatch.StartNew();
				var getTicks = 0L;
				var lockTicks = 0L;
				try
				{
					{
						// A read already in flight is shared: its task is returned instead of
						// starting another read.
						var rt = _readingTask;
						if (rt != null) return rt;
					}
					var cache = _cache;
					if (cache != null)
					{
						return Task.FromResult(cache.Value);
					}
					{
						var mt = default(Task<T>);
						// The actual read. Under _sync it checks the cache again, because another
						// thread may have filled it while this one waited, then reads with a fresh
						// context. The first value ever read through here also becomes the initial
						// value.
						Func<T> getValue = () => {
							var lockStartTicks = sw.ElapsedTicks;
							var lockTaken = false;

							try
							{
								Monitor.Enter(_sync, ref lockTaken);
								Interlocked.Add(ref lockTicks, sw.ElapsedTicks - lockStartTicks);
								if (_cache != null)
									return _cache.Value;
								Interlocked.Increment(ref _getCount);
								cache = _cache = sw.InterlockedCountTicks(ref getTicks, () => {
									var newContext = _newContext == null ? default(TContext) : _newContext();
									return new ValueCache(_get(newContext));
								});
								if (_initialValue == null)
								{
									_initialValue = cache;
								}
							}
							finally
							{
								if (lockTaken)
								{
									Monitor.Exit(_sync);
								}
							}
							return cache.Value;
						};
						// Deferred mode publishes a cold task first, and only the thread whose
						// CompareExchange succeeded starts it. CompareExchange returns the
						// previous value, so null means this thread won and rt becomes mt; a
						// losing thread returns the winner's task and drops its own unstarted.
						if (deferExecution)
						{
							mt = new Task<T>(() => {
								try
								{
									return getValue.Invoke();
								}
								finally
								{
									// Clearing the slot lets the next cache miss start a fresh
									// read; callers in the meantime find the value in _cache.
									Interlocked.Exchange<Task<T>>(ref _readingTask, null);
									Interlocked.Add(ref _getLockTime, lockTicks);
									Interlocked.Add(ref _getTime, getTicks);
									Interlocked.Add(ref _getOverHead, sw.ElapsedTicks - lockTicks - getTicks);
								}
							});
							var rt = Interlocked.CompareExchange<Task<T>>(ref _readingTask, mt, null) ?? mt;
							if (!ReferenceEquals(rt, mt))
							{
								return rt;
							}

							mt.Start();
							return rt;
						}
						else
						{
							// Synchronous mode publishes a TaskCompletionSource so concurrent
							// callers wait on this thread's read. The read runs here, and its
							// result or exception completes that task.
							var tsc = new TaskCompletionSource<T>();
							mt = tsc.Task;
							var rt = Interlocked.CompareExchange<Task<T>>(ref _readingTask, mt, null) ?? mt;
							if (!ReferenceEquals(rt, mt))
							{
								return rt;
							}
							try
							{
								tsc.SetResult(getValue());
							}
							catch (Exception e)
							{
								tsc.SetException(e);
							}
							finally
							{
								// Cleared even on failure, so the faulted task is not handed to
								// later callers and the next call reads again.
								Interlocked.Exchange<Task<T>>(ref _readingTask, null);
							}

							return rt;
						}
					}
				}
				finally
				{
					if (!deferExecution)
					{
						Interlocked.Add(ref _getLockTime, lockTicks);
						Interlocked.Add(ref _getTime, getTicks);
						Interlocked.Add(ref _getOverHead, sw.ElapsedTicks - lockTicks - getTicks);
					}
				}
			}

			/// <summary>
			/// Here this is the same as GetValueAsync; ConvertProperty hides it to return the
			/// mapped value instead.
			/// </summary>
			public Task<T> GetCacheAsync(bool deferExecution)
			{
				return GetValueAsync(deferExecution);
			}

			/// <summary>
			/// The getter throws InvalidOperationException when nothing is cached instead of
			/// reading. The setter replaces the cached value without calling the setter delegate or
			/// saving.
			/// </summary>
			public T Cache
			{
				get
				{
					var cache = _cache;
					if (cache == null)
					{
						throw new InvalidOperationException("No value is cached");
					}
					return cache.Value;
				}
				set
				{
					this.SetCache((getCurrent, getInitial) => value);
				}
			}

			/// <summary>
			/// getValue receives getters for the current and the initial value, which may read the
			/// source. They run while _sync is held, which Monitor allows when the same thread
			/// enters the lock again.
			/// </summary>
			protected void SetCache(Func<Func<T>, Func<T>, T> getValue)
			{
				var lockTaken = false;
				try
				{
					Monitor.Enter(_sync, ref lockTaken);
					_cache = new ValueCache(getValue(() => this.Value, () => this.InitialValue));
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(_sync);
					}
				}
			}

			/// <summary>
			/// Returns the cached value if there is one, otherwise does a synchronous read through
			/// Value.
			/// </summary>
			public T GetCache()
			{
				var cache = _cache;
				if (cache == null)
				{
					return this.Value;
				}
				return cache.Value;
			}

			/// <summary>
			/// Clears only the cache. The initial value stays, so IsInitial and RestoreInitialValue
			/// still compare against the first read.
			/// </summary>
			public void ResetCache()
			{
				var lockTaken = false;
				try
				{
					Monitor.Enter(_sync, ref lockTaken);
					_cache = null;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(_sync);
					}
				}
			}

			/// <summary>
			/// Writes the first value read back through the Value setter, so it passes through _set
			/// and the no-change check. Does nothing if the source was never read.
			/// </summary>
			public void RestoreInitialValue()
			{
				var initialValue = _initialValue;
				if (initialValue != null)
				{
					this.Value = initialValue.Value;
				}
			}

			/// <summary>
			/// When no initial value is known, blocks on a synchronous read; if the cache is empty,
			/// that read records the initial value.
			/// </summary>
			public void CacheInitialValue()
			{
				if (_initialValue != null)
				{
					return;
				}
				this.GetValueAsync(false).Wait();
			}

			public NewContextFunc<TContext> GetNewContextFunc()
			{
				return _newContext;
			}

			public SaveContextAction<TContext> GetSaveContextAction()
			{
				return _saveContext;
			}

			/// <summary>
			/// Rebinds the same get and set to another context factory and save action by building
			/// a new instance through the subclass. The copy starts with an empty cache and zeroed
			/// counters.
			/// </summary>
			public IContextedProperty<TContext> CloneWithNewContext(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext)
			{
				if (newContext == null)
					throw new ArgumentNullException("newContext");
				return (IContextedProperty<TContext>)CloneWithNewContext(newContext, saveContext, _get, _set);
			}

			public IPropertyCache<T> PropertyCache
			{
				get
				{
					return this;
				}
			}

			/// <summary>
			/// None skips the read-back and Read accepts whatever is read back. Any other value
			/// repeats the write or the save until the read-back matches, invoking
			/// OnFailedVerification on each mismatch.
			/// </summary>
			public PropertyVerifySet Verify
			{
				get
				{
					return _verify;
				}
				set
				{
					_verify = value;
				}
			}

			/// <summary>
			/// Add and remove retry a compare-and-swap until no other thread has changed the
			/// handler list in between, so concurrent subscriptions are not lost.
			/// </summary>
			public event Action OnFailedVerification
			{
				add
				{
					var initialValueRef = _onFailedVerification;
					Action sourceValueRef;
					do
					{
						sourceValueRef = initialValueRef;
						var newValue = (Action)Delegate.Combine(sourceValueRef, value);
						initialValueRef = Interlocked.CompareExchange(ref _onFailedVerification, newValue, sourceValueRef);
					}
					while (!ReferenceEquals(initialValueRef, sourceValueRef));
				}
				remove
				{
					var initialValueRef = _onFailedVerification;
					Action sourceValueRef;
					do
					{
						sourceValueRef = initialValueRef;
						var newValue = (Action)Delegate.Remove(sourceValueRef, value);
						initialValueRef = Interlocked.CompareExchange(ref _onFailedVerification, newValue, sourceValueRef);
					}
					while (!ReferenceEquals(initialValueRef, sourceValueRef));
				}
			}

			/// <summary>
			/// Sum of read overhead, lock wait and read time, converted from ticks to milliseconds.
			/// For example, 30,000 ticks at a frequency of 10,000,000 gives 3 ms.
			/// </summary>
			public double ElaspedGetMilliseconds
			{
				get
				{
					return (double)((this._getOverHead + this._getLockTime + this._getTime) * 1000L) / Stopwatch.Frequency;
				}
			}

			public double ElaspedSetMilliseconds
			{
				get
				{
					return (double)((this._setOverhead + this._setLockTime + this._setTime) * 1000L) / Stopwatch.Frequency;
				}
			}
		}

		private sealed partial class ReadProperty<T> : Property<object, T, ReadProperty<T>>, IReadProperty<T>
		{
			/// <summary>
			/// This class has no context to replace, so rebinding is refused. It does not implement
			/// IContextedProperty&lt;TContext&gt;, so MultiProperty never selects it.
			/// </summary>
			protected override ReadProperty<T> CloneWithNewContext(NewContextFunc<object> newContext, SaveContextAction<object> saveContext, GetFromContextFunc<object, T> @get, SetInContextFuncEx2<object, T> @set)
			{
				throw new InvalidOperationException();
			}
		}

		private sealed class ReadProperty<TContext, T> : Property<TContext, T, ReadProperty<TContext, T>>, IReadProperty<T>, IContextedProperty<TContext>
		{
			/// <summary>
			/// Read-only property over a context: neither a setter nor a save action is passed to
			/// the base.
			/// </summary>
			public ReadProperty(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, T> get):
				base(newContext, null, get, null)
			{
				if (newContext == null) throw new ArgumentNullException("newContext");
				if (get == null) throw new ArgumentNullException("get");
			}

			protected override ReadProperty<TContext, T> CloneWithNewContext(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, T> @get, SetInContextFuncEx2<TContext, T> @set)
			{
				// saveContext and set are ignored, so the copy stays read-only.
				return new ReadProperty<TContext, T>(newContext, get);
			}

		}


		private partial class ReadWriteProperty<T> : Property<object, T, ReadWriteProperty<T>>, IReadWriteProperty<T>
		{
			/// <summary>
			/// No context to replace, so rebinding is refused.
			/// </summary>
			protected override ReadWriteProperty<T> CloneWithNewContext(NewContextFunc<object> newContext, SaveContextAction<object> saveContext, GetFromContextFunc<object, T> @get, SetInContextFuncEx2<object, T> @set)
			{
				throw new InvalidOperationException();
			}
		}

		private partial class ReadWriteProperty<TContext, T> : Property<TContext, T, ReadWriteProperty<TContext, T>>, IReadWriteProperty<T>, IContextedProperty<TContext>
		{

			/// <summary>
			/// Read-write property over a context; all four delegates are required.
			/// </summary>
			public ReadWriteProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, T> get, SetInContextFuncEx2<TContext, T> set) :
				base(newContext, saveContext, get, set)
			{
				if (newContext == null) throw new ArgumentNullException("newContext");
				if (saveContext == null) throw new ArgumentNullException("saveContext");
				if (get == null) throw new ArgumentNullException("get");
				if (set == null) throw new ArgumentNullException("set");
			}

			protected override ReadWriteProperty<TContext, T> CloneWithNewContext(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, T> @get, SetInContextFuncEx2<TContext, T> @set)
			{
				if(saveContext == null) throw new ArgumentNullException("saveContext");
				return new ReadWriteProperty<TContext, T>(newContext, saveContext, get, set);
			}

		}

		private partial class ReadConvertProperty<TCache, T>: ConvertProperty<object, TCache, T, ReadConvertProperty<TCache, T>>, IReadProperty<TCache, T>
		{
			protected override ReadConvertProperty<TCache, T> CloneWithNewContext(NewContextFunc<object> newContext, SaveContextAction<object> saveContext, GetFromContextFunc<object, TCache> @get, SetInContextFuncEx2<object, TCache> @set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap)
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Read-only converted property over a context; newContext, get and map are required.
		/// </summary>
		private class ReadConvertProperty<TContext, TCache, T>: ConvertProperty<TContext, TCache, T, ReadConvertProperty<TContext, TCache, T>>, IReadProperty<TCache, T>, IContextedProperty<TContext>
		{
			public ReadConvertProperty(NewContextFunc<TContext> newContext, GetFromContextFunc<TContext, TCache> get, MapFunc<TCache, T> map):
				base(newContext, null, get, null, map, null)
			{
				if (newContext == null) throw new ArgumentNullException("newContext");
				if (get == null) throw new ArgumentNullException("get");
				if (map == null) throw new ArgumentNullException("map");
			}

			protected override ReadConvertProperty<TContext, TCache, T> CloneWithNewContext(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> @get, SetInContextFuncEx2<TContext, TCache> @set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap)
			{
				return new ReadConvertProperty<TContext, TCache, T>(newContext, get, map);
			}
			
		}

		private partial class ReadWriteConvertProperty<TCache, T> : ConvertProperty<object, TCache, T, ReadWriteConvertProperty<TCache, T>>, IReadWriteProperty<TCache, T>
		{
			protected override ReadWriteConvertProperty<TCache, T> CloneWithNewContext(NewContextFunc<object> newContext, SaveContextAction<object> saveContext, GetFromContextFunc<object, TCache> @get, SetInContextFuncEx2<object, TCache> @set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap)
			{
				throw new InvalidOperationException();
			}
		}

		private partial class ReadWriteConvertProperty<TContext, TCache, T> : ConvertProperty<TContext, TCache, T, ReadWriteConvertProperty<TContext, TCache, T>>, IReadWriteProperty<TCache, T>, IContextedProperty<TContext>
		{
			/// <summary>
			/// Adapts an action setter to the bool-returning form the base stores by always
			/// returning true, so every call counts as a completed write.
			/// </summary>
			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> @get, SetInContextActionEx2<TContext, TCache> @set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap):
				base(newContext, saveContext, @get, (ctx, n, c, i) => { @set(ctx, n, c, i); return true; }, map, unmap)
			{
				if (newContext == null) throw new ArgumentNullException("newContext");
				if (saveContext == null) throw new ArgumentNullException("saveContext");
				if (@get == null) throw new ArgumentNullException("get");
				if (@set == null) throw new ArgumentNullException("set");
				if (map == null) throw new ArgumentNullException("map");
				if (unmap == null) throw new ArgumentNullException("unmap");
			}

			/// <summary>
			/// Takes the bool-returning setter as it is; all six delegates are required.
			/// </summary>
			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> @get, SetInContextFuncEx2<TContext, TCache> @set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap):
				base(newContext, saveContext, @get, @set, map, unmap)
			{
				if (newContext == null) throw new ArgumentNullException("newContext");
				if (saveContext == null) throw new ArgumentNullException("saveContext");
				if (@get == null) throw new ArgumentNullException("get");
				if (@set == null) throw new ArgumentNullException("set");
				if (map == null) throw new ArgumentNullException("map");
				if (unmap == null) throw new ArgumentNullException("unmap");
			}

			protected override ReadWriteConvertProperty<TContext, TCache, T> CloneWithNewContext(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> @get, SetInContextFuncEx2<TContext, TCache> @set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap)
			{
				if (saveContext == null) throw new ArgumentNullException("saveContext");
				return new ReadWriteConvertProperty<TContext, TCache, T>(newContext, saveContext, get, set, map, unmap);
			}
		}

		/// <summary>
		/// Stores and caches TCache through Property while exposing T. map runs on every read of
		/// Value, Cache and GetCache, and unmap turns an assigned T back into a TCache before
		/// SetValue or SetCache. These members hide the base members of the same names, which keep
		/// working on TCache.
		/// </summary>
		private abstract class ConvertProperty<TContext, TCache, T, TProperty>: Property<TContext, TCache, TProperty>, IPropertyCache<T> where TProperty: ConvertProperty<TContext, TCache, T, TProperty>
		{
			private readonly MapFunc<TCache, T> _map;
			private readonly UnmapFuncEx4<TCache, T> _unmap;
			/// <summary>
			/// Separate from the base class's in-flight read; this one carries the mapped result.
			/// </summary>
			private Task<T> _readingTask;

			/// <summary>
			/// Built once per closed generic type on first use; ExecutionAndPublication makes
			/// concurrent first uses share one build. When T is a ParallelQuery of some item type,
			/// reflection closes ParallelCachingMapFactoryCode over that item type and uses it to
			/// wrap map. When no item type is found, map is used as it is.
			/// </summary>
			private static readonly Lazy<Func<MapFunc<TCache, T>, MapFunc<TCache, T>>> ParallelCachingMapFactoryMethodInfo = LazyFactory.New(() => {
				var argT = typeof(T).GetGenericArguments(typeof(ParallelQuery<>))[0];
				if (argT == null)
					return map => map;
				MethodInfo methodInfo = typeof(ConvertProperty<TContext, TCache, T, TProperty>).GetMethod("ParallelCachingMapFactoryCode", BindingFlags.Static | BindingFlags.NonPublic);
				Func<MapFunc<TCache, T>, MapFunc<TCache, T>> parallelCachingMapFactory = (Func<MapFunc<TCache, T>, MapFunc<TCache, T>>)methodInfo.MakeGenericMethod(argT).CreateDelegate(typeof(Func<MapFunc<TCache, T>, MapFunc<TCache, T>>));
				return new Func<MapFunc<TCache, T>, MapFunc<TCache, T>>(map => parallelCachingMapFactory.Invoke(map) ?? map);
			}, LazyThreadSafetyMode.ExecutionAndPublication);

			/// <summary>
			/// Materializes the query that map returns with ToList and wraps the list with
			/// AsParallel. The source query therefore runs once at map time, and later enumerations
			/// work over the stored list. A null result stays null.
			/// </summary>
			private static MapFunc<TCache, ParallelQuery<TItem>> ParallelCachingMapFactoryCode<TItem>(MapFunc<TCache, ParallelQuery<TItem>> map)
			{
				return new MapFunc<TCache, ParallelQuery<TItem>>(cache =>
				{
					var r = map(cache);
					if (r == null)
						return null;
					r = r.ToList().AsParallel();
					return r;
				});
			}

			protected abstract TProperty CloneWithNewContext(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> @get, SetInContextFuncEx2<TContext, TCache> @set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap);

			protected ConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> @get, SetInContextFuncEx2<TContext, TCache> @set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap):
				base(newContext, saveContext, @get, @set)
			{
				_map = map;
				_unmap = unmap;
			}

			public T Value
			{
				get
				{
					// map runs on each read, even when the TCache comes straight from the cache.
					return _map(base.Value);
				}
				set
				{
					// unmap receives the new T, getters returning the current and initial TCache,
					// and map. It runs inside SetValue, which compares the TCache it returns with
					// the cached one before writing.
					SetValue((cache, initial) => _unmap(value, () => cache, () => initial, _map));
				}
			}

			/// <summary>
			/// Shares an in-flight mapped read like the base version. The base read it calls does
			/// its own sharing and timing, so overheadSW is stopped around that call and around map
			/// to count only this layer's work.
			/// </summary>
			public Task<T> GetValueAsync(bool deferExecution)
			{
				var overheadSW = Stopwatch.StartNew();
				var getSW = new Stopwatch();
				var r = _readingTask;
				if (r != null)
				{
					AddGetOverhead(overheadSW);
					return r;
				}
				Func<T> getValue = new Func<T>(() => {
					overheadSW.Stop();
					var resultETask = base.GetValueAsync(deferExecution);
					overheadSW.Start();
					// Gets the form of map for this T, which wraps map for parallel queries and is
					// plain map otherwise.
					var mapEFactory = ConvertProperty<TContext, TCache, T, TProperty>.ParallelCachingMapFactoryMethodInfo.Value.Invoke(_map);
					overheadSW.Stop();
					var resultE = resultETask.Result;
					getSW.Start();
					var result = mapEFactory.Invoke(resultE);
					AddGetTime(getSW);
					overheadSW.Start();
					return result;
				});
				{
					if (deferExecution)
					{
						// Same publish-then-start pattern as the base class: only the thread that
						// installs its cold task starts it.
						var mt = new Task<T>(() => {
							try
							{
								return getValue();
							}
							finally
							{
								Interlocked.Exchange<Task<T>>(ref _readingTask, null);
								AddGetOverhead(overheadSW);
							}
						});
						var rt = Interlocked.CompareExchange<Task<T>>(ref _readingTask, mt, null) ?? mt;
						if (!ReferenceEquals(rt, mt))
						{
							return rt;
						}

						mt.Start();
						// Overhead up to starting the task is added now. The stopwatch restarts so
						// the task's finally block adds only the work that comes later.
						AddGetOverhead(overheadSW);
						overheadSW.Restart();
						return rt;
					}
					else
					{
						var tsc = new TaskCompletionSource<T>();
						var mt = tsc.Task;
						// Synchronous mode: a losing thread returns the winner's task, and the
						// winner completes its own task with the mapped result or the exception.
						var rt = Interlocked.CompareExchange<Task<T>>(ref _readingTask, mt, null) ?? mt;
						if (!ReferenceEquals(rt, mt))
						{
							AddGetOverhead(overheadSW);
							return rt;
						}
						try
						{
							tsc.SetResult(getValue());
						}
						catch (Exception e)
						{
							tsc.SetException(e);
						}
						finally
						{
							Interlocked.Exchange<Task<T>>(ref _readingTask, null);
						}
						AddGetOverhead(overheadSW);
						return rt;
					}
				}
			}

			public IPropertyCache<T> PropertyCache
			{
				get
				{
					return this;
				}
			}

			/// <summary>
			/// Keeps map and unmap on rebound copies by forwarding them to the subclass's
			/// six-argument clone.
			/// </summary>
			protected sealed override TProperty CloneWithNewContext(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> @get, SetInContextFuncEx2<TContext, TCache> @set)
			{
				return CloneWithNewContext(newContext, saveContext, get, set, _map, _unmap);
			}

			/// <summary>
			/// The getter maps the cached TCache and, like the base, throws when nothing is cached.
			/// The setter runs unmap under the base lock and replaces the cache without calling the
			/// setter delegate.
			/// </summary>
			public new T Cache
			{
				get
				{
					return _map(base.Cache);
				}
				set
				{
					this.SetCache((getCurrent, getInitial) => _unmap(value, getCurrent, getInitial, _map));
				}
			}

			public new T GetCache()
			{
				// Maps the cached value, or the result of a fresh synchronous read when nothing is
				// cached.
				return _map(base.GetCache());
			}

			public Task<T> GetCacheAsync(bool deferExecution)
			{
				return this.GetValueAsync(deferExecution);
			}
		}

		/// <summary>
		/// An immutable set of properties. AddContext returns a new instance in which the
		/// properties taking TContext are replaced by copies sharing one context. Exec runs the
		/// code, then each collected save action in the order the contexts were added.
		/// </summary>
		private class MultiProperty : IMultiProperty
		{
			/// <summary>
			/// Properties not yet rebound to a shared context.
			/// </summary>
			private readonly IProperty[] _properties;
			/// <summary>
			/// Copies created by AddContext, bound to a shared context.
			/// </summary>
			private readonly IProperty[] _redirectedProperties;
			/// <summary>
			/// One entry per AddContext call that received a save action; Exec runs them.
			/// </summary>
			private readonly Action[] _saveContexts;

			private MultiProperty(IEnumerable<IProperty> properties, IEnumerable<IProperty> redirectedProperties, IEnumerable<Action> saveContexts)
			{
				_properties = (properties ?? Enumerable.Empty<IProperty>()).ToArray();
				_redirectedProperties = (redirectedProperties ?? Enumerable.Empty<IProperty>()).ToArray();
				_saveContexts = (saveContexts ?? Enumerable.Empty<Action>()).ToArray();
			}

			public MultiProperty(IEnumerable<IProperty> properties) :
				this(properties, null, null)
			{
			}

			public IMultiProperty AddContext<TContext>(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext)
			{
				var contextedProperties = _properties.OfType<IContextedProperty<TContext>>().ToArray();
				// With no property of this context type, the instance is returned unchanged, even
				// when newContext is null.
				if (contextedProperties.Length == 0)
				{
					return this;
				}
				if (newContext == null)
					throw new ArgumentNullException("newContext");

				// The context is created once, on first use by any copy, and every copy then works
				// on that same instance.
				var newContextLazy = LazyFactory.New(() => newContext(), true);
				var saveContextCalled = 0L;
				NewContextFunc<TContext> newNewContext = () => newContextLazy.Value;
				// Copies do not save by themselves. Their save checks that the context is the
				// shared one, throwing InvalidOperationException otherwise, and records that a
				// save is wanted.
				SaveContextAction<TContext> newSaveContext = saveContext == null ? null : new SaveContextAction<TContext>(context => {
					if (!newContextLazy.IsValueCreated || !Equals(context, newContextLazy.Value))
					{
						throw new InvalidOperationException();
					}
					Interlocked.CompareExchange(ref saveContextCalled, 1L, 0L);
				});
				// Saves the shared context once, and only if at least one copy asked for a save.
				// For example, two copies writing inside Exec lead to a single saveContext call.
				Action saveAll = saveContext == null ? null : new Action(() => {
					if (Interlocked.Read(ref saveContextCalled) > 0L)
					{
						saveContext(newContextLazy.Value);
					}
				});

				// The matched properties move out of _properties and are replaced by copies in
				// _redirectedProperties; the original objects are not modified.
				return new MultiProperty(
					_properties.Except(contextedProperties),
					_redirectedProperties.Concat(contextedProperties.Select(sp => sp.CloneWithNewContext(newNewContext, newSaveContext))),
					_saveContexts.Concat(LinqExtensions.ToEnumerable<Action>(saveAll)));
			}

			public IMultiProperty AddContext<TContext>()
			{
				var contextedProperties = _properties.OfType<IContextedProperty<TContext>>().ToArray();
				if (contextedProperties.Length == 0)
				{
					return this;
				}
				// Uses the first context factory and the first save action found on the matched
				// properties through LinqExtensions.NotNull, then behaves like the overload above.
				var newContext = LinqExtensions.NotNull(contextedProperties, p => p.GetNewContextFunc()).FirstOrDefault();
				var saveContext = LinqExtensions.NotNull(contextedProperties, p => p.GetSaveContextAction()).FirstOrDefault();
				return this.AddContext<TContext>(newContext, saveContext);
			}

			public void Exec(Action code)
			{
				// The saves run only after the code returns; if the code throws, none of them run.
				code();
				foreach (var saveContext in _saveContexts)
				{
					saveContext();
				}
			}
		}

		#endregion
	}
}
