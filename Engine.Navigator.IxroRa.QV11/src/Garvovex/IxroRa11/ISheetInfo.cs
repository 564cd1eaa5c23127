/*
 * Pairs a Sheet with its id and its position.
 */
#pragma warning disable 1591


namespace Garvovex.IxroRa11
{
    internal interface ISheetInfo
    {
        Sheet Sheet { get; }

        string Id { get; }

        int Position { get; }
    }
}
