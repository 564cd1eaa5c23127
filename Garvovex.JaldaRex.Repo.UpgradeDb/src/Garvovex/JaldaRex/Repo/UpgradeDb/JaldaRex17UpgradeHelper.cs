/*
 * Applies versioned SQL script folders to move a database between releases, once UpgradeHelper has
 * checked the version pair against UpgradeMap. UpgradeVersion17Db tests a fixed sequence of blocks
 * inside one WithSession call, each keyed on the source version, the target version or both. A
 * long jump therefore runs several releases' scripts back to back. Scripts live in one folder per
 * release under scripts/17 in the application base directory, with Step1, Step2 and so on inside,
 * which UpgradeHelper.RunAlterScript executes. Two blocks also run their own SQL between steps,
 * and the last action writes the target version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Engine.Navigator.IxroRa;
using static Engine.Navigator.IxroRa.IxroRaConnectionString;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using FluentNHibernate.Utils;
using NHibernate.Util;

namespace Garvovex.JaldaRex.Repo.UpgradeDb
{
    public class JaldaRex17UpgradeHelper
    {
        private readonly ISessionManager _sessionManager;

        private readonly UpgradeHelper _upgradeHelper;

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(JaldaRex17UpgradeHelper));

        public static readonly Dictionary<string, List<string>> UpgradeMap = new Dictionary<string, List<string>>
        {
            { "17.0.2.0", new List<string>
                {
                   "17.0.1.0"
                }
            },
            { "17.1.0.0", new List<string>
                {
                    "17.0.1.0",
                    "17.0.2.0"
                }
            },
            { "17.1.1.0", new List<string>
                {
                    "17.0.1.0",
                    "17.0.2.0",
                    "17.1.0.0"
                }
            },
            { "17.1.2.0", new List<string>
                {
                    "17.0.1.0",
                    "17.0.2.0",
                    "17.1.0.0",
                    "17.1.1.0"
                }
            },
            { "17.2.0.0", new List<string>
                {
                    "17.1.0.0",
                    "17.1.2.0"
                }
            },
            { "17.2.1.0", new List<string>
                {
                    "17.2.0.0"
                }
            },
            { "17.2.2.0", new List<string>
                {
                    "17.2.0.0",
                    "17.2.1.0"
                }
            },
            { "17.2.3.0", new List<string>
                {
                    "17.2.0.0",
                    "17.2.2.0"
                }
            },
            { "17.3.0.0", new List<string>
                {
                    "17.2.0.0",
                    "17.2.1.0",
                    "17.2.2.0",
                    "17.2.3.0"
                }
            },
            { "17.3.1.0", new List<string>
                {
                    "17.3.0.0"
                }
            },
            { "17.4.0.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0"
                }
            },
            { "17.4.1.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0"
                }
            },
            { "17.5.0.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0"
                }
            },
            { "17.5.1.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0",
                    "17.5.0.0"
                }
            },
            { "17.6.0.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0",
                    "17.5.0.0",
                    "17.5.1.0"
                }
            },
            { "17.6.1.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0",
                    "17.5.0.0",
                    "17.5.1.0",
                    "17.6.0.0"
                }
            },
            { "18.0.0.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0",
                    "17.5.0.0",
                    "17.5.1.0",
                    "17.6.0.0",
                    "17.6.1.0"
                }
            },
            { "18.0.3.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0",
                    "17.5.0.0",
                    "17.5.1.0",
                    "17.6.0.0",
                    "17.6.1.0",
                    "18.0.0.0"
                }
            },
            { "18.0.4.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0",
                    "17.5.0.0",
                    "17.5.1.0",
                    "17.6.0.0",
                    "17.6.1.0",
                    "18.0.0.0",
                    "18.0.3.0"
                }
            },
            { "18.3.1.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0",
                    "17.5.0.0",
                    "17.5.1.0",
                    "17.6.0.0",
                    "17.6.1.0",
                    "18.0.0.0",
                    "18.0.3.0"
                }
            },
            { "18.9.3.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0",
                    "17.5.0.0",
                    "17.5.1.0",
                    "17.6.0.0",
                    "17.6.1.0",
                    "18.0.0.0",
                    "18.0.3.0",
                    "18.0.4.0",
                    "18.3.1.0"
                }
            },
            { "18.9.5.0", new List<string>
                {
                    "17.3.0.0",
                    "17.3.1.0",
                    "17.4.0.0",
                    "17.4.1.0",
                    "17.5.0.0",
                    "17.5.1.0",
                    "17.6.0.0",
                    "17.6.1.0",
                    "18.0.0.0",
                    "18.0.3.0",
                    "18.0.4.0",
                    "18.3.1.0",
                    "18.9.3.0"
                }
            }
        };

        /// <summary>
        /// Holds the application base directory followed by scripts and 17, each with a separator;
        /// GetScriptPath appends a release folder to it.
        /// </summary>
        private static readonly string _baseScriptsPath = AppDomain.CurrentDomain.BaseDirectory
            + "scripts" + Path.DirectorySeparatorChar
            + "17" + Path.DirectorySeparatorChar;

        public JaldaRex17UpgradeHelper(ISessionManager sessionManager, UpgradeHelper upgradeHelper)
        {
            _sessionManager = sessionManager;
            _upgradeHelper = upgradeHelper;
        }

        public static bool ValidUpgradePath(string fromVersion, string toVersion)
        {
            if (!UpgradeMap.ContainsKey(toVersion))
                return false;

            if (UpgradeMap[toVersion].Contains(fromVersion))
                return true;

            return false;
        }

        public void UpgradeVersion17Db(string fromVersion, string toVersion)
        {
            try
            {
                // Every step, every row update and the final version write happen inside this one
                // WithSession call at ReadCommitted, and RunAlterScript works on the same current
                // session.
                _sessionManager.WithSession(() =>
                {
                    var session = _sessionManager.GetCurrentSession();

                    _log.Info($"Upgrading database from version {fromVersion} to version {toVersion}.");

                    if (fromVersion.In(new[] { "17.0.1.0", "17.0.2.0" }) && !toVersion.Equals("17.0.2.0"))
                    {
                        var scriptPath = GetScriptPath("17.1.0.0");

                        _upgradeHelper.RunAlterScript(scriptPath, 1);

                        var command = session.Connection.CreateCommand();

                        command.CommandText =
                            @"SELECT data_connection_id, qvp_host, qvw_path, username, encrypted_password FROM qv_data_connection;";

                        var reader = command.ExecuteReader();

                        // Every row is buffered and the reader closed before any update is sent,
                        // as no new command can be issued on the connection while it is open.
                        var dataConnections = new List<DataConnectionParameters>();

                        while (reader.Read())
                        {
                            // A database NULL comes back as DBNull rather than null, so
                            // ?.ToString() turns it into an empty string in the buffered row.
                            dataConnections.Add(new DataConnectionParameters
                            {
                                Id = reader["data_connection_id"]?.ToString(),
                                Path = reader["qvw_path"]?.ToString(),
                                Host = reader["qvp_host"]?.ToString(),
                                Username = reader["username"]?.ToString(),
                                Password = reader["encrypted_password"]?.ToString()
                            });
                        }

                        reader.Close();

                        foreach (var dataConnection in dataConnections)
                        {
                            // A new builder is made for each row, given the stored path, username
                            // and encrypted password text; its connection string, turned into
                            // text, is the value written back.
                            var builder = new LocalAndServerBuilder(new AESStringCipher("YOUR_PASSPHRASE"))
                            {
                                DocumentPath = dataConnection.Path,
                                Username = dataConnection.Username,
                                Password = dataConnection.Password
                            };

                            var updatedConnectionString = builder.GetConnectionString().ToString();

                            var updateCommand = session.Connection.CreateCommand();

                            updateCommand.CommandText =
                                "UPDATE data_connection SET connection_string = @connectionString WHERE id = @id;";

                            // Each key-value pair becomes a parameter of the update command, so
                            // the connection string and id are bound as values rather than placed
                            // in the SQL text. An id that matches no data_connection row updates
                            // nothing and raises no error.
                            new Dictionary<string, object>
                            {
                                { "@connectionString", updatedConnectionString },
                                { "@id", dataConnection.Id }
                            }
                            .ForEach(p =>
                            {
                                var param = updateCommand.CreateParameter();

                                param.ParameterName = p.Key;
                                param.Value = p.Value;

                                updateCommand.Parameters.Add(param);
                            });

                            updateCommand.ExecuteNonQuery();
                        }

                        // Steps 2 to 4 start only after every buffered row has been updated.
                        _upgradeHelper.RunAlterScript(scriptPath, 2);

                        _upgradeHelper.RunAlterScript(scriptPath, 3);

                        _upgradeHelper.RunAlterScript(scriptPath, 4);
                    }

                    // Runs only when the target is exactly 17.2.0.0.
                    if (toVersion.Equals("17.2.0.0"))
                    {
                        var scriptPath = GetScriptPath("17.2.0.0");

                        _upgradeHelper.RunAlterScript(scriptPath, 1);
                    }

                    if (fromVersion.Equals("17.2.0.0"))
                    {
                        var scriptPath = GetScriptPath("17.2.1.0");

                        _upgradeHelper.RunAlterScript(scriptPath, 1);
                    }

                    if (toVersion.Equals("17.3.0.0"))
                    {
                        var scriptPath = GetScriptPath("17.3.0.0");

                        _upgradeHelper.RunAlterScript(scriptPath, 1);
                    }

                    if (fromVersion.Equals("17.3.0.0"))
                    {
                        var scriptPath = GetScriptPath("17.3.1.0");

                        _upgradeHelper.RunAlterScript(scriptPath, 1);
                    }

                    if (fromVersion.In(new[] { "17.3.0.0", "17.3.1.0" }))
                    {
                        if (toVersion.In(new[] { "17.4.0.0", "17.4.1.0", "17.5.0.0", "17.5.1.0", "17.6.0.0", "17.6.1.0",
                                "18.0.0.0", "18.0.3.0", "18.0.4.0", "18.3.1.0", "18.9.3.0", "18.9.5.0" }))
                        {
                            var scriptPath = GetScriptPath("17.4.0.0");

                            _upgradeHelper.RunAlterScript(scriptPath, 1);
                        }
                    }

                    if (fromVersion.In(new[] { "17.3.0.0", "17.3.1.0", "17.4.0.0" }))
                    {
                        if (toVersion.In(new[] { "17.4.1.0", "17.5.0.0", "17.5.1.0", "17.6.0.0", "17.6.1.0",
                                "18.0.0.0", "18.0.3.0", "18.0.4.0", "18.3.1.0", "18.9.3.0", "18.9.5.0" }))
                        {
                            // Step 1 runs, then cached files for selnetro connections are removed
                            // from disk, then step 2 runs. Step 2 comes last, after the file rows
                            // have been read, so a file that cannot be deleted is skipped without
                            // stopping the upgrade.
                            var scriptPath = GetScriptPath("17.4.1.0");

                            _upgradeHelper.RunAlterScript(scriptPath, 1);

                            var command = session.Connection.CreateCommand();

                            // Selects the folder and disk name of each file that some data
                            // connection, whose connection string starts with navigator=selnetro,
                            // references as its cache file.
                            command.CommandText = string.Join(" ",
                                @"SELECT folder, disk_file_name FROM file",
                                    @"WHERE id IN (SELECT cache_file_id FROM data_connection",
                                        "WHERE connection_string LIKE 'navigator=selnetro%');"
                            );

                            // DeleteFile works only on the file system, not on this connection,
                            // and the reader is closed before step 2 sends its own command.
                            var reader = command.ExecuteReader();

                            while (reader.Read())
                            {
                                // A NULL folder becomes an empty string, and Path.Combine with an
                                // empty first part yields just the file name.
                                var folder = reader["folder"].ToString();
                                var fileName = reader["disk_file_name"].ToString();

                                // DeleteFile joins the result to the root folder, so folder cache
                                // and name a.bin become root/cache/a.bin; its false return for a
                                // missing or undeletable file is not checked.
                                _upgradeHelper.DeleteFile(Path.Combine(folder, fileName));
                            }

                            reader.Close();

                            _upgradeHelper.RunAlterScript(scriptPath, 2);
                        }
                    }

                    if (fromVersion.In(new[] { "17.3.0.0", "17.3.1.0", "17.4.0.0", "17.4.1.0", "17.5.0.0" }))
                    {
                        if (toVersion.In(new[] { "17.5.1.0", "17.6.0.0", "17.6.1.0", "18.0.0.0", "18.0.3.0",
                                "18.0.4.0", "18.3.1.0", "18.9.3.0", "18.9.5.0" }))
                        {
                            var scriptPath = GetScriptPath("17.5.1.0");

                            _upgradeHelper.RunAlterScript(scriptPath, 1);
                        }
                    }

                    if (fromVersion.In(new[] { "17.3.0.0", "17.3.1.0", "17.4.0.0", "17.4.1.0", "17.5.0.0",
                            "17.5.1.0", "17.6.0.0", "17.6.1.0" }))
                    {
                        if (toVersion.In(new[] { "18.0.0.0", "18.0.3.0", "18.0.4.0", "18.3.1.0", "18.9.3.0", "18.9.5.0" }))
                        {
                            var scriptPath = GetScriptPath("18.0.0.0");

                            _upgradeHelper.RunAlterScript(scriptPath, 1);

                            _upgradeHelper.RunAlterScript(scriptPath, 2);

                            _upgradeHelper.RunAlterScript(scriptPath, 3);
                        }
                    }

                    if (fromVersion.In(new[] { "17.3.0.0", "17.3.1.0", "17.4.0.0", "17.4.1.0", "17.5.0.0",
                            "17.5.1.0", "17.6.0.0", "17.6.1.0", "18.0.0.0", "18.0.3.0",
                            "18.0.4.0", "18.3.1.0" }))
                    {
                        if (toVersion.In(new[] { "18.9.3.0", "18.9.5.0" }))
                        {
                            var scriptPath = GetScriptPath("18.9.3.0");

                            _upgradeHelper.RunAlterScript(scriptPath, 1);

                            _upgradeHelper.RunAlterScript(scriptPath, 2);
                        }
                    }

                    // Runs last, so the stored version changes only after every earlier step has
                    // returned without throwing.
                    _upgradeHelper.UpdateDbVersion(toVersion);

                    _log.Info($"Database successfully upgraded to version {toVersion}.");

                }, IsolationLevel.ReadCommitted);
            }
            catch (Exception ex)
            {
                var message = $"Could not upgrade database to version {toVersion}.";

                _log.Fatal(message);

                throw new InvalidOperationException(message, ex);
            }
        }

        private string GetScriptPath(string toVersion) => $"{_baseScriptsPath}{toVersion}{Path.DirectorySeparatorChar}";
    }
}
