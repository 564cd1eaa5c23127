/*
 * Holds the database upgrade operations. The stored schema version is read once at construction
 * and compared with this assembly's version, and valid pairs go to JaldaRex17UpgradeHelper. That
 * helper calls back into RunAlterScript, UpdateDbVersion and DeleteFile from inside its own
 * session. RunAlterScript and UpdateDbVersion therefore use whatever session is current rather
 * than opening one.
 */
using System;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using System.Reflection;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace Garvovex.JaldaRex.Repo.UpgradeDb
{
    public class UpgradeHelper
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(UpgradeHelper));

        private readonly ISessionManager _sessionManager;

        private readonly string _rootFolderPath;

        private readonly string _upgradingToVersion;

        private readonly string _currentVersion;

        public UpgradeHelper(ISessionManager sessionManager, string rootFolderPath)
        {
            _sessionManager = sessionManager;

            _rootFolderPath = rootFolderPath;

            _upgradingToVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            _currentVersion = "";

            // Appends a fixed .0 to the three stored columns, so major 17, minor 4 and release 1
            // read as 17.4.1.0.
            const string query = @"SELECT CONCAT(major_version,'.',minor_version,'.',release_version,'.0') AS Version " +
                                 @"FROM database_schema_info;";

            try
            {
                _sessionManager.OpenConversation(IsolationLevel.ReadCommitted, true);

                var session = _sessionManager.GetCurrentSession();

                // Only the first row is used; an empty table makes the index throw, which the
                // catch wraps in InvalidOperationException, and finally ends the conversation
                // either way.
                _currentVersion = session.CreateSQLQuery(query).List<string>()[0];

            }
            catch (Exception ex)
            {
                string message = "Could not export the load database current version.";

                _log.Fatal(message);

                throw new InvalidOperationException(message, ex);
            }
            finally
            {
                _sessionManager.EndConversation();
            }
        }

        public void UpgradeDb()
        {
            // An invalid pair is logged as fatal and the method returns without throwing.
            if (!JaldaRex17UpgradeHelper.ValidUpgradePath(_currentVersion, _upgradingToVersion))
            {
                _log.Fatal($"Could not upgrade database from version {_currentVersion} to version {_upgradingToVersion}.");
                return;
            }

            var helper = new JaldaRex17UpgradeHelper(_sessionManager, this);

            helper.UpgradeVersion17Db(_currentVersion, _upgradingToVersion);
        }

        public void RunAlterScript(string folderPath, int step)
        {
            var session = _sessionManager.GetCurrentSession();

            var baseDirectory = new DirectoryInfo($"{folderPath}Step{step}");

            if (!baseDirectory.Exists)
            {
                _log.Debug("Script folder does not exist.");
                return;
            }

            try
            {
                foreach (var dir in baseDirectory.GetFiles())
                {
                    // Only files whose extension equals .sql exactly, with case counted, are run,
                    // each file's whole text as one command; empty files are skipped.
                    if (!dir.Extension.Equals(".sql"))
                        continue;

                    var rawScript = File.ReadAllText(dir.FullName);

                    if (rawScript.Equals(""))
                        continue;

                    var command = session.Connection.CreateCommand();

                    command.CommandText = rawScript;

                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                var message = $"Could not execute alter DB script. Path: {folderPath}";

                _log.Fatal(message);

                throw new InvalidOperationException(message, ex);
            }
        }

        public string GetDbVersion()
        {
            return _currentVersion;
        }

        public void UpdateDbVersion(string version)
        {
            var reg = new Regex(@"^(?<major>\d+)\.(?<minor>\d+)\.(?<release>\d+)\.(?<revision>\d+)$");
            var match = reg.Match(version);

            if (!match.Success)
            {
                _log.Debug("Invalid database version.");
                return;
            }

            var major = match.Groups["major"].Value;
            var minor = match.Groups["minor"].Value;
            var release = match.Groups["release"].Value;

            var session = _sessionManager.GetCurrentSession();

            var updateCommand = session.Connection.CreateCommand();

            // There is no WHERE clause, so every row of database_schema_info receives these
            // values.
            updateCommand.CommandText = 
                $@"UPDATE database_schema_info SET major_version = '{major}', 
                    minor_version = '{minor}', 
                    release_version = '{release}'";

            updateCommand.ExecuteNonQuery();
        }

        public bool DeleteFile(string filePath)
        {
            try
            {
                // When filePath is already rooted, Path.Combine ignores the root folder. Returns
                // false for a missing file or any exception, and true only after a delete.
                var finalPath = Path.Combine(_rootFolderPath, filePath);

                if (!File.Exists(finalPath))
                    return false;

                File.Delete(finalPath);

                return true;
            }
            catch
            {
                _log.DebugFormat("Cannot delete file {0}", filePath);

                return false;
            }
        }
    }
}
