/*
 * Restore-verb command-line options that add the archive path and the PostgreSQL bin folder to the
 * shared Options. Both setters normalize the value the parser assigns, and GetUsage builds help
 * text from the option attributes.
 */
using System.Diagnostics;
using CommandLine;
using CommandLine.Text;
using Garvovex.JaldaRex.Common.Configuration;

namespace Garvovex.JaldaRex.Manager
{
    [Verb("restore", HelpText = "Restores the database and file system resources from a zip archive.")]
    public class RestoreSubOptions : Options
    {
        private string _backupFilePath;

        [Option('f', "filepath", Required = true, HelpText = "The path to the backup archive.")]
        public string BackupFilePath
        {
            get => _backupFilePath;
            set
            {
                // The raw value goes through CommandLineUtils.Unquote first and then has
                // environment variables such as %TEMP% expanded, so the getter returns the
                // expanded form.
                _backupFilePath = System.Environment.ExpandEnvironmentVariables(CommandLineUtils.Unquote(value));
            }
        }

        private string _pgFolder;

        [Option('p', "pg-folder", Required = true, HelpText = "The path to PostgreSQL bin folder.")]
        public string PgFolder
        {
            get => _pgFolder;
            set
            {
                _pgFolder = System.Environment.ExpandEnvironmentVariables(CommandLineUtils.Unquote(value));
            }
        }

        public string GetUsage()
        {
            var helpText = new HelpText
            {
                AdditionalNewLineAfterOption = true,
                AddDashesToOption = true
            };
            helpText.AddPreOptionsLine($@"Usage: {Process.GetCurrentProcess().MainModule} restore");
            helpText.AddOptions(new Parser().ParseArguments<RestoreSubOptions>(new string[0]));
            // HelpText converts implicitly to string here.
            return helpText;
        }

    }
}
