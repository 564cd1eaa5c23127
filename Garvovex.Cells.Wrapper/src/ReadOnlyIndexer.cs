/*
 * Abstract get-only indexers with two keys or one key, returning T.
 */
namespace Garvovex.Cells.Wrapper
{
    public abstract class ReadOnlyIndexer<T, I1, I2>
    {
        public abstract T this[I1 index1, I2 index2] { get; }
    }

    public abstract class ReadOnlyIndexer<T, I>
    {
        public abstract T this[I index] { get; }
    }
}
