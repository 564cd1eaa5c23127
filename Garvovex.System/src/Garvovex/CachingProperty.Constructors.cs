using System;

namespace Garvovex
{
	/// <summary>
	/// The constructors that CachingProperty.New calls in the forms it is given the getter, setter
	/// and unmap functions; each turns them into the full forms that Property and ConvertProperty
	/// take.
	/// </summary>
	public static partial class CachingProperty
	{
		/// <summary>
		/// The adapters keep a null callback as null instead of wrapping it, so a missing callback
		/// stays null in the base class. Here the context argument is ignored.
		/// </summary>
		private static GetFromContextFunc<object, T> NoContext<T>(GetFunc<T> get)
		{
			return get == null ? null : new GetFromContextFunc<object, T>(context => get());
		}

		private static SetInContextFuncEx2<object, T> NoContext<T>(SetAction<T> set)
		{
			// The current and initial values are dropped. The wrapper always returns true, so
			// SetValue never abandons a write made through it.
			return set == null ? null : new SetInContextFuncEx2<object, T>((context, newValue, currentValue, initialValue) => { set(newValue); return true; });
		}

		private static SetInContextFuncEx2<TContext, T> Full<TContext, T>(SetInContextAction<TContext, T> set)
		{
			// Keeps the context but drops the current and initial values. Like the adapter above,
			// it always reports success.
			return set == null ? null : new SetInContextFuncEx2<TContext, T>((context, newValue, currentValue, initialValue) => { set(context, newValue); return true; });
		}

		private static SetInContextActionEx2<TContext, T> Full<TContext, T>(SetInContextActionEx<TContext, T> set)
		{
			// Keeps the current value and drops the initial one. The result is still an action;
			// the constructor that takes it adds the true result.
			return set == null ? null : new SetInContextActionEx2<TContext, T>((context, newValue, currentValue, initialValue) => set(context, newValue, currentValue));
		}

		private static UnmapFuncEx4<TCache, T> Full<TCache, T>(UnmapFunc<TCache, T> unmap)
		{
			// Every unmap form is lifted to UnmapFuncEx4 (value, getCurrent, getInitial, map).
			// This plain form sees only the value.
			return unmap == null ? null : new UnmapFuncEx4<TCache, T>((value, getCurrent, getInitial, map) => unmap(value));
		}

		private static UnmapFuncEx4<TCache, T> Full<TCache, T>(UnmapFuncEx<TCache, T> unmap)
		{
			// getCurrent returns the stored form, so it is passed through map to give this form
			// the current value in the exposed type. map runs only if the callback asks for it.
			return unmap == null ? null : new UnmapFuncEx4<TCache, T>((value, getCurrent, getInitial, map) => unmap(value, () => map(getCurrent())));
		}

		private static UnmapFuncEx4<TCache, T> Full<TCache, T>(UnmapFuncEx2<TCache, T> unmap)
		{
			// Both the current and the initial value are mapped on request before this form sees
			// them.
			return unmap == null ? null : new UnmapFuncEx4<TCache, T>((value, getCurrent, getInitial, map) => unmap(value, () => map(getCurrent()), () => map(getInitial())));
		}

		private static UnmapFuncEx4<TCache, T> Full<TCache, T>(UnmapFuncEx3<TCache, T> unmap)
		{
			// This form takes the stored current value and map itself; the initial value is
			// dropped.
			return unmap == null ? null : new UnmapFuncEx4<TCache, T>((value, getCurrent, getInitial, map) => unmap(value, getCurrent, map));
		}

		private sealed partial class ReadProperty<T>
		{
			/// <summary>
			/// The base constructor only stores the callbacks, so the null checks can run after it.
			/// </summary>
			public ReadProperty(GetFunc<T> get) :
				base(null, null, NoContext(get), null)
			{
				if (get == null) throw new ArgumentNullException("get");
			}
		}

		private partial class ReadWriteProperty<T>
		{
			public ReadWriteProperty(GetFunc<T> get, SetAction<T> set) :
				base(null, null, NoContext(get), NoContext(set))
			{
				if (get == null) throw new ArgumentNullException("get");
				if (set == null) throw new ArgumentNullException("set");
			}
		}

