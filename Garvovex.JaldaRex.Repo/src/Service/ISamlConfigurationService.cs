/*
 * Paged CRUD and validation for SAML configurations. It supports lookup by entity id or portal and
 * reads the stored metadata file as a stream. A metadata check returns one error string and an
 * array of warnings through out parameters.
 */
using System.Collections.Generic;
using System.IO;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ISamlConfigurationService : ICrudPagedService<SamlConfiguration>,
        IModelValidationService<SamlConfiguration>
    {
        SamlConfiguration GetByEntityId(string entityId);
        Stream ReadMetadataFile(SamlConfiguration samlConfiguration);
        IList<SamlConfiguration> GetByPortal(SamlPortal portal);
        bool ValidateSamlMetadata(Stream stream, out string errorMessage, out string[] warningMessages);
    }
}
