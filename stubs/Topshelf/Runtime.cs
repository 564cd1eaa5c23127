// Stands in for Topshelf.Runtime: the WebEngine (020) imports the namespace; the host's names are
// read through HostSettings.
namespace Topshelf.Runtime
{
    public interface HostSettings
    {
        string ServiceName { get; }
        string DisplayName { get; }
        string Description { get; }
    }
}
