/*
 * Gives FolderDestination entities plain CRUD through BaseCrudService, without permission
 * filtering and with no overridden steps.
 */
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class FolderDestinationService : BaseCrudService<FolderDestination>, IFolderDestinationService
    {
        public FolderDestinationService( ISessionManager sessionManager, QueryUtils queryUtils ) : base( sessionManager, queryUtils )
        {
        }
    }
}