		private partial class ReadWriteProperty<TContext, T>
		{
			/// <summary>
			/// Forwards to the constructor that takes SetInContextFuncEx2, which checks every
			/// callback. A null set stays null through Full and is rejected there.
			/// </summary>
			public ReadWriteProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, T> get, SetInContextAction<TContext, T> set) :
				this(newContext, saveContext, get, Full(set))
			{
			}
		}

		private partial class ReadConvertProperty<TCache, T>
		{
			public ReadConvertProperty(GetFunc<TCache> get, MapFunc<TCache, T> map) :
				base(null, null, NoContext(get), null, map, null)
			{
				if (get == null) throw new ArgumentNullException("get");
				if (map == null) throw new ArgumentNullException("map");
			}
		}

		private partial class ReadWriteConvertProperty<TCache, T>
		{
			/// <summary>
			/// Both public forms funnel into the private constructor, which checks all four
			/// callbacks.
			/// </summary>
			public ReadWriteConvertProperty(GetFunc<TCache> get, SetAction<TCache> set, MapFunc<TCache, T> map, UnmapFunc<TCache, T> unmap) :
				this(get, set, map, Full(unmap))
			{
			}

			public ReadWriteConvertProperty(GetFunc<TCache> get, SetAction<TCache> set, MapFunc<TCache, T> map, UnmapFuncEx2<TCache, T> unmap) :
				this(get, set, map, Full(unmap))
			{
			}

			private ReadWriteConvertProperty(GetFunc<TCache> get, SetAction<TCache> set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap) :
				base(null, null, NoContext(get), NoContext(set), map, unmap)
			{
				if (get == null) throw new ArgumentNullException("get");
				if (set == null) throw new ArgumentNullException("set");
				if (map == null) throw new ArgumentNullException("map");
				if (unmap == null) throw new ArgumentNullException("unmap");
			}
		}

		private partial class ReadWriteConvertProperty<TContext, TCache, T>
		{
			/// <summary>
			/// Each overload converts set and unmap to their full forms and forwards to a
			/// constructor that checks every callback. An Ex action setter becomes
			/// SetInContextActionEx2 and ends in the constructor that wraps it to return true.
			/// </summary>
			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> get, SetInContextAction<TContext, TCache> set, MapFunc<TCache, T> map, UnmapFunc<TCache, T> unmap) :
				this(newContext, saveContext, get, Full(set), map, Full(unmap))
			{
			}

			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> get, SetInContextAction<TContext, TCache> set, MapFunc<TCache, T> map, UnmapFuncEx<TCache, T> unmap) :
				this(newContext, saveContext, get, Full(set), map, Full(unmap))
			{
			}

			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> get, SetInContextAction<TContext, TCache> set, MapFunc<TCache, T> map, UnmapFuncEx2<TCache, T> unmap) :
				this(newContext, saveContext, get, Full(set), map, Full(unmap))
			{
			}

			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> get, SetInContextAction<TContext, TCache> set, MapFunc<TCache, T> map, UnmapFuncEx3<TCache, T> unmap) :
				this(newContext, saveContext, get, Full(set), map, Full(unmap))
			{
			}

			/// <summary>
			/// unmap is already in the full form, so it is passed on unchanged.
			/// </summary>
			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> get, SetInContextAction<TContext, TCache> set, MapFunc<TCache, T> map, UnmapFuncEx4<TCache, T> unmap) :
				this(newContext, saveContext, get, Full(set), map, unmap)
			{
			}

			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> get, SetInContextActionEx<TContext, TCache> set, MapFunc<TCache, T> map, UnmapFunc<TCache, T> unmap) :
				this(newContext, saveContext, get, Full(set), map, Full(unmap))
			{
			}

			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> get, SetInContextActionEx<TContext, TCache> set, MapFunc<TCache, T> map, UnmapFuncEx<TCache, T> unmap) :
				this(newContext, saveContext, get, Full(set), map, Full(unmap))
			{
			}

			public ReadWriteConvertProperty(NewContextFunc<TContext> newContext, SaveContextAction<TContext> saveContext, GetFromContextFunc<TContext, TCache> get, SetInContextActionEx<TContext, TCache> set, MapFunc<TCache, T> map, UnmapFuncEx2<TCache, T> unmap) :
				this(newContext, saveContext, get, Full(set), map, Full(unmap))
			{
			}
		}
	}
}
