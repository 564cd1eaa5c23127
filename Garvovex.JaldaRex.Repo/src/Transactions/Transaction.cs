/*
 * Marks a method with transaction options, defaulting to read-write with Required propagation.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Transactions
{
    [AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class Transaction : Attribute
    {
        public bool readOnly = false;
        public TransactionPropagation propagation = TransactionPropagation.Required;
    }
}
