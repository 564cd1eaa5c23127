/*
 * Reads and saves the JWT configuration, checking a permission on the Settings section before each
 * call: View for reads and Edit for writes. Get returns the first stored record, or a new default
 * object when none exists. Update first checks that the key material can be built, so an invalid
 * certificate never reaches SaveOrUpdate.
 */
using Garvovex.JaldaRex.Repo.Model;
using NHibernate.Linq;
using System;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class JwtConfigurationService : BaseService, IJwtConfigurationService
    {
        private readonly IAuthorizationService _authorizationService;

        public JwtConfigurationService(ISessionManager sessionManager, IAuthorizationService authorizationService) : base(sessionManager)
        {
            _authorizationService = authorizationService;
        }

        public JwtConfiguration Get()
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.View);
            var jwtConfiguration = GetSession().Query<JwtConfiguration>().FirstOrDefault();
            // When the table is empty a new, unsaved instance is returned, so callers never
            // receive null from this method.
            return jwtConfiguration ?? new JwtConfiguration();
        }

        public bool Update(JwtConfiguration t)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);
            ValidateCertificate(t);
            GetSession().SaveOrUpdate(t);

            return true;
        }

        public void ValidateCertificate(JwtConfiguration t)
        {
            try
            {
                // tries to build the key out of certificate/privatekey/passphrase
                t.KeyFromCertificate();
            }
            catch (Exception)
            {
                // Any failure while building the key is reported as the same InvalidCertificate
                // service error, and the original exception is not passed on.
                throw new ServiceException("Invalid certificate", ServiceExceptionCode.InvalidCertificate);
            }
        }
    }
}
