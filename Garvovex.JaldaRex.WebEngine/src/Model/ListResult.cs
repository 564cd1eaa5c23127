
/*
 * Two generic page envelopes: one holds items and a total plus a code and message, the other holds
 * items, a total, an offset and a limit.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class PagedResponse<T>
    {
        public T[] List;
        public int Total;
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public class ApiPagedResponse<T>
    {
        public T[] Items;
        public int TotalItems;
        public int Offset;
        public int Limit;
    }
}
