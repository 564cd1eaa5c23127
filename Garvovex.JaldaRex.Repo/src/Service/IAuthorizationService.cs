/*
 * Answers and enforces permissions, each given as an ActionSection plus an ActionName pair, either
 * globally or within one app. Has methods return a bool; Check methods take an optional violation
 * message instead. Every Has and Check method comes both with and without a userId.
 * GetAllPermissionsForApp builds a map from section to action to bool for a nullable app id, and
 * GetUserList returns the users for one app permission.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IAuthorizationService
    {
        bool HasAppPermission(Guid userId, Guid appId, ActionSection section, ActionName action);
        bool HasAppPermission(Guid appId, ActionSection section, ActionName action);

        bool HasPermission(Guid userId, ActionSection section, ActionName action);
        bool HasPermission(ActionSection section, ActionName action);

        void CheckPermission(Guid userId, ActionSection section, ActionName action, string violationMessage = null);
        void CheckPermission(ActionSection section, ActionName action, string violationMessage = null);

        void CheckAppPermission(Guid userId, Guid appId, ActionSection section, ActionName action, string violationMessage = null);
        void CheckAppPermission(Guid appId, ActionSection section, ActionName action, string violationMessage = null);

        Dictionary<ActionSection, Dictionary<ActionName, bool>> GetAllPermissionsForApp(Guid? appId);
        List<User> GetUserList(Guid appId, ActionSection section, ActionName action);
    }
}
