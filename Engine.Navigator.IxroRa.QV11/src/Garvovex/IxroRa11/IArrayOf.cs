/*
 * Extends the read-only array with editing. Add and Insert create and return the new item instead
 * of taking one.
 */
namespace Garvovex.IxroRa11
{
    public interface IArrayOf<TIxroRaItem> : IReadOnlyArrayExOf<TIxroRaItem> where TIxroRaItem : class
    {
        TIxroRaItem Add();

        TIxroRaItem Insert(int index);

        void Move(int from, int to);

        void RemoveAt(int index);

        bool Remove(TIxroRaItem item);

        void Clear();

        void CopyFrom(IArrayOf<TIxroRaItem> from);
    }
}
