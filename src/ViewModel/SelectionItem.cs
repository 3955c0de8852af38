/*
 * Models one checkable node in a tree of migration choices for WPF binding, optionally wrapping a
 * MigrationEntity whose name it keeps in step. A node with children derives its selection from
 * them, and setting it pushes the value down to enabled children. It then raises change notices
 * for itself and its parent so the parent's checkbox refreshes. Children are attached through
 * AddChild, which links the back-reference used for that parent notice.
 */
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Shared.Utilities;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace BELRAVEL.Migration.ViewModel
{
    public class SelectionItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Back-reference set by the constructor or AddChild; the Selected setter raises a notice
        /// on it.
        /// </summary>
        private SelectionItem parent;
        protected bool selected;
        protected bool showDatabaseSetting;

        protected MigrationEntity migrationEntity;
        private bool isEnabled = true;
        private string itemName = string.Empty;
        private ObservableCollection<SelectionItem> childItems = new ObservableCollection<SelectionItem>();

        public event PropertyChangedEventHandler PropertyChanged;
        public SelectionItem(string name, SelectionItem parent = null)
        {
            this.itemName = name;
            this.parent = parent;
        }

        public SelectionItem(MigrationEntity entity, SelectionItem parent = null)
        {
            this.migrationEntity = entity;
            this.itemName = entity.Name;
            this.parent = parent;
        }

        public SelectionItem Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                this.PropertyChanged.Notify(this, "Parent");
            }
        }
        /// <summary>
        /// The getter recurses through each child's Selected, so a parent reflects its whole
        /// subtree: with child A selected and B not, it reads false. Disabled children count here
        /// although the setter skips them, so a parent with a disabled unselected child still reads
        /// false after being set true.
        /// </summary>
        public virtual bool Selected
        {
            get
            {
                if(childItems != null && childItems.Count > 0)
                {
                    foreach(SelectionItem item in childItems)
                    {
                        if(!item.Selected)
                        {
                            return false;
                        }
                    }

                    return true;
                }

                return selected;
            }

            set
            {
                if (childItems != null && childItems.Count > 0)
                {
                    foreach (SelectionItem item in childItems)
                    {
                        if(item.isEnabled)
                        {
                            item.Selected = value;
                        }
                    }
                }
                else
                {
                    // The field is only written for leaves; once children exist, the state lives
                    // in them.
                    selected = value;
                }

                this.PropertyChanged.Notify(this, "Selected");
                // This second notice lets the parent re-read its derived state, which changed
                // although none of its own fields did.
                this.PropertyChanged.Notify(parent, "Selected");

                this.ShowDatabaseSetting = value;
                // Makes WPF re-run CanExecute on commands so their availability follows the new
                // selection.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public string ItemName { get { return itemName; } set
            {
                this.itemName = value;
                // Name-only items have no entity; otherwise the edited name is written through to
                // it.
                if(this.migrationEntity != null)
                {
                    this.migrationEntity.Name = itemName;
                }
                this.PropertyChanged.Notify(this, "ItemName");
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                this.isEnabled = value;
                this.PropertyChanged.Notify(this, "IsEnabled");
            }
        }

        public virtual MigrationEntity GetEntity()
        {
            return migrationEntity;
        }

        public ObservableCollection<SelectionItem> ChildItems
        {
            get { return childItems; }
            set
            {
                childItems = value;
                this.PropertyChanged.Notify(this, "ChildItems");
            }
        }

        public void AddChild(SelectionItem item)
        {
            if(item != null)
            {
                // Parent is linked before adding so the child can notify this node on selection
                // changes; null is ignored and duplicates are not checked.
                item.Parent = this;
                this.ChildItems.Add(item);
            }
        }

        public SelectionItem FindChildItem(string name)
        {
            // Only direct children are searched, with a case-sensitive ordinal match; null when
            // none matches.
            return this.childItems.Where(i => i.ItemName.Equals(name)).FirstOrDefault();
        }

        public bool HasSelectedItem
        {
            get
            {
                // Reads raw fields of this node and its direct children, not the derived Selected,
                // so a selected grandchild alone gives false.
                if(this.selected)
                {
                    return true;
                }

                foreach(SelectionItem item in this.childItems)
                {
                    if(item.selected)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public virtual bool ShowDatabaseSetting
        {
            // In this class the getter always returns false whatever is assigned; being virtual, a
            // derived type can supply its own value.
            get { return false; }
            set
            {
                this.showDatabaseSetting = false;
            }
        }

        public int SharedCount { get; set; }

        public void Notify(string name)
        {
            this.PropertyChanged.Notify(this, name);
        }
    }
}
