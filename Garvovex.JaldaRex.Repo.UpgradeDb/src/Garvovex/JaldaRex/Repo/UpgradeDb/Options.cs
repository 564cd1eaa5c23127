/*
 * Command-line options for this tool, layered on the shared configuration options: export or
 * upgrade mode, schema-only or data-only dumps, and the PostgreSQL bin folder that export needs.
 */
using CommandLine;
using CommandLine.Text;
using Garvovex.JaldaRex.Common.Configuration;
using System;

namespace Garvovex.JaldaRex.Repo.UpgradeDb
{
    class Options : Garvovex.JaldaRex.Common.Configuration.Options
    {
        string _pgFolder;

        [Option('x', "export", HelpText = "Extract the database into a sql script file.")]
        public bool Export { get; set; }

        [Option('u', "upgrade", HelpText = "Upgrade the database.")]
        public bool UpgradeDatabase { get; set; }

        [Option('s', "schema-only", HelpText = "Dump only the schema, not data.")]
        public bool SchemaOnly { get; set; }

        [Option('d', "data-only", HelpText = "Dump only the data, not the schema.")]
        public bool DataOnly { get; set; }

        [Option('p', "pg-folder", HelpText = "Required to perform a schema export. The path to PostgreSQL bin folder.")]
        public string PgFolder
        {
            get => _pgFolder;
            set
            {
                // Surrounding quotes are removed and environment variables expanded, so a quoted
                // path holding a %NAME% variable is stored with that variable replaced by its
                // value.
                _pgFolder = Environment.ExpandEnvironmentVariables(CommandLineUtils.Unquote(value));
            }
        }

        public string GetUsage()
        {
            // Builds the help text by parsing a lone --help against this type and passing the
            // result to the help builder.
            return HelpText.AutoBuild(new Parser().ParseArguments<Options>(new[] { "--help" }));
        }
    }
}
