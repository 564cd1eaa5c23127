using System.Threading.Tasks;

namespace Garvovex
{
	/// <summary>
	/// A cached property as CachingProperty builds it: the value is read from its source once and
	/// kept until the cache is reset.
	/// </summary>
	public interface IProperty
	{
		bool IsCached { get; }
		bool IsInitial { get; }
		void ResetCache();
		void RestoreInitialValue();
		void CacheInitialValue();
		double ElaspedGetMilliseconds { get; }
		double ElaspedSetMilliseconds { get; }
	}

	/// <summary>
	/// The cached (stored) form of a property's value.
	/// </summary>
	public interface IPropertyCache<T> : IProperty
	{
		T Cache { get; set; }
		T GetCache();
		Task<T> GetCacheAsync(bool deferExecution = true);
	}

	public interface IReadProperty<T> : IProperty
	{
		T Value { get; }
		Task<T> GetValueAsync(bool deferExecution = true);
		IPropertyCache<T> PropertyCache { get; }
	}

	/// <summary>
	/// A property that caches a TCache and hands out the T mapped from it.
	/// </summary>
	public interface IReadProperty<TCache, T> : IReadProperty<T>
	{
		new IPropertyCache<TCache> PropertyCache { get; }
	}

	public interface IReadWriteProperty<T> : IReadProperty<T>
	{
		new T Value { get; set; }
	}

	public interface IReadWriteProperty<TCache, T> : IReadProperty<TCache, T>, IReadWriteProperty<T>
	{
	}

	public enum PropertyVerifySet
	{
		None,
		Read
	}
}
