/*
 * Drives the migration window. At construction it builds a selection tree of workspace and library
 * groups for each earlier product version it finds. It then validates the user's choice before the
 * migrate command may run, and migrates the chosen items version by version while streaming report
 * lines to the UI and to a report file. Each version group in the tree is mapped to its product
 * prefix in groupPrefixes, and Process relies on that map to split the selection by version.
 * Migration runs in background tasks awaited one after another, newest earlier version first, and
 * those tasks send every UI update through the window's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Text;
using System.Threading.Tasks;
using System.Reflection;
using BELRAVEL.Migration.Properties;
using BELRAVEL.Migration.Service;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;
using Help = System.Windows.Forms.Help;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
namespace BELRAVEL.Migration.ViewModel
{
    /// <summary>
    /// View model bound to MainWindow; it exposes the selection tree, three commands, the status
    /// message and the summary rows, and also reaches into the window's controls directly.
    /// </summary>
    public class MigrationViewModel : INotifyPropertyChanged
    {
        #region Private variables

        /// <summary>
        /// Backs CloseButtonStatus; starts true, so Close is usable until a migration begins.
        /// </summary>
        private bool exitStatus = true;
        private ObservableCollection<SelectionItem> selectionItems;
        private ICommand processSelectCommand;
        private ICommand exitCommand;
        private ICommand readHelpFileCommand;
        private string message;
        private string nextButtonName = "Migrate";
        /// <summary>
        /// The hints CanMigrate may write into Message; once a selection passes, only these are
        /// cleared, so report or progress text already in Message is kept.
        /// </summary>
        private readonly string[] ValidateMsg = new string[] {Resources.NoItemSelectedMsg,
                                                        Resources.ODBCDataSourceMsg,
                                                        Resources.OracleServerMsg,
                                                        Resources.OracleUsernameMsg,
                                                        Resources.SQLDataSourceMsg,
                                                        Resources.SQLDBNameMsg,
                                                        Resources.SQLUserNameMsg};
        /// <summary>
        /// The prefix of the version that each version group in the tree was read from. Two
        /// versions can share a label, so a group's name does not tell them apart.
        /// </summary>
        private readonly Dictionary<SelectionItem, string> groupPrefixes = new Dictionary<SelectionItem, string>();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MigrationViewModel(MainWindow main)
        {
            Main = main;
            try
            {
                // Created first inside the try, so the collection exists even if reading versions
                // fails below.
                selectionItems = new ObservableCollection<SelectionItem>();
                Summary = new ObservableCollection<ReportEntity>();
                SelectionItem workspace = new SelectionItem("Workspaces", null);
                SelectionItem workspaceLibrary = new SelectionItem("Workspace Libraries", null);
                // Names already taken, seeded with the current version's workspaces; since earlier
                // versions are visited newest first, a name's newest copy stays enabled and older
                // copies with that name are disabled.
                var ExistingWorkspaces = new List<string>();

                string CurrentATProductPrefix = BELRAVELEnvironment.CurrentATProductPreFix;
                var curService = MigrationService.GetInstance(CurrentATProductPrefix);

                foreach (var currentWorkspace in curService.GetWorkspaces())
                {
                    ExistingWorkspaces.Add(currentWorkspace.Name); 
                }

                //Retrieve pre-version workspace
                int atProductNumber;
                // The text after the first two characters must parse as an integer; on failure the
                // throw lands in the outer catch and the tree stays empty.
                if (int.TryParse(CurrentATProductPrefix.Substring(2, CurrentATProductPrefix.Length - 2),
                                                    out atProductNumber) == false)
                {
                    throw new Exception("Invalid curren AT product prefix number.");
                }
                else
                {
                    atProductNumber--;
                    // Counts down from one below the current number to 171 inclusive, so newer
                    // versions claim workspace names before older ones.
                    for (; atProductNumber >= 171; atProductNumber--)
                    {
                        string prefixVersion = CurrentATProductPrefix.Substring(0, 2) + atProductNumber;
                        string productVersion = BELRAVELEnvironment.GetABEATProductVersion(prefixVersion);
                        if(productVersion == string.Empty)
                        {
                            // Fallback label by integer division: 171 gives (171 - 91) / 10 = 8,
                            // so "V8"; 185 gives 94 / 10 = 9, so "V9".
                            productVersion = string.Format("V{0}", (atProductNumber - 91) / 10);
                        }
                        try
                        {
                            var service = MigrationService.GetInstance(prefixVersion);
                            // A version with neither a workspaces nor a libraries folder gets no
                            // groups at all.
                            if (string.IsNullOrEmpty(service.WorkspacesFolder) && string.IsNullOrEmpty(service.LibrariesFolder))
                            {
                                continue;
                            }
                            SelectionItem workspaceLibraryPV = new SelectionItem("Workspace Libraries " + productVersion, null);
                            // All stops at the first false, so the lambda returns true to visit
                            // every library name.
                            service.GetLibraries().All(l => { workspaceLibraryPV.AddChild(new SelectionItem(l, null)); return true; });

                            SelectionItem workspacePV = new SelectionItem("Workspace " + productVersion, null);
                            service.GetWorkspaces().All(previousWorkspace =>
                            {
                                // Ties the workspace to the library child of this version's group
                                // that matches its Libraries value.
                                SelectionItem libraryItem = workspaceLibraryPV.FindChildItem(previousWorkspace.Libraries);
                                var workspaceItem = new WorkspaceItem(previousWorkspace, libraryItem);
                                if (ExistingWorkspaces.Contains(workspaceItem.ItemName))
                                {
                                    workspaceItem.IsEnabled = false;
                                }
                                else
                                {
                                    workspaceItem.IsEnabled = true;
                                    ExistingWorkspaces.Add(workspaceItem.ItemName);
                                }
                                workspacePV.AddChild(workspaceItem);
                                
                                return true;
                            });

                            // Both groups are added even when empty, and both are registered under
                            // this version's prefix so the map overload of GetSelectedItem can
                            // trace a selected child back to its version.
                            workspace.AddChild(workspacePV);
                            workspaceLibrary.AddChild(workspaceLibraryPV);
                            groupPrefixes.Add(workspacePV, prefixVersion);
                            groupPrefixes.Add(workspaceLibraryPV, prefixVersion);
                        }
                        catch (IndexOutOfRangeException ex)
                        {
                            // Only this version is skipped; names it already added to
                            // ExistingWorkspaces stay there.
                            Logger.WriteLine(ex.Message);
                            continue;
                        }
                    }

                    // A top node appears only if at least one version group was added to it.
                    if (workspace.ChildItems.Count != 0)
                    {
                        selectionItems.Add(workspace);
                    }
                    if (workspaceLibrary.ChildItems.Count != 0)
                    {
                        selectionItems.Add(workspaceLibrary);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception, the parse failure included, is only logged; the top nodes
                // are added last, so the tree is then usually empty and CanMigrate reports
                // NoPreVersionFoundMsg.
                Logger.LogException(ex.ToString());
            }
        }

        #endregion

        #region Public Properties

        public ObservableCollection<SelectionItem> SelectionItems
        {
            get { return selectionItems; }
            set
            {
                selectionItems = value;
                PropertyChangedExtensionMethods.Notify(PropertyChanged, this, "SelectionItems");
            }
        }

        public ICommand ProcessSelectionCommand
        {
            get
            {
                if (processSelectCommand == null)
                {
                    // CanMigrate is the can-execute check, so whenever it is evaluated it also
                    // writes a validation hint into Message.
                    processSelectCommand = new DelegateCommand(Process, CanMigrate);
                }
                return processSelectCommand;
            }
        }

        public ICommand CloseApp
        {
            get
            {
                if (exitCommand == null)
                {
                    exitCommand = new DelegateCommand(QuitApp);
                }
                return exitCommand;
            }
        }

        public ICommand ReadHelpFile
        {
            get
            {
                if (readHelpFileCommand == null)
                {
                    readHelpFileCommand = new DelegateCommand(ReadHelpFileButton);
                }
                return readHelpFileCommand;
            }
        }

        #endregion

        #region Command handlers and status properties

        /// <summary>
        /// The method is used to Quit Migration Application
        /// </summary>
        private void QuitApp()
        {
            Main.Close();
        }

        private void ReadHelpFileButton()
        {
            CallHelp();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the action on the UI thread and blocks the caller until it
        /// finishes; the background tasks in Process use it for every UI change.
        /// </summary>
        private void Invoke(Action action)
        {
            Main.Dispatcher.Invoke(action);
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                PropertyChangedExtensionMethods.Notify(PropertyChanged, this, "Message");
            }
        }
        public string NextButtonName
        {
            get { return nextButtonName; }
            set
            {
                nextButtonName = value;
                PropertyChangedExtensionMethods.Notify(PropertyChanged, this, "NextButtonName");
            }
        }
        /// <summary>
        /// Bound to the Close button's enabled state; Process turns it off for the migration and
        /// back on at the end.
        /// </summary>
        public bool CloseButtonStatus
        {
            get { return exitStatus; }
            set
            {
                exitStatus = value;
                PropertyChangedExtensionMethods.Notify(PropertyChanged, this, "CloseButtonStatus");
            }
        }

        /// <summary>
        /// Rows for the summary list; UpdateInfo adds to it only through the dispatcher.
        /// </summary>
        public ObservableCollection<ReportEntity> Summary { get; set; }

        #endregion

        #region Migration

        #region Validate before migrate.

        /// <summary>
        /// Returns true only when at least one entity is selected and every selected Workspace has
        /// the connection fields its database type needs. Otherwise it sets Message to the reason.
        /// </summary>
        private bool CanMigrate()
        {
            if (selectionItems.Count == 0)
            {
                Message = Resources.NoPreVersionFoundMsg;
                return false;
            }
            
            string msg = string.Empty;
            List<MigrationEntity> entities = new List<MigrationEntity>();
            GetSelectedItem(entities, selectionItems);
            if (entities.Count > 0)
            {
                foreach (var entity in entities)
                {
                    // Only Workspace entities are checked; any other selected entity passes as is.
                    var workspace = entity as Workspace;
                    if (workspace != null)
                    {
                        if (workspace.DatabaseType == DatabaseTypes.ODBC)
                        {
                            if (string.IsNullOrEmpty(workspace.DataSource))
                            {
                                msg = Resources.ODBCDataSourceMsg;
                            }
                        }
                        else if (workspace.DatabaseType == DatabaseTypes.Oracle)
                        {
                            if (string.IsNullOrEmpty(workspace.DataSource))
                            {
                                msg = Resources.OracleServerMsg;
                            }
                            // Later checks overwrite msg, so when several fields are missing the
                            // last one wins: an Oracle workspace with no server and no user name
                            // reports OracleUsernameMsg.
                            if (string.IsNullOrEmpty(workspace.UserName))
                            {
                                msg = Resources.OracleUsernameMsg;
                            }
                        }
                        else if (workspace.DatabaseType == DatabaseTypes.SqlServer)
                        {
                            if (string.IsNullOrEmpty(workspace.DataSource))
                            {
                                msg = Resources.SQLDataSourceMsg;
                            }
                            if (string.IsNullOrEmpty(workspace.DatabaseName))
                            {
                                msg = Resources.SQLDBNameMsg;
                            }
                            if (string.IsNullOrEmpty(workspace.UserName))
                            {
                                msg = Resources.SQLUserNameMsg;
                            }
                        }
                        // Stops at the first workspace with a missing field; the remaining
                        // selections are not checked.
                        if (!string.IsNullOrEmpty(msg))
                        {
                            Message = msg;
                            return false;
                        }
                    }
                }
                // Clears a stale validation hint without wiping report text.
                if (ValidateMsg.Contains(Message))
                {
                    Message = string.Empty;
                }
                return true;
            }
            // Reached when the tree has items but none selected carries an entity.
            Message = Resources.NoItemSelectedMsg;
            return false;
        }

        /// <summary>
        /// Depth-first walk that collects the entity of each selected item; children are visited
        /// whether or not their parent is selected.
        /// </summary>
        private void GetSelectedItem(List<MigrationEntity> entities, IEnumerable<SelectionItem> items)
        {           
            foreach (var item in items)
            {
                var entity = item.GetEntity();
                if (item.Selected && entity != null)
                {
                    entities.Add(entity);
                }
                if (item.ChildItems.Count > 0)
                {
                    GetSelectedItem(entities, item.ChildItems);
                }
            }
        }

        /// <summary>
        /// Groups selected entities by version prefix, keyed the same way that Process looks them
        /// up.
        /// </summary>
        private void GetSelectedItem(Dictionary<string, List<MigrationEntity>> entitiesMap, IEnumerable<SelectionItem> items)
        {
            // Precondition: a selected item with an entity must sit directly under a version group
            // registered in groupPrefixes, or the indexer throws KeyNotFoundException.
            foreach (var item in items)
            {
                var entity = item.GetEntity();
                if (item.Selected && entity != null)
                {
                    // Files the entity under the version whose group holds it, so each entity is
                    // migrated once, by its own version's service.
                    string prefixVersion = groupPrefixes[item.Parent];
                    if (!entitiesMap.Keys.Contains(prefixVersion))
                    {
                        entitiesMap.Add(prefixVersion, new List<MigrationEntity>());
                    }
                    entitiesMap[prefixVersion].Add(entity);
                }
                if (item.ChildItems.Count > 0)
                {
                    GetSelectedItem(entitiesMap, item.ChildItems);
                }
            }
        }

        #endregion

        /// <summary>
        /// The method is used to migrate
        /// </summary>
        private async void Process()
        {
            //Decision Order
            var entitiesMap = new Dictionary<string, List<MigrationEntity>>();
            // The map holds the same list objects that are reordered below, so the reordering
            // applies in place.
            this.GetSelectedItem(entitiesMap, this.selectionItems);

            foreach(var key in entitiesMap.Keys)
            {
                List<MigrationEntity> workspaces = new List<MigrationEntity>();
                List<MigrationEntity> entities = entitiesMap[key];
                // Moves Workspace entities to the end and keeps relative order, e.g. [W1, L1, W2]
                // becomes [L1, W1, W2]. The i-- after RemoveAt stops the shifted element from
                // being skipped. The match is on the exact type name "Workspace".
                for(int i = 0; i < entities.Count; i++)
                {
                    if(entities[i].GetType().Name.Equals("Workspace"))
                    {
                        workspaces.Add(entities[i]);
                        entities.RemoveAt(i);
                        i--;
                    }
                }
                foreach(var item in workspaces)
                {
                    entities.Add(item);
                }
            }

            // These lines run on the calling thread, before the first await.
            Main.Tab.SelectedItem = Main.summaryView;
            Main.migrateButton.IsEnabled = false;

            bool success = true;

            string CurrentATProductPrefix = BELRAVELEnvironment.CurrentATProductPreFix;
            int atProductNumber;
            if (int.TryParse(CurrentATProductPrefix.Substring(2, CurrentATProductPrefix.Length - 2),
                                                out atProductNumber) == false)
            {
                throw new Exception("Invalid curren AT product prefix number.");
            }
            else
            {
                // Starts at the current number itself, unlike the constructor; the map only holds
                // earlier prefixes, so that first pass finds no key.
                while (atProductNumber >= 171)
                {
                    string prefixVersion = CurrentATProductPrefix.Substring(0, 2) + atProductNumber;
                    if (entitiesMap.Keys.Contains(prefixVersion) && entitiesMap[prefixVersion].Count != 0)
                    {
                        MigrationService service = MigrationService.GetInstance(prefixVersion);
                        // Decrements before continue, since the decrement at the loop's end would
                        // be skipped and the loop would never end.
                        if (string.IsNullOrEmpty(service.WorkspacesFolder) && string.IsNullOrEmpty(service.LibrariesFolder))
                        {
                            atProductNumber--;
                            continue;
                        }
                        string info = "";
                        // Runs each version's migration on the thread pool and awaits it before
                        // moving to the next, so versions migrate one at a time, newest first.
                        await Task.Run(delegate
                        {
                            EnableCloseButton(false);
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine("Time\tCategory\tStatus\tAction");                      
                            try
                            {
                                // Each progress report is appended to the report text and pushed
                                // to the UI through UpdateInfo.
                                service.Migrate(entitiesMap[prefixVersion], (report) =>
                                {
                                    UpdateInfo(sb, report, null);
                                });
                            }
                            catch (Exception ex)
                            {
                                // A failed version marks the whole run failed, yet older versions
                                // still migrate.
                                success = false;
                                info = "Failed! " + ex.Message;
                                UpdateInfo(sb, new ReportEntity() { Result = ex.ToString() }, info);
                            }
                            finally
                            {
                                // The report is saved whether or not Migrate threw; on success
                                // info is empty, so Message ends up as just the saved-path line.
                                SaveReport(info, sb);
                            }
                        }
                        );
                    }
                    atProductNumber--;
                }
            }

            // The completion mark shows only if no version failed; the migrate button stays
            // disabled either way.
            if(success)
            {
                ShowCompleteMsg(true);
            }
            EnableCloseButton(true);
        }

        public static void CallHelp()
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            string assemblyFolder = Path.GetDirectoryName(assemblyLocation);
            // Swaps "\bin" in the folder path, e.g. C:\Tool\bin becomes
            // C:\Tool\Help\migrationtool.chm; with no "\bin" the path stays the folder,
            // File.Exists is false and the message box appears.
            string helpFilePath = assemblyFolder.Replace(@"\bin", @"\Help\" + "migrationtool.chm");

            if (File.Exists(helpFilePath))
            {
                Help.ShowHelp(null, helpFilePath);
            }
            else
            {
                MessageBox.Show("Help file not found!", "Basic Engineering V12 - Migration Tool",
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void ShowCompleteMsg(bool status)
        {
            // Called from Process after the background tasks have finished; the visibility change
            // goes through the dispatcher.
            Invoke(() => { Main.CompleteMsg.Visibility = status ? Visibility.Visible : Visibility.Hidden; });
        }
        private void EnableCloseButton(bool status)
        {
            // Called from background tasks as well as from Process, so the bound property is set
            // on the UI thread.
            Invoke(() => { CloseButtonStatus = status; });
        }

        private void SaveReport(string info, StringBuilder sb)
        {
            // Hyphens are used because colons cannot appear in file names. The hour is 12-hour
            // with an AM/PM marker, so two reports within the same second share a name, and the
            // later one is appended to the earlier.
            var reportFile = Path.Combine(Logger.LogFolder, string.Format("Migration Report {0:yyyy-MM-dd hh-mm-ss-tt}.txt", DateTime.Now));
            try
            {
                // AppendAllText creates the file if it is missing; a failure leaves info without
                // the path line.
                File.AppendAllText(reportFile, sb.ToString());
                info += "\nAnd Migration report also saved in path: " + reportFile;
            }
            catch (Exception)
            {
                //Ignore, just show message
            }
            // Called from the background task, so Message is set through the dispatcher.
            Invoke(() => { Message = info; });
        }

        private void UpdateInfo(StringBuilder sb, ReportEntity report, string msg)
        {
            // The file line may differ from the UI line: on failure the file gets the "Failed!"
            // text while Message shows the report's own text.
            if(string.IsNullOrEmpty(msg))
            {
                msg = report.ToString();
            }
            sb.AppendLine(msg);
            // Message, the bound Summary collection and the list control are touched only on the
            // UI thread.
            Invoke(() =>
            {
                Message = report.ToString();
                Summary.Add(report);
                Main.SummaryList.ScrollIntoView(report);
            });
        }

        #endregion

        #region INOTIFYPROPERTY INTERFACE IMPLEMENTATION
        /// <summary>
        /// PropertyChanged event is defined for view controls (so
        /// they know to refresh their values) to see changes to the
        /// View Model.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Set by the constructor; supplies the dispatcher and the controls that Process and the
        /// helpers change directly.
        /// </summary>
        public MainWindow Main { get; set; }
    }

}
