/*
 * Validation attribute that accepts a value only when it equals one of the strings given to its
 * constructor.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Model.Validation
{
    public sealed class AllowedValuesAttribute : ValidationAttribute
    {
        private readonly string[] _args;

        public AllowedValuesAttribute(params string[] args)
        {
            _args = args;
        }

        public override bool IsValid(object value)
        {
            // A value that is not a string makes the cast throw. Null passes only when null was
            // among the allowed strings.
            return _args.Contains((string)value);
        }
    }
}
