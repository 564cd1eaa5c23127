namespace Garvovex.Utilities
{
    /// <summary>
    /// A key paired with the row kept under it, as the row collection snapshots its cache before
    /// re-keying.
    /// </summary>
    public class g<TKey, TRow>
    {
        public g(TKey key, TRow row)
        {
            Key = key;
            Row = row;
        }

        public TKey Key { get; }
        public TRow Row { get; }
    }
}
