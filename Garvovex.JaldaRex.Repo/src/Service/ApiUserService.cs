using System;
using NHibernate;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
	/// <summary>
	/// Service that extends the base <see cref="IUserService"/> methods for the API.
	/// </summary>
	public class ApiUserService : UserService, IApiUserService
	{
		public ApiUserService(IAuthenticationService authenticationService, IAuthorizationService authorizationService, IEmailService emailService, ISessionManager sessionManager, QueryUtils queryUtils, SecurityUtils securityUtils, ICrudPermissionFilter<User> permissionFilter, ILicenseService licenseService) : base(authenticationService, authorizationService, emailService, sessionManager, queryUtils, securityUtils, permissionFilter, licenseService)
		{
		}

		/// <summary>
		/// Update a user after checking that all of its fields are set.
		/// </summary>
		/// <param name="u">The user to be updated.</param>
		/// <returns>Indication whether the user has been updated.</returns>
		protected override bool OnUpdate(User u)
		{
			// The stored user is loaded first so an unknown id is reported as ResourceNotFound
			// before the field checks run.
			ISession session = GetSession();
			User user = session.Get<User>(u.Id);
			if (user == null)
			{
				throw new ServiceException("User not found, incorrect id", ServiceExceptionCode.ResourceNotFound);
			}
			// Every listed field must be present on update; an empty string passes this check,
			// only null is rejected.
			if (u.Email == null || u.Password == null || u.Name == null || u.DomainAccount == null || u.Timezone == null || u.Locale == null || u.Folder == null || u.SubFolder == null)
			{
				throw new ServiceException("Malformed parameters", ServiceExceptionCode.MalformedParameters);
			}
			// Password change is always forced on an API update.
			u.ChangePassword = true;
			try
			{
				return ValidateFieldsOnApiUpdate(user, u);
			}
			catch (ServiceException)
			{
				throw new ServiceException("Malformed parameters", ServiceExceptionCode.MalformedParameters);
			}
		}

		/// <summary>
		/// Create a user after checking the required fields.
		/// </summary>
		/// <param name="u">The user to be created.</param>
		/// <returns>The created user</returns>
		public override User OnCreate(User u)
		{
			// On create, Name must also be non-empty, while Email, Password and Timezone only need
			// to be non-null.
			if (u.Timezone == null || u.Email == null || String.IsNullOrEmpty(u.Name) || u.Password == null)
			{
				throw new ServiceException("Malformed parameters", ServiceExceptionCode.MalformedParameters);
			}
			try
			{
				return base.OnCreate(u);
			}
			catch (ServiceException)
			{
				throw new ServiceException("Malformed parameters", ServiceExceptionCode.MalformedParameters);
			}
		}
	}
}
