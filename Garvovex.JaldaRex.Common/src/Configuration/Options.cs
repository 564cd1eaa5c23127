/*
 * Holds the settings read from the command line, bound by the CommandLine library through the
 * Option attribute on each property. Options without a Default attribute keep a nullable backing
 * field and return a built-in fallback from the getter while that field is null, so the fallback
 * applies both when the option is absent and when null is assigned. The root folder path is
 * normalised on every assignment.
 */
using System;
using CommandLine;
using System.IO;

namespace Garvovex.JaldaRex.Common.Configuration
{
    public class Options
    {
        /// <summary>
        /// Initial value used until the setter runs, with %PROGRAMDATA% already expanded and
        /// "JaldaRex" appended as a subfolder.
        /// </summary>
        private string _rootFolderPath = Path.Combine(Environment.ExpandEnvironmentVariables("%PROGRAMDATA%"), "JaldaRex");
        private string _pgUsername;
        private string _pgPassword;
        private string _adminPassword;
        private string _adminEmail;
        private string _adminUsername;
        private int? _qrsPort;
        /// <summary>
        /// The setter trims spaces and double quotes before expanding environment variables, so a
        /// value like ` "%TEMP%\x" ` becomes `%TEMP%\x` and then the expanded path. Null input
        /// throws, because Trim is called on it.
        /// </summary>
        [Option("filestorage-rootfolderpath", Required = false, Default = "%PROGRAMDATA%\\JaldaRex", HelpText = "The path to the nsq file folder.")]
        public string RootFolderPath { get { return _rootFolderPath; } set { _rootFolderPath = Environment.ExpandEnvironmentVariables(CommandLineUtils.Unquote(value)); ; } }

        [Option("pg-host", Required = false, Default = "localhost", HelpText = "The Postgres server host name")]
        public string PgHost { get; set; }

        [Option("pg-port", Required = false, Default = 4992, HelpText = "The Postgres port")]
        public int PgPort { get; set; }

        /// <summary>
        /// Reading this property never yields null: an unset or null value falls back to a fixed
        /// user name.
        /// </summary>
        [Option("pg-username", Required = false, HelpText = "The Postgres username")]
        public string PgUsername { get { return _pgUsername ?? "postgres"; } set { _pgUsername = value; } }

        /// <summary>
        /// Falls back to a built-in password whenever no value has been assigned.
        /// </summary>
        [Option("pg-password", Required = false, HelpText = "The Postgres password")]
        public string PgPassword { get { return _pgPassword ?? "s3cr3t"; } set { _pgPassword = value; } }

        [Option("pg-database", Required = false, Default = "jaldarex", HelpText = "The Postgres database")]
        public string PgDatabase { get; set; }

        /// <summary>
        /// The three administrator properties follow the same fallback pattern, so each getter
        /// always returns a value.
        /// </summary>
        [Option("ad-user", Required = false, HelpText = "Administrator username")]
        public string AdminUsername { get { return _adminUsername ?? "Administrator"; } set { _adminUsername = value; } }

        [Option("ad-email", Required = false, HelpText = "Administrator email address")]
        public string AdminEmail { get { return _adminEmail ?? "admin@company.example"; } set { _adminEmail = value; } }

        [Option("ad-pwd", Required = false, HelpText = "Administrator password")]
        public string AdminPassword { get { return _adminPassword ?? "admin"; } set { _adminPassword = value; } }

        /// <summary>
        /// The backing field is nullable only to detect "never set"; once assigned it holds an int,
        /// and before that the getter returns 4242.
        /// </summary>
        [Option("qrs-port", Required = false, HelpText = "QRS port for publish to hub feature")]
        public int QrsPort { get { return _qrsPort ?? 4242; } set { _qrsPort = value; } }

        [Option("newsstand-address", Required = false, HelpText = "The NewsStand address.")]
        public string NewsstandAddress { get; set; }

        [Option("webconsole-address", Required = false, HelpText = "The Webconsole address.")]
        public string WebconsoleAddress { get; set; }

        /// <summary>
        /// Declared as double, so fractional day counts are accepted; the attribute default is 30.
        /// </summary>
        [Option("executions-dtk", Required = false, Default = 30, HelpText = "Days that an execution must be kept in database, including logs")]
        public double ExecutionsDaysToKeep { get; set; }

        /// <summary>
        /// Default retry count applied to scheduler tasks, 3 unless overridden.
        /// </summary>
        [Option("scheduler-task-maxretry-default", Default = 3, Required = false, HelpText = "Number of times a task should retry execution before failing")]
        public int SchedulerTaskMaxRetryDefault { get; set; }

        /// <summary>
        /// Each "-off" switch defaults to false, so the related check or feature stays enabled
        /// unless the switch is passed.
        /// </summary>
        [Option("report-title-validation-off", Required = false, Default = false, HelpText = "Disable duplicate title check for reports")]
        public bool ReportTitleValidationOff { get; set; }

        [Option("smtp-address-validation-off", Required = false, Default = false, HelpText = "Disable SMTP address formal validation (DNS name or IP address)")]
        public bool SmtpAddressValidationOff { get; set; }

        [Option("include-user-filters", Required = false, Default = false, HelpText = "Adds filters already associated to users to the lists retrieved for filter matching")]
        public bool IncludeUserFiltersInLists { get; set; }

        /// <summary>
        /// These five switches each cover one template file kind independently.
        /// </summary>
        [Option("custom-html-template-off", Required = false, Default = false, HelpText = "Disable the upload of html template files")]
        public bool DisableHtmlTemplate { get; set; }

        [Option("custom-excel-template-off", Required = false, Default = false, HelpText = "Disable the upload of Excel template files")]
        public bool DisableExcelTemplate { get; set; }

        [Option("custom-powerpoint-template-off", Required = false, Default = false, HelpText = "Disable the upload of PowerPoint template files")]
        public bool DisablePowerPointTemplate { get; set; }

        [Option("custom-word-template-off", Required = false, Default = false, HelpText = "Disable the upload of Word template files")]
        public bool DisableWordTemplate { get; set; }

        [Option("custom-pixelperfect-template-off", Required = false, Default = false, HelpText = "Disable the upload of PixelPerfect template files")]
        public bool DisablePixelPerfectTemplate { get; set; }
    }
}
