/*
 * Reads the JwtConfiguration with a keyless Get, and Update reports its outcome as a bool.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IJwtConfigurationService
    {
        JwtConfiguration Get();
        bool Update(JwtConfiguration t);
    }
}
