/*
 * Holds the inputs to an app import: the interchange data stream and the app name.
 */
using System.IO;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AppImportSettings
    {
        public Stream InterchangeFileStream { get; set; }
        public string AppName { get; set; }
    }
}
