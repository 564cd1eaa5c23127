namespace Garvovex.JaldaRex.Repo.Security
{
    /// <summary>
    /// Class that holds the Allow/Deny actions that be mapped in a IPermissionAsserion and then resolved in a IPermissionResolver
    /// </summary>
    public class BasicAllowDenyPermissionAssertion : IPermissionAssertion<bool>, IHasAclAction
    {
        /// <summary>
        /// Stored ACL codes. Allow and Deny decide outright, Default uses the assertion's default,
        /// and Inherit defers to the user's groups.
        /// </summary>
        public static readonly string Allow = "A";

        public static readonly string Default = "D";

        public static readonly string Deny = "X";

        public static readonly string Inherit = "I";

        private readonly string _action;
        private readonly bool _defaultValue;

        public BasicAllowDenyPermissionAssertion(string action, bool defaultValue)
        {
            _action = action;
            _defaultValue = defaultValue;
        }

        public string Action
        {
            get { return _action; }
        }

        /// <summary>
        /// Each call returns a new resolver bound to this action and default.
        /// </summary>
        public IPermissionResolver<bool> CreateResolver()
        {
            return new DefaultAllowDenyPermissionResolver(_action, _defaultValue);
        }
    }
}
