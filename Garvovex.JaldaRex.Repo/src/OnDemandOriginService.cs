/*
 * CRUD service for on-demand origins that puts a permission check in front of each operation.
 * Reads need Settings View, and create, update and delete need Settings Edit. Before saving,
 * create and update cut the address down to its scheme and authority. The two-argument base
 * constructor leaves the CRUD permission filter null, so these checks are the only permission
 * gates.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo
{
    public class OnDemandOriginService : BaseCrudService<OnDemandOrigin>, IOnDemandOriginService, ICrudPagedService<OnDemandOrigin>
    {
        private readonly IAuthorizationService _authorizationService;

        public OnDemandOriginService(ISessionManager sessionManager, QueryUtils queryUtils, IAuthorizationService authorizationService) : base(sessionManager, queryUtils)
        {
            _authorizationService = authorizationService;
        }

        /// <summary>
        /// Checks View before the base paging query runs. No per-row filter applies here.
        /// </summary>
        public override DataPage<OnDemandOrigin> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.View);
            return base.GetDataPage(page, pageSize, sorting, filters);
        }

        public override OnDemandOrigin Get(Guid id)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.View);
            return base.Get(id);
        }

        /// <summary>
        /// The address is normalised before the base call, so the stored Address is always the
        /// cut-down form or the call fails.
        /// </summary>
        public override OnDemandOrigin Create(OnDemandOrigin t)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);
            SanitizeOriginAddress(t);
            return base.Create(t);
        }

        public override bool Update(OnDemandOrigin t)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);
            SanitizeOriginAddress(t);
            return base.Update(t);
        }

        /// <summary>
        /// The base Delete calls this, and the base OnDelete loads the entity through the Get
        /// override. A delete therefore passes both the Edit and the View check.
        /// </summary>
        protected override OnDemandOrigin OnDelete(Guid id)
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);
            return base.OnDelete(id);
        }

        /// <summary>
        /// The address must be an absolute URI; a relative, malformed or null address throws
        /// ServiceException. GetLeftPart(Authority) keeps scheme, host and any port and drops path,
        /// query and fragment.
        /// </summary>
        private void SanitizeOriginAddress(OnDemandOrigin o)
        {
            Uri uri;
            if (!Uri.TryCreate(o.Address, UriKind.Absolute, out uri))
            {
                throw new ServiceException("Invalid address for trusted origin", ServiceExceptionCode.GenericError);
            }

            o.Address = uri.GetLeftPart(UriPartial.Authority);
        }
    }
}
