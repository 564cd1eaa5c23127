/*
 * The usual transaction propagation modes, covering whether work needs, joins, starts, suspends or
 * forbids a transaction.
 */
namespace Garvovex.JaldaRex.Repo.Transactions
{
    public enum TransactionPropagation
    {
        Mandatory,
        Never,
        NotSupported,
        Required,
        RequiresNew,
        Supports
    }
}
