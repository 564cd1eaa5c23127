/*
 * Describes a file by name, extension and size in a long.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class File
    {
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public long FileSize { get; set; }
    }
}
