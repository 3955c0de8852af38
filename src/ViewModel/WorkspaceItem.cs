using BELRAVEL.Migration.Service.Entities;

namespace BELRAVEL.Migration.ViewModel
{
    /// <summary>
    /// A workspace in the selection tree. Ticking it ticks the library that it uses and shows its
    /// database settings.
    /// </summary>
    public class WorkspaceItem : SelectionItem
    {
        private SelectionItem libraryItem;

        public WorkspaceItem(Workspace workspace, SelectionItem libraryItem) : base(workspace, null)
        {
            this.libraryItem = libraryItem;
        }

        public Workspace Workspace
        {
            get { return (Workspace)migrationEntity; }
        }

        public override bool Selected
        {
            get { return base.Selected; }
            set
            {
                // The library item counts the ticked workspaces that use it, and is unticked again
                // only when none is left.
                if (libraryItem != null && value != selected)
                {
                    libraryItem.SharedCount += value ? 1 : -1;
                    if (value || libraryItem.SharedCount == 0)
                    {
                        libraryItem.Selected = value;
                    }
                }
                base.Selected = value;
            }
        }

        public override bool ShowDatabaseSetting
        {
            get { return showDatabaseSetting; }
            set
            {
                this.showDatabaseSetting = value;
                Notify("ShowDatabaseSetting");
            }
        }
    }
}
