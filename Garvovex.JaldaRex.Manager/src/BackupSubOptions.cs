/*
 * Defines the "backup" command-line verb, with an optional archive path and a required PostgreSQL
 * bin folder. The archive path defaults to a timestamped zip in the current directory. Both
 * setters pass the raw value through CommandLineUtils.Unquote and then expand environment
 * variables such as %TEMP% before storing it. GetUsage builds help text by parsing an empty
 * argument list against this class.
 */
using System;
using System.Diagnostics;
using System.IO;
using CommandLine;
using CommandLine.Text;
using Garvovex.JaldaRex.Common.Configuration;

namespace Garvovex.JaldaRex.Manager
{

    [Verb("backup", HelpText = "Creates a backup of the database and file system resources into a zip archive.")]
    public class BackupSubOptions : Options
    {
        /// <summary>
        /// The default is fixed when the options object is built. For example, at 14:05:09 on a
        /// given day the name is "&lt;yyyyMMdd&gt;140509_jaldarex_backup.zip" under ".".
        /// </summary>
        string _backupFilePath = Path.Combine(".", string.Format("{0:yyyyMMddHHmmss}_jaldarex_backup.zip", DateTime.Now));
        private string _pgFolder;

        [Option('f', "filepath", Required = false, HelpText = @"The path to the backup file.")]
        public string BackupFilePath
        {
            get { return _backupFilePath; }
            set { _backupFilePath = Environment.ExpandEnvironmentVariables(CommandLineUtils.Unquote(value)); }
        }
        
        [Option('p', "pg-folder", Required = true, HelpText = @"The path to PostgreSQL bin folder.")]
        public string PgFolder
        {
            get { return _pgFolder; }
            set { _pgFolder = Environment.ExpandEnvironmentVariables(CommandLineUtils.Unquote(value)); }
        }
        
        public string GetUsage()
        {
            var help = new HelpText { AdditionalNewLineAfterOption = true, AddDashesToOption = true };
            help.AddPreOptionsLine(string.Format("Usage: {0} backup", Process.GetCurrentProcess().MainModule));
            // With no arguments the required pg-folder option is missing, so the result is not a
            // parsed one, but AddOptions still lists the options declared on BackupSubOptions.
            help.AddOptions(new Parser().ParseArguments<BackupSubOptions>(new string[0]));

            return help;
        }
    }
}
