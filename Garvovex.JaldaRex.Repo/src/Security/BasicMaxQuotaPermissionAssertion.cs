/*
 * Describes a quota permission by action name and default quota. CreateResolver hands both to a
 * DefaultMaxQuotaPermissionResolver, which recognises "D" and "I" besides numbers.
 */
namespace Garvovex.JaldaRex.Repo.Security
{
    public class BasicMaxQuotaPermissionAssertion : IPermissionAssertion<int>, IHasAclAction
    {
        public static readonly string Default = "D";

        public static readonly string Inherit = "I";

        private readonly string _action;
        private readonly int _defaultQuota;

        public BasicMaxQuotaPermissionAssertion(string action, int defaultQuota)
        {
            _action = action;
            _defaultQuota = defaultQuota;
        }

        public string Action
        {
            get { return _action; }
        }

        /// <summary>
        /// Each call returns a new resolver carrying this action and default.
        /// </summary>
        public IPermissionResolver<int> CreateResolver()
        {
            return new DefaultMaxQuotaPermissionResolver(_action, _defaultQuota);
        }
    }
}
