/*
 * Wraps one CollectionItem so a view can bind to its ID, name, edit, new and selected flags, and
 * every property reads and writes straight through to that item. Name, InEditMode, InNewMode and
 * Selected raise change notifications; ID and IsEditable do not. The Select command hands this
 * item to the CollectionsViewModel singleton, and the Delete command removes the row from the
 * database before raising OnDelete. MoveFocus lets the view move focus to a named property's
 * control.
 */
using System;
using evranex.com.magic.commands;
using evranex.com.magic.model;
using evranex.com.magic.vo;
using MvvmFoundation.Wpf;
using FocusVMLib;

namespace evranex.com.magic.vm
{
    public class CollectionViewModel : ObservableObject, IFocusMover
    {
        //Event raised when COLLECTIONS item is deleted
        public event EventHandler OnDelete;

        //To give focus between controls
        public event EventHandler<MoveFocusEventArgs> MoveFocus;

        /// <summary>
        /// The wrapped model item, set once in the constructor; all state lives here rather than in
        /// the view model.
        /// </summary>
        private CollectionItem _objCollectionItem;
        /// <summary>
        /// Taken once from DatabaseManager.Instance and used only when deleting.
        /// </summary>
        private DatabaseManager _objDatabaseManager;

        //Commands
        private System.Windows.Input.ICommand _cmdSelect;
        /// <summary>
        /// Both commands are created on first access and cached, so every binding gets the same
        /// instance.
        /// </summary>
        private System.Windows.Input.ICommand _cmdDelete;

        public CollectionViewModel(CollectionItem objCollectionItem)
        {
            this._objCollectionItem = objCollectionItem;
            this._objDatabaseManager = DatabaseManager.Instance;
        }

        public int ID
        {
            get
            {
                return this._objCollectionItem.ID;
            }
            set
            {
                _objCollectionItem.ID = value;
            }
        }

        public String Name
        {
            get
            {
                return _objCollectionItem.Name;
            }
            set
            {
                _objCollectionItem.Name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        public bool IsEditable
        {
            get
            {
                return _objCollectionItem.IsEditable;
            }
            set
            {
                _objCollectionItem.IsEditable = value;
            }
        }

        public bool InEditMode
        {
            get
            {
                return _objCollectionItem.InEditMode;
            }
            set
            {
                // When IsEditable is false the assignment is dropped and no notification fires, so
                // setting InEditMode to true on a non-editable item leaves it false.
                if (this.IsEditable)
                {
                    _objCollectionItem.InEditMode = value;
                    this.RaisePropertyChanged("InEditMode");
                }
            }
        }

        public bool InNewMode
        {
            get
            {
                return _objCollectionItem.InNewMode;
            }
            set
            {
                _objCollectionItem.InNewMode = value;
                this.RaisePropertyChanged("InNewMode");
            }
        }

        public bool Selected
        {
            get
            {
                return _objCollectionItem.Selected;
            }
            set
            {
                _objCollectionItem.Selected = value;
                this.RaisePropertyChanged("Selected");
            }
        }


        //Commands
        public System.Windows.Input.ICommand Select
        {
            get
            {
                if (_cmdSelect == null)
                {
                    // The can-execute delegate always returns true, so the bound control is never
                    // disabled.
                    _cmdSelect = new DelegateCommand(this.OnClickSelect, () => true);
                }
                return _cmdSelect;
            }
        }

        public System.Windows.Input.ICommand Delete
        {
            get
            {
                if (_cmdDelete == null)
                {
                    _cmdDelete = new DelegateCommand(this.OnRemove, () => true);
                }
                return _cmdDelete;
            }
        }

        private void OnClickSelect()
        {
            // Selection is decided by the CollectionsViewModel singleton, which receives this item
            // with true.
            CollectionsViewModel.Instance.CollectionSelected(this, true);
        }

        private void OnRemove()
        {
            //Delete item in db
            if (ID > -1)
            {
                // Only IDs above -1 reach the database; an item with ID -1 skips the delete, but
                // OnDelete below still fires so listeners can drop it.
                _objDatabaseManager.DeleteProductCollection(ID);
            }

            // The handler is copied to a local first so a handler removed between the null check
            // and the call cannot cause a null invoke.
            EventHandler objDeleteEvent = this.OnDelete;
            if (objDeleteEvent != null)
            {
                EventArgs objEventArgs = new EventArgs();
                objDeleteEvent(this, objEventArgs);
            }
        }

        /// <summary>
        /// The property name travels in MoveFocusEventArgs for the view's focus handler to act on.
        /// </summary>
        public void RaiseMoveFocus(String focusedProperty)
        {
            EventHandler<MoveFocusEventArgs> eventHandler = MoveFocus;
            if (eventHandler != null)
            {
                MoveFocusEventArgs eventArgs = new MoveFocusEventArgs(focusedProperty);
                eventHandler(this, eventArgs);
            }
        }
    }
}
