/*
 * Data kinds a query filter field can hold, String at 0.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum QueryFilterFieldType
    {
        String,
        DateTime,
        Boolean,
        Number,
        Guid,
        Enum
    }
}
