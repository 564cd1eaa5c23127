using CommandLine;
using CommandLine.Text;

namespace Garvovex.JaldaRex.Manager
{
    /// <summary>
    /// Root options object for CommandLineParser. Each verb property is pre-built so that its
    /// defaults exist before parsing.
    /// </summary>
    public class CommandLineOptions
    {
        public CommandLineOptions()
        {
            BackupVerb = new BackupSubOptions();
            RestoreVerb = new RestoreSubOptions();
        }
        
        [VerbOption("restore", HelpText = "Restores the database and file system resources from a zip archive.")]
        public RestoreSubOptions RestoreVerb { get; set; }
        
        [VerbOption("backup", HelpText = "Creates a backup of the database and file system resources into a zip archive.")]
        public BackupSubOptions BackupVerb { get; set; }
        
        [HelpVerbOption]
        public string GetUsage(string verb)
        {
            // The verb may be null, in which case general help is built.
            return HelpText.AutoBuild(this, verb);
        }
    }
}
