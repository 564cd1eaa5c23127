/*
 * Exposes user management under authorized routes by forwarding each action to generic helpers. A
 * bare-user CRUD helper serves listings, and a nested full-user CRUD controller handles single
 * records, writes, and bulk enable, disable and delete. Child controllers handle group and role
 * assignment, and a subset helper serves the notIds query. The bare helper and the subset helper
 * are built from factories bound to the same user service, while the nested and child controllers
 * arrive ready-made from the container. The nested class adds current-user lookup and settings
 * updates on top of the inherited CRUD actions.
 */
using Autofac;
using Autofac.Integration.WebApi;
using AutoMapper;
using Garvovex.JaldaRex.WebEngine.Model;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize]
    [RoutePrefix("npe/users")]
    public class UsersController : ApiController
    {
        /// <summary>
        /// Adds current-user and settings actions to the inherited CRUD set, and holds the user
        /// service, authentication service and helper those actions need.
        /// </summary>
        public class UserPagedController : CrudPagedController<User, Repo.Model.User>
        {
            private readonly Repo.Service.IAuthenticationService _authenticationService;
            private readonly HttpHelper _helper;
            private IUserService _userService;

            public UserPagedController(Common.Utils.NPLog logger, Repo.Service.ISessionManager sessionManager,
                IMapper mapper,
                IUserService service, Repo.Service.IAuthenticationService authenticationService, 
                HttpHelper helper
            ) : base(logger, sessionManager, mapper, service, helper)
            {
                _userService = service;
                _authenticationService = authenticationService;
                _helper = helper;
            }

            public virtual HttpResponseMessage GetCurrentUser(HttpRequestMessage request)
            {
                return _helper.WithSessionAndErrorHandling<LoginUser, Repo.Model.User>(
                    request,
                    "User not found",
                    () =>
                    {
                        // The user comes from the authentication service rather than from an id,
                        // and is rendered with the LoginUser view type.
                        Repo.Model.User targetT = _authenticationService.GetCurrentUser();
                        
                        return targetT;
                    }
                );
            }

            public virtual HttpResponseMessage UpdateUserSettings(HttpRequestMessage request, User t)
            {
                return _helper.WithSessionAndErrorHandling<BareUser, Repo.Model.User>(
                    request,
                    "User not found",
                    () =>
                    {
                        // The response is built from the same mapped object handed to
                        // UpdateSettings, not from a reload, and is shaped as a BareUser.
                        Repo.Model.User target = Mapper.Map<Repo.Model.User>(t);
                        _userService.UpdateSettings(target);

                        return target;
                    }
                );
            }
        }

        private readonly ICrudPagedController<BareUser, Repo.Model.User> _pagedBareController;
        private readonly UserPagedController _pagedController;

        private readonly CrudChildController<User, BareUserGroup, Repo.Model.User, Repo.Model.UserGroup>
            _groupChildController;

        private readonly CrudChildController<Recipient, BareRole, Repo.Model.Recipient, Repo.Model.Role>
            _roleChildController;

        private readonly PagedController<Repo.Model.Filter, Repo.Model.Filter>.Factory _pagedFilterControllerFactory;
        private readonly SubsetController<BareUser, Repo.Model.User> _subsetController;
        private readonly IRecipientService _recipientService;

        public UsersController(Common.Utils.NPLog logger, Repo.Service.IUserService service,
            Repo.Service.IRecipientService recipientService,
            CrudPagedController<BareUser, Repo.Model.User>.Factory pagedBaredControllerFactory,
            PagedController<Repo.Model.Filter, Repo.Model.Filter>.Factory pagedFilterControllerFactory,
            UserPagedController
                pagedController,
            SubsetController<BareUser, Repo.Model.User>.Factory subsetControllerFactory,
            CrudChildController<User, BareUserGroup, Repo.Model.User, Repo.Model.UserGroup> groupChildController,
            CrudChildController<Recipient, BareRole, Repo.Model.Recipient, Repo.Model.Role>
                roleChildController
        )
        {
            // Bare listings and subset queries both use the injected user service.
            _pagedBareController = pagedBaredControllerFactory(service);
            _pagedController = pagedController;
            _groupChildController = groupChildController;
            _roleChildController = roleChildController;
            _recipientService = recipientService;
            _pagedFilterControllerFactory = pagedFilterControllerFactory;
            _subsetController = subsetControllerFactory(service);
        }

        /// <summary>
        /// The class-level Authorize already covers every action, including those without their own
        /// attribute. The literal "current" segment is matched ahead of the Guid {id} route.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("current")]
        public HttpResponseMessage GetCurrentUser()
        {
            return _pagedController.GetCurrentUser(Request);
        }

        [Authorize]
        [HttpGet]
        [Route("")]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            // Listings return BareUser views, while Get by id below returns the full User through
            // the nested controller.
            return _pagedBareController.Get(Request, page, count, orderBy);
        }

        [Authorize]
        [Route("filter")]
        [HttpPost]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            return _pagedBareController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy,
                filterRequest.Filters.ToArray());
        }

        [Authorize]
        [HttpGet]
        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            return _pagedController.Get(Request, id);
        }

        [Route("")]
        [HttpPost]
        [Authorize]
        public HttpResponseMessage Post(User t)
        {
            return _pagedController.Post(Request, t);
        }

        [Route("{id}")]
        [HttpPut]
        [Authorize]
        public HttpResponseMessage Put(Guid id, User viewModel)
        {
            return _pagedController.Put(Request, id, viewModel);
        }

        [HttpPut]
        [Route("{id}/enable")]
        public HttpResponseMessage Enable(Guid id, User viewModel)
        {
            // The lambda copies only Enabled from the posted model onto the stored user.
            return _pagedController.ChangeAction(Request, id, viewModel, (tv, td) => td.Enabled = tv.Enabled);
        }

        [HttpPost]
        [Route("enableMany")]
        public HttpResponseMessage EnableMany(Guid[] ids)
        {
            // Each listed user is set enabled; DisableMany below differs only in setting the flag
            // to false.
            return _pagedController.ChangeActionMany(Request, ids, t => t.Enabled = true);
        }

        [HttpPost]
        [Route("disableMany")]
        public HttpResponseMessage DisableMany(Guid[] ids)
        {
            return _pagedController.ChangeActionMany(Request, ids, t => t.Enabled = false);
        }

        [Route("{id}/groups")]
        [HttpPut]
        public HttpResponseMessage UpdateGroups(Guid id, Guid[] groupIds)
        {
            // The user id and the list of group ids go to the child controller, which applies the
            // group assignment.
            return _groupChildController.Put(Request, id, groupIds);
        }

        [Route("{id}/roles")]
        [HttpPut]
        public HttpResponseMessage UpdateRoles(Guid id, Guid[] roleIds)
        {
            // Roles go through a child controller typed on Recipient and Role rather than User,
            // with the route id as the parent.
            return _roleChildController.Put(Request, id, roleIds);
        }

        [Authorize]
        [Route("settings")]
        [HttpPut]
        public HttpResponseMessage UpdateSettings(User viewModel)
        {
            // The literal "settings" segment is matched ahead of the {id} PUT route. No id is
            // taken, and the nested controller saves the posted user through UpdateSettings.
            return _pagedController.UpdateUserSettings(Request, viewModel);
        }

        [HttpDelete]
        [Route("{id}")]
        [Authorize]
        public HttpResponseMessage Delete(Guid id)
        {
            return _pagedController.Delete(Request, id);
        }

        [HttpPost]
        [Route("deleteMany")]
        [Authorize]
        public HttpResponseMessage DeleteMany(Guid[] ids)
        {
            return _pagedController.DeleteMany(Request, ids);
        }
        
        [Route("notIds")]
        [HttpPost]
        public HttpResponseMessage NotIds(FilterRequest filterRequest)
        {
            // Filters must be non-null for ToArray. The request's Ids, page, count and orderBy go
            // to the subset helper, which lowers the page by one and parses the order string.
            return _subsetController.NotIds(Request, filterRequest.Ids, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }
    }
}
