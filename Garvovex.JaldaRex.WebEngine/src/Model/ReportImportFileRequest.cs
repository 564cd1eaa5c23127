/*
 * Carries an uploaded file's id, its password and an app id for a report import.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class ReportImportFileRequest
    {
        public Guid FileId { get; set; }
        public string Password { get; set; }
        public Guid AppId { get; set; }
    }
}
