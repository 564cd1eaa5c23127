/*
 * Issues short-lived tokens that let a report designer session open for a user, and redeems each
 * token once. NewToken checks the current user's EditTemplate permission on the report's app, then
 * stores the user, report and expiry in the shared cache under a new Guid. GetUserId removes that
 * entry, validates it, makes its user current and repeats the permission check. A token is removed
 * on its first redemption attempt, whether or not that attempt succeeds.
 */
using System;
using System.Security;
using Autofac;

namespace Garvovex.JaldaRex.Repo.Service.Designer {
    public class DesignerTokenService : BaseService, IDesignerTokenService {
        /// <summary>
        /// Tokens live 180 seconds from issue.
        /// </summary>
        const double DefaultSecondsLife = 3 * 60;

        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationService _authorizationService;
        private readonly IDictionaryCache<DesingerLoginRequest> _cache;

        public DesignerTokenService(ISessionManager sessionManager, IDictionaryCache<DesingerLoginRequest> cache, IAuthenticationService authenticationService, IAuthorizationService authorizationService) : base(sessionManager) {
            _cache = cache;
            _authenticationService = authenticationService;
            _authorizationService = authorizationService;
        }

        public Guid? GetUserId(Guid cacheKey) {
            var request = _cache.Get(cacheKey);
            // The entry is deleted before any check, so a token cannot be retried after a failed
            // redemption.
            _cache.Delete(cacheKey);

            if (request == null) {
                throw new SecurityException("Token is invalid.");
            }

            // IsExpired uses >=, so a token presented exactly at ExpireOn is already rejected.
            if (request.IsExpired) {
                throw new SecurityException("Token expired.");
            }

            var report = GetSession().Get<Model.Report>(request.ReportId);
            if (report == null) {
                throw new SecurityException("report not found");
            }

            var user = GetSession().Get<Model.User>(request.UserId);
            if (user == null) {
                throw new SecurityException("user not found");
            }
           
            // The stored user is made current so that the permission check evaluates that user. On
            // failure the current user is reset to null so the rejected user does not stay signed
            // in. On success it stays set.
            try {
                _authenticationService.SetCurrentUser(user);
                _authorizationService.CheckAppPermission(report.App.Id, Model.ActionSection.Report, Model.ActionName.EditTemplate);
            } catch(Exception) {
                _authenticationService.SetCurrentUser(null);
                throw;
            }
            
            return request.UserId;
        }

        public Guid NewToken(Guid reportId) {
            // Expired requests that were never redeemed are removed only here, each time a token
            // is issued.
            _cache.DeleteExpired();

            var reportToDesign = GetSession().Get<Model.Report>(reportId);
            if (reportToDesign == null) {
                throw new ServiceException("report not found", ServiceExceptionCode.ResourceNotFound);
            }

            // Throws for a user without the permission, so no cache entry or token is created.
            _authorizationService.CheckAppPermission(reportToDesign.App.Id, Model.ActionSection.Report, Model.ActionName.EditTemplate);
            var request = new DesingerLoginRequest {
                UserId = _authenticationService.GetCurrentUserId(),
                ReportId = reportId,
                ExpireOn = DateTime.UtcNow.Add(TimeSpan.FromSeconds(DefaultSecondsLife)),
            };

            return _cache.Put(request);
        }
    }

    /// <summary>
    /// Cache entry behind a designer token. ExpireOn is in UTC and compared against
    /// DateTime.UtcNow.
    /// </summary>
    public class DesingerLoginRequest : IDictionaryCacheItem {
        public Guid UserId { get; set; }
        public Guid ReportId { get; set; }
        public virtual DateTime ExpireOn { get; set; }
        public bool IsExpired { get { return DateTime.UtcNow >= this.ExpireOn; } }
    }

}
