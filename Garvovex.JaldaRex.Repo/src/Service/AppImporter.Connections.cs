using System;
using System.Linq;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public partial class AppImporter
    {
        #region Connections Import

        /// <summary>
        /// Creates one data connection per TNSCDatabaseConnection of the interchange file, with the
        /// connection string it carries, and maps the file's id to the new one. Must run after
        /// CreateApp and before CreateFilters, which look connections up through _idsMap and
        /// _connectionsMap.
        /// </summary>
        private void CreateConnections()
        {
            LogInfoToResult("Importing connections");

            var session = SessionManager.GetCurrentSession();

            _connectionsMap = this.ForeachNode("//property[@name='DatabaseConnections']/class[@classname='TNSCDatabaseConnection']",
                node =>
                {
                    Guid id = ExtractProp(node, "ID", Guid.Parse);

                    var connection = new DataConnection
                    {
                        Name = ExtractProp(node, "Label_", ReplaceVars),
                        Description = ExtractProp(node, "Description", ReplaceVars),
                        ConnectionString = ExtractProp(node, "ConnectionString", ReplaceVars),
                        Created = DateTime.UtcNow
                    };

                    _app.Add(connection);
                    session.Save(connection);

                    SaveIds(id, connection.Id);

                    LogInfoToResult($"Import connection '{connection.Name}'");

                    return connection;
                }).ToDictionary(c => c.Id);

            Result.Stats.ImportedConnections = _connectionsMap.Count;

            session.Flush();
        }

        #endregion
    }
}
