/*
 * Carries a role across the API as a plain data object whose properties each read and write one
 * private field.
 */
using Garvovex.JaldaRex.WebEngine.Swagger;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiRole
    {
        private Guid id;
        private string name;
        private string description;
        /// <summary>
        /// All four flags are non-nullable bools, so a JSON body that omits one leaves it false,
        /// and a receiver cannot tell "not sent" from "false".
        /// </summary>
        private bool enabled;
        private bool hasAllActions;
        private bool hasAllApps;
        private bool isSystemRole;

        [SwaggerProperty("The unique identifier of the role.")]
        public Guid Id
        {
            get => id;
            set => id = value;
        }

        [SwaggerProperty("The name of the role.")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [SwaggerProperty("The description of the role.")]
        public string Description
        {
            get => description;
            set => description = value;
        }

        [SwaggerProperty("Indicates whether this role is enabled (true) or disabled.")]
        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        /// <summary>
        /// HasAllActions and HasAllApps are stored independently; nothing in this class relates
        /// them to each other or to Enabled.
        /// </summary>
        [SwaggerProperty("Indicates whether this role contains all possible actions.")]
        public bool HasAllActions
        {
            get => hasAllActions;
            set => hasAllActions = value;
        }

        [SwaggerProperty("Indicates whether this role is related to all apps.")]
        public bool HasAllApps
        {
            get => hasAllApps;
            set => hasAllApps = value;
        }

        [SwaggerProperty("Indicates whether this role is a system role.")]
        public bool IsSystemRole
        {
            get => isSystemRole;
            set => isSystemRole = value;
        }
    }
}
