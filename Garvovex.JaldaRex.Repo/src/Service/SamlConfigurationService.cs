/*
 * Serves SAML configurations through the shared CRUD base and puts a Settings permission check in
 * front of each inherited operation: View for paging and Get, Edit for create, update and delete.
 * Create and Update check permission first and then run Validate, which rejects a duplicate
 * EntityId or an unparsable ServiceProviderUri before base validation. The lookups by portal and
 * by entity ID query the session without a permission check. Metadata support reads the stored
 * identity-provider file and checks uploaded metadata XML.
 */
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.SAML;
using Garvovex.JaldaRex.Repo.Utils;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ComponentSpace.SAML2.Schemas;
using NHibernate.Linq;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class SamlConfigurationService : BaseCrudService<SamlConfiguration>, ISamlConfigurationService
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IFileService _fileService;

        public SamlConfigurationService(ISessionManager sessionManager, QueryUtils queryUtils, IAuthorizationService authorizationService, IFileService fileService) : base(sessionManager, queryUtils)
        {
            _authorizationService = authorizationService;
            _fileService = fileService;
        }

        public override DataPage<SamlConfiguration> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            CheckViewPermission();
            return base.GetDataPage(page, pageSize, sorting, filters);
        }

        public override SamlConfiguration Get(Guid id)
        {
            CheckViewPermission();
            return base.Get(id);
        }
        public override SamlConfiguration Create(SamlConfiguration t)
        {
            CheckEditPermission();
            // Validation runs after the permission check, so a caller without Edit rights gets the
            // authorization failure before any duplicate query.
            Validate(t);
            return base.Create(t);
        }

        public override bool Update(SamlConfiguration t)
        {
            CheckEditPermission();
            Validate(t);
            return base.Update(t);
        }

        /// <summary>
        /// Excluding t.Id lets an update keep its own EntityId, while a different record with the
        /// same EntityId raises DuplicateEntityId. The duplicate check runs first, so a record that
        /// fails both checks reports only the duplicate.
        /// </summary>
        public override void Validate(SamlConfiguration t)
        {
            //ensure entity id is unique
            var entity = GetSession().Query<SamlConfiguration>()
                .Where(c => c.Id != t.Id)
                .FirstOrDefault(c => c.EntityId == t.EntityId);
            if (entity != null)
            {
                throw new ServiceException("EntityId already used", ServiceExceptionCode.DuplicateEntityId);
            }

            try
            {
                // Only parsing matters here. A null or relative value throws and is rethrown as
                // InvalidSamlSpUrl with the parser's message.
                var _ = new Uri(t.ServiceProviderUri);
            }
            catch (Exception e)
            {
                throw new ServiceException(e.Message, ServiceExceptionCode.InvalidSamlSpUrl, e);
            }

            base.Validate(t);
        }

        public IList<SamlConfiguration> GetByPortal(SamlPortal portal)
        {
            // Only configurations with an identity-provider metadata file are returned, sorted by
            // Name.
            return GetSession().Query<SamlConfiguration>()
                .Where(c => c.Portal == portal)
                .Where(c => c.IdentityProviderMetadata != null)
                .OrderBy(c => c.Name).ToList();
        }

        public SamlConfiguration GetByEntityId(string entityId)
        {
            // Returns null when no configuration has this EntityId.
            return GetSession().Query<SamlConfiguration>()
                .FirstOrDefault(c => c.EntityId == entityId);

        }

        public Stream ReadMetadataFile(SamlConfiguration samlConfiguration)
        {
            // A missing metadata file fails with a plain Exception, not a ServiceException.
            if (samlConfiguration.IdentityProviderMetadata == null)
            {
                throw new Exception(string.Format("SAML configuration '{0}' is missing Identity Provider Metadata", samlConfiguration.Name));
            }

            var id = samlConfiguration.IdentityProviderMetadata.Id;
            return _fileService.Read(id);
        }

        /// <summary>
        /// Returns true only when the XML loads, the validator reports no errors or warnings, and
        /// both SamlSupport readers succeed. errorMessage carries a load failure or the first
        /// validator error. warningMessages is set only when warnings alone stop validation, and
        /// errorMessage then stays null.
        /// </summary>
        public bool ValidateSamlMetadata(Stream stream, out string errorMessage, out string[] warningMessages)
        {
            errorMessage = null;
            warningMessages = null;

            SAMLValidator validator = new SAMLValidator();

            var metadataDoc = new XmlDocument
            {
                PreserveWhitespace = true,
                XmlResolver = null // note: Prevent XmlDocument from resolving external resources such as ".dtd" files
            };
            try
            {
                metadataDoc.Load(stream);
            }
            catch (Exception exception)
            {
                errorMessage = string.Format("The loading of the xml document caused and exception: {0}.", exception.Message);
                return false;
            }
            
            
            bool result = validator.Validate(metadataDoc);
            var validationErrors = validator.Errors;
            var validationWarnings = validator.Warnings;
            // Errors are checked before warnings, so when both exist only the first error is
            // reported and warningMessages stays null.
            if (validationErrors.Length != 0)
            {
                errorMessage = validationErrors[0].Message;
                return false;
            }

            if (validationWarnings.Length != 0)
            {
                warningMessages = validationWarnings.Select(w => w.Message).ToArray();
                return false;
            }

            // Both readers receive the stream that Load has already consumed, so it is rewound
            // before each one. A throw here returns false with no error
            // message.
            try
            {
                //just make sure these methods doesn't throw while reading
                stream.Position = 0;
                // Setting Position needs a seekable stream; a non-seekable one throws and ends in
                // the false return below.
                SamlSupport.ReadHttpRedirectUrl(stream);
                stream.Position = 0;
                SamlSupport.ReadX509Certificates(stream);
                
            }
            catch (Exception)
            {
                return false;
            }
            // The validator's result is returned as is, so a false result with empty error and
            // warning lists gives false with both out values null.
            return result;

        }

        /// <summary>
        /// Deletion goes through this override, so it needs Edit permission like create and update.
        /// </summary>
        protected override SamlConfiguration OnDelete(Guid id)
        {
            CheckEditPermission();
            return base.OnDelete(id);
        }

        private void CheckEditPermission()
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit);
        }

        private void CheckViewPermission()
        {
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.View);
        }
    }
}
