namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Handle information to access and authenticate on a IxroRa Document
    /// </summary>
    /// <see cref="IxroRaConnection" />
    /// <seealso cref="Garvovex.JaldaRex.Repo.Model.IxroRaConnection" />
    public class IxroRaLocalConnection : IxroRaConnection
    {
    }
}
