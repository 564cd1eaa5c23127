/*
 * Filter field variant whose data connection is a report import connection.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class ImportFilterField : BaseFilterField
    {
        public ReportImportDataConnection DataConnection { get; set; }
    }

}
