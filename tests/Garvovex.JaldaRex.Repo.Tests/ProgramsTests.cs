using System;
using System.IO;
using System.Text;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Npgsql;
using Xunit;

namespace Garvovex.JaldaRex.Repo.Tests
{
    /// <summary>
    /// Manager and UpgradeDb run as README starts them, on a database that EmptyDb made.
    /// </summary>
    public sealed class ProgramsTests : IDisposable
    {
        private const string PgBin = "/usr/bin";
        private readonly Database _db = new Database();

        [Fact]
        public void Restore_brings_back_a_changed_row_and_a_stored_file_and_keeps_the_licence()
        {
            using (ISessionManager sessions = new SessionManager(() => NHibernateUtils.CreateNHibernateSessionFactory(Database.Host, Database.Port, Database.User, Database.Password, _db.Name)))
            {
                sessions.WithSession(() => new DiskFileService(sessions, new QueryUtils(), _db.RootFolder)
                    .SaveOrUpdate("logo", "txt", "files", "logo.txt", new MemoryStream(Encoding.UTF8.GetBytes("original"))));
            }
            NpgsqlConnection.ClearAllPools();
            var stored = Path.Combine(_db.RootFolder, "files", "logo.txt");
            var archive = Path.Combine(_db.RootFolder, "backup.zip");

            var backup = Database.Run("Garvovex.JaldaRex.Manager.exe", $"backup -f {archive} -p {PgBin} {_db.ConnectionArguments}");
            Assert.True(File.Exists(archive), backup.Output);

            _db.Scalar<object>("UPDATE database_schema_info SET minor_version = 1");
            // Backups leave licence rows out; restore keeps the ones the database holds.
            _db.Scalar<object>("INSERT INTO license (id, version, user_name, organization, lef_file) VALUES (gen_random_uuid(), 1, 'Licensee', 'Org', 'LEF')");
            File.WriteAllText(stored, "changed");

            var restore = Database.Run("Garvovex.JaldaRex.Manager.exe", $"restore -f {archive} -p {PgBin} {_db.ConnectionArguments}");
            Assert.True(_db.Scalar<int>("SELECT minor_version FROM database_schema_info") == 9, restore.Output);
            Assert.Equal("original", File.ReadAllText(stored));
            Assert.Equal("Licensee", _db.Scalar<string>("SELECT user_name FROM license"));
        }

        [Fact]
        public void Backup_refuses_to_overwrite_an_archive()
        {
            var archive = Path.Combine(_db.RootFolder, "existing.zip");
            File.WriteAllText(archive, "keep");
            Database.Run("Garvovex.JaldaRex.Manager.exe", $"backup -f {archive} -p {PgBin} {_db.ConnectionArguments}");
            Assert.Equal("keep", File.ReadAllText(archive));
        }

        [Fact]
        public void UpgradeDb_exports_a_current_database_and_leaves_it_as_it_is_and_upgrades_one_from_17_3_0()
        {
            var run = Database.Run("Garvovex.JaldaRex.Repo.UpgradeDb.exe", $"-x -u -p {PgBin} {_db.ConnectionArguments}");
            var export = Path.Combine(_db.RootFolder, $"{_db.Name}_v18.9.5.0.sql");
            Assert.True(File.Exists(export), run.Output);
            Assert.Contains("CREATE TABLE public.app", File.ReadAllText(export));
            Assert.Equal(5, _db.Scalar<int>("SELECT release_version FROM database_schema_info"));

            _db.Scalar<object>("UPDATE database_schema_info SET major_version = 17, minor_version = 3, release_version = 0");
            run = Database.Run("Garvovex.JaldaRex.Repo.UpgradeDb.exe", $"-u {_db.ConnectionArguments}");
            Assert.True(_db.Scalar<string>("SELECT CONCAT(major_version, '.', minor_version, '.', release_version) FROM database_schema_info") == "18.9.5", run.Output);
        }

        public void Dispose() => _db.Dispose();
    }
}
