/*
 * Lists the library and workspace folders that one installed version registers in the registry,
 * reads each workspace's settings file, and copies chosen folders into the version that the
 * registry marks as current. GetInstance keeps one service per prefix, and a service holds only
 * its prefix, reading its two folder paths from the registry on every access, so registry changes
 * show at once. Migrate finds the current version through GetInstance. For each entity it then
 * either reports a skip, or copies the folder with CopyFolder and rewrites the workspace settings
 * file from the entity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Shared.Utilities;
using Microsoft.Win32;

namespace BELRAVEL.Migration.Service
{
    /// <summary>
    /// The workspaces and workspace libraries of one installed version, which registers its folders
    /// under HKEY_LOCAL_MACHINE\SOFTWARE\BELRAVEL\&lt;prefix&gt;.
    /// </summary>
    public class MigrationService
    {
        /// <summary>
        /// GetWorkspaces reads this file from each workspace folder, and Migrate writes it into
        /// each migrated one.
        /// </summary>
        private const string SettingsFileName = "Workspace.xml";
        /// <summary>
        /// GetInstance locks on this dictionary. The shown code never removes an entry, so each
        /// prefix keeps one service for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, MigrationService> instances = new Dictionary<string, MigrationService>();
        /// <summary>
        /// One serializer serves every read and write of settings files.
        /// </summary>
        private static readonly XmlSerializer workspaceSerializer = new XmlSerializer(typeof(Workspace));
        private readonly string prefix;

        private MigrationService(string prefix)
        {
            this.prefix = prefix;
        }

        public static MigrationService GetInstance(string prefix)
        {
            lock (instances)
            {
                MigrationService service;
                if (!instances.TryGetValue(prefix, out service))
                {
                    service = new MigrationService(prefix);
                    instances.Add(prefix, service);
                }
                return service;
            }
        }

        public string WorkspacesFolder
        {
            get { return ReadFolder("WorkspacesFolder"); }
        }

        public string LibrariesFolder
        {
            get { return ReadFolder("LibrariesFolder"); }
        }

        public List<MigrationEntity> GetLibraries()
        {
            // A registered folder that does not exist gives an empty list. Each subfolder becomes
            // an entity named by the last segment of its path.
            return GetFolders(LibrariesFolder).Select(f => new MigrationEntity() { Name = Path.GetFileName(f) }).ToList();
        }

        public List<Workspace> GetWorkspaces()
        {
            return GetFolders(WorkspacesFolder).Select(f =>
            {
                // Every workspace subfolder must hold the settings file; a folder without it makes
                // File.OpenRead throw, and the whole call fails.
                using (var stream = File.OpenRead(Path.Combine(f, SettingsFileName)))
                {
                    var workspace = (Workspace)workspaceSerializer.Deserialize(stream);
                    // Whatever Name the file holds is replaced by the folder's name.
                    workspace.Name = Path.GetFileName(f);
                    return workspace;
                }
            }).ToList();
        }

        /// <summary>
        /// Copies each entity's folder from this version into the current one, libraries and
        /// workspaces alike, and reports a line for each. A folder that the current version already
        /// has is skipped. A migrated workspace gets the settings that its entity holds.
        /// </summary>
        public void Migrate(List<MigrationEntity> entities, Action<ReportEntity> report)
        {
            // The target version is looked up anew on each call.
            var current = GetInstance(BELRAVELEnvironment.CurrentATProductPreFix);
            foreach (var entity in entities)
            {
                var workspace = entity as Workspace;
                string source = Path.Combine(workspace != null ? WorkspacesFolder : LibrariesFolder, entity.Name);
                string targetFolder = workspace != null ? current.WorkspacesFolder : current.LibrariesFolder;
                // An unregistered target folder ends the loop with an exception. Entities handled
                // before it stay migrated and reported.
                if (targetFolder == string.Empty)
                {
                    throw new DirectoryNotFoundException("The current version registers no folder for " + entity.Name);
                }
                string target = Path.Combine(targetFolder, entity.Name);
                var line = new ReportEntity() { Category = workspace != null ? "Workspace" : "Library" };
                // An existing target is left untouched, even when it is empty.
                if (Directory.Exists(target))
                {
                    line.Result = "Skipped";
                    line.Action = string.Format("{0} already exists", target);
                }
                else
                {
                    CopyFolder(source, target);
                    // The copy brings the old settings file along. Writing it after the copy
                    // replaces it with the entity's settings, so a DataSource changed in memory
                    // from orcl to sqlhost ends up in the file.
                    if (workspace != null)
                    {
                        using (var stream = File.Create(Path.Combine(target, SettingsFileName)))
                        {
                            workspaceSerializer.Serialize(stream, workspace);
                        }
                    }
                    line.Result = "Migrated";
                    line.Action = string.Format("Copied {0} to {1}", source, target);
                }
                // The callback gets one line per entity, in list order, once that entity is done.
                report(line);
            }
        }

        private static void CopyFolder(string source, string target)
        {
            // The target is made before its files, so File.Copy has a folder to write into. For
            // example, Lib1\Sub\symbols.txt becomes target\Sub\symbols.txt through one recursive
            // call.
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }

        private static IEnumerable<string> GetFolders(string folder)
        {
            // Returns the full paths of the direct subfolders; an empty or missing path gives an
            // empty array.
            return Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0];
        }

        private string ReadFolder(string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BELRAVEL\" + prefix))
            {
                // A missing key, a missing value or a non-string value each reads as an empty
                // string, which Migrate treats as no registered folder.
                return key == null ? string.Empty : (key.GetValue(valueName) as string ?? string.Empty);
            }
        }
    }
}
