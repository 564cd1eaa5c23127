/*
 * Checks whether a stream's content matches the given file extension.
 */
using System.IO;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public interface IFileChecker
    {
        bool CheckContentMatching(Stream stream, string fileExtension);
    }
}
