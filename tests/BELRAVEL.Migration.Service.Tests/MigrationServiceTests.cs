/*
 * Checks MigrationService against real registry keys and temporary folders. The tests read an old
 * version's libraries and workspaces, migrate them into the version marked current, and skip a
 * folder that the current version already has. The constructor points the current-version value at
 * the second test prefix. It also builds one library with a nested file and one workspace with a
 * settings file, and Dispose undoes both. Writing under HKEY_LOCAL_MACHINE needs a process with
 * rights to do so.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BELRAVEL.Migration.Service;
using BELRAVEL.Migration.Service.Entities;
using Microsoft.Win32;
using Xunit;

namespace BELRAVEL.Migration.Service.Tests
{
    /// <summary>
    /// Each test registers versions with prefixes that no installed version uses, on folders in a
    /// temporary place, and removes them again.
    /// </summary>
    public class MigrationServiceTests : IDisposable
    {
        private const string ProductKey = @"SOFTWARE\BELRAVEL";
        private const string OldPrefix = "ZZ901";
        private const string CurrentPrefix = "ZZ902";
        /// <summary>
        /// A fresh random folder under the temp path for each test instance, so runs share no
        /// files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Null when the value was absent, which Dispose uses to choose between deleting and
        /// restoring it.
        /// </summary>
        private readonly object savedCurrentPrefix;

        public MigrationServiceTests()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                savedCurrentPrefix = key.GetValue("CurrentATProductPrefix");
                // Migrate finds the current version through this value, so it must name
                // CurrentPrefix before any test migrates.
                key.SetValue("CurrentATProductPrefix", CurrentPrefix);
            }
            RegisterVersion(OldPrefix);
            RegisterVersion(CurrentPrefix);
            // The nested Sub folder makes migration go through CopyFolder's recursion.
            Directory.CreateDirectory(Path.Combine(root, OldPrefix, "Libraries", "Lib1", "Sub"));
            File.WriteAllText(Path.Combine(root, OldPrefix, "Libraries", "Lib1", "Sub", "symbols.txt"), "symbols");
            string workspaceFolder = Path.Combine(root, OldPrefix, "Workspaces", "Ws1");
            Directory.CreateDirectory(workspaceFolder);
            File.WriteAllText(Path.Combine(workspaceFolder, "data.txt"), "data");
            // The file is written with XmlSerializer so that GetWorkspaces can read it back.
            // DatabaseName and Password are left unset.
            using (var stream = File.Create(Path.Combine(workspaceFolder, "Workspace.xml")))
            {
                new XmlSerializer(typeof(Workspace)).Serialize(stream, new Workspace()
                {
                    Libraries = "Lib1", DatabaseType = DatabaseTypes.Oracle, DataSource = "orcl", UserName = "scott"
                });
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                // With false, a missing key raises no error.
                key.DeleteSubKeyTree(OldPrefix, false);
                key.DeleteSubKeyTree(CurrentPrefix, false);
                if (savedCurrentPrefix == null)
                {
                    key.DeleteValue("CurrentATProductPrefix", false);
                }
                else
                {
                    key.SetValue("CurrentATProductPrefix", savedCurrentPrefix);
                }
            }
            // Removes every folder and file the test made, migrated copies included.
            Directory.Delete(root, true);
        }

        private void RegisterVersion(string prefix)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey + @"\" + prefix))
            {
                // Each version gets its own folders under root and prefix, for example
                // root\ZZ901\Libraries.
                key.SetValue("WorkspacesFolder", Path.Combine(root, prefix, "Workspaces"));
                key.SetValue("LibrariesFolder", Path.Combine(root, prefix, "Libraries"));
            }
            Directory.CreateDirectory(Path.Combine(root, prefix, "Workspaces"));
            Directory.CreateDirectory(Path.Combine(root, prefix, "Libraries"));
        }

        [Fact]
        public void ReadsLibrariesAndWorkspacesOfARegisteredVersion()
        {
            // GetInstance caches services across tests, but a service reads its folders from the
            // registry each time, so it sees this test's registrations.
            var service = MigrationService.GetInstance(OldPrefix);

            Assert.Equal(new[] { "Lib1" }, service.GetLibraries().Select(l => l.Name));
            Workspace workspace = Assert.Single(service.GetWorkspaces());
            Assert.Equal("Ws1", workspace.Name);
            Assert.Equal("Lib1", workspace.Libraries);
            Assert.Equal(DatabaseTypes.Oracle, workspace.DatabaseType);
            Assert.Equal("orcl", workspace.DataSource);
            Assert.Equal("scott", workspace.UserName);

            // ZZ903 has no key, so both folders read as empty strings.
            var unregistered = MigrationService.GetInstance("ZZ903");
            Assert.Equal(string.Empty, unregistered.WorkspacesFolder);
            Assert.Equal(string.Empty, unregistered.LibrariesFolder);
        }

        [Fact]
        public void MigratesLibraryAndWorkspaceWithChangedSettingsIntoCurrentVersion()
        {
            var service = MigrationService.GetInstance(OldPrefix);
            var entities = new List<MigrationEntity>(service.GetLibraries());
            Workspace workspace = service.GetWorkspaces().Single();
            // The settings are changed on the read object to show that Migrate writes the entity's
            // settings, not the copied file.
            workspace.DatabaseType = DatabaseTypes.SqlServer;
            workspace.DataSource = "sqlhost";
            workspace.DatabaseName = "plant";
            entities.Add(workspace);
            var reports = new List<ReportEntity>();

            // reports.Add collects each line in the order the entities were given.
            service.Migrate(entities, reports.Add);

            string current = Path.Combine(root, CurrentPrefix);
            Assert.Equal("symbols", File.ReadAllText(Path.Combine(current, "Libraries", "Lib1", "Sub", "symbols.txt")));
            Assert.Equal("data", File.ReadAllText(Path.Combine(current, "Workspaces", "Ws1", "data.txt")));
            // Reading through the current version's service proves that the rewritten settings
            // file deserializes.
            Workspace migrated = MigrationService.GetInstance(CurrentPrefix).GetWorkspaces().Single();
            Assert.Equal(DatabaseTypes.SqlServer, migrated.DatabaseType);
            Assert.Equal("sqlhost", migrated.DataSource);
            Assert.Equal("plant", migrated.DatabaseName);
            // The order follows the list: the library first, then the workspace added after it.
            Assert.Equal(new[] { "Library", "Workspace" }, reports.Select(r => r.Category));
            Assert.All(reports, r => Assert.Equal("Migrated", r.Result));
        }

        [Fact]
        public void SkipsAndReportsAFolderThatTheCurrentVersionHas()
        {
            string existing = Path.Combine(root, CurrentPrefix, "Libraries", "Lib1");
            // An empty folder in the current version is enough to make Migrate skip Lib1.
            Directory.CreateDirectory(existing);
            var service = MigrationService.GetInstance(OldPrefix);
            var reports = new List<ReportEntity>();

            service.Migrate(service.GetLibraries(), reports.Add);

            // The folder staying empty shows that nothing was copied into it.
            Assert.Empty(Directory.GetFileSystemEntries(existing));
            ReportEntity report = Assert.Single(reports);
            Assert.Equal("Skipped", report.Result);
            // The skip line names the existing target path.
            Assert.Contains(existing, report.Action);
        }
    }
}
