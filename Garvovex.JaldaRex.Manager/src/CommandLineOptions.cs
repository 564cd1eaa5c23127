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
        
        public RestoreSubOptions RestoreVerb { get; set; }
        
        public BackupSubOptions BackupVerb { get; set; }

        /// <summary>
        /// The verb classes the parser chooses from; each carries its verb name and help text.
        /// </summary>
        public System.Type[] VerbTypes => new[] { RestoreVerb.GetType(), BackupVerb.GetType() };
        
        public string GetUsage(string verb)
        {
            // The verb may be null, in which case general help is built.
            return HelpText.AutoBuild(new Parser().ParseArguments(verb == null ? new string[0] : new[] { verb, "--help" }, VerbTypes));
        }
    }
}
