/*
 * Adds a Guid identifier to the name, extension and size inherited from File.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class FileUpload : File
    {
        public Guid Id { get; set; }
    }
}
