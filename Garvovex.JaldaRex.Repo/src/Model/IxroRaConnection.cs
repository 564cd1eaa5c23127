using Engine.Navigator.IxroRa;

// ReSharper disable once CheckNamespace
namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Provides information to access and autenticate a IxroRa Document
    /// </summary>
    public class IxroRaConnection
    {
        /// <summary>
        /// URL of Garvovex Navigator where the IxroRa Document is published
        /// </summary>
        public virtual string Navigator { get; set; }

        /// <summary>
        /// Path of IxroRa Document
        /// </summary>
        public virtual string DocumentPath { get; set; }

        /// <summary>
        /// Username used to authenticate user on IxroRa Document 
        /// </summary>
        public virtual string Username { get; set; }

        /// <summary>
        /// Password associated to the username used to authenticate the user on IxroRa Document
        /// </summary>
        public virtual string Password { get; set; }

        /// <summary>
        /// Flag indicatng if a password change attempt has to be executed when login fails
        /// </summary>
        public virtual bool ChangePassword { get; set; }

        /// <summary>
        /// Type of authentication
        /// </summary>
        public virtual string AuthenticationType { get; set; }

        /// <summary>
        /// Does the instance of IxroRa Document requires authentication
        /// </summary>
        public virtual IxroRaAutheticationType HasAuthentication { get; set; }
    }
}
