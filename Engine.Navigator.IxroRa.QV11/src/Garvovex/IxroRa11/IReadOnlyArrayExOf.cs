/*
 * Adds lookup and copying to the read-only array: index search, a membership test, and copying
 * into an array from a given offset.
 */
namespace Garvovex.IxroRa11
{
    public interface IReadOnlyArrayExOf<TIxroRaItem> : IReadOnlyArrayOf<TIxroRaItem> where TIxroRaItem : class
    {
        int IndexOf(TIxroRaItem item);

        bool Contains(TIxroRaItem item);

        void CopyTo(TIxroRaItem[] array, int arrayIndex);
    }
}
