/*
 * Keeps the list of product collections: a built-in "All Books" entry with ID -2 at index 0,
 * followed by the rows of the product_collection table. Its commands switch between three modes:
 * adding one new collection, renaming the existing ones, and a move mode in which clicking a
 * collection adds or moves the products picked in ProductsViewModel into it. Selecting a
 * collection with a display update sets _bCollectionChanged, clears every filter and asks
 * ProductsViewModel to refresh. The next FilterList call then reloads the member IDs into
 * _objProductsInCurrentCollection and hides every product outside them. ID -1 marks a collection
 * that has been typed but not yet saved.
 */
using evranex.com.magic.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data;
using evranex.com.magic.vo;
using MvvmFoundation.Wpf;

using System.Windows.Input;
using evranex.com.magic.commands;
using System.Windows.Threading;
using evranex.com.magic.config;
using evranex.com.magic.enums;
using evranex.com.utils;

namespace evranex.com.magic.vm
{
    public class CollectionsViewModel : ObservableObject
    {
        /// <summary>
        /// Display name of the built-in entry. Saving is refused for any collection whose name
        /// equals it, ignoring case.
        /// </summary>
        private const String ALL_BOOKS = "All Books";

        /// <summary>
        /// Set by LoadCollectionList. SaveCollectionItem calls through this field, so it relies on
        /// the constructor having loaded the list first.
        /// </summary>
        DatabaseManager _objDatabaseManager;
        private static CollectionsViewModel _objInstance;
        /// <summary>
        /// Created on first read with no locking. Construction reads the database and builds the
        /// whole list.
        /// </summary>
        public static CollectionsViewModel Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new CollectionsViewModel();
                }
                return _objInstance;
            }
        }

        /// <summary>
        /// Index 0 holds the All Books entry, and the loops that edit or save collections start at
        /// 1 to skip it.
        /// </summary>
        private ObservableCollection<CollectionViewModel> _objAllCollectionItems = new ObservableCollection<CollectionViewModel>();

        /// <summary>
        /// The collection whose products are shown. CollectionSelected compares it by reference to
        /// ignore a repeated click and to tell whether products are being moved out of All Books.
        /// </summary>
        private CollectionViewModel _objSelectedCollectionItem;
        /// <summary>
        /// Set when a selection updates the display, and cleared by the next FilterList, which then
        /// reloads the member IDs once.
        /// </summary>
        private bool _bCollectionChanged;

        bool _isNewButtonEnable = true;
        bool _bEditButtonVisible = true;
        bool _bAllProductsCollectionSelected = false;
        /// <summary>
        /// True between OnEditClick and the next OnSaveClick, so that Save takes the rename path
        /// instead of saving a new item.
        /// </summary>
        bool _bInEditItemsMode = false;
        bool _bInEditCollectionsMode = false;
        bool _bShowSelectAll = false;
        bool _bShowSelectNone = false;

        #region commands
        private ICommand _cmdNewClick;
        private ICommand _cmdEditItemsClick;
        private ICommand _cmdSaveClick;
        private ICommand _cmdEditCollectionClick;
        private ICommand _cmdDoneEditCollectionClick;

        private ICommand _cmdSelectAllProducts;
        private ICommand _cmdSelectNoneProducts;
        #endregion commands

        /// <summary>
        /// Product IDs, as strings, of the selected collection. FilterList shows only products
        /// whose ID is in this list. SetCollectionItems replaces the list rather than clearing it,
        /// so a list read earlier through ProductsInCurrentCollection is not updated.
        /// </summary>
        List<String> _objProductsInCurrentCollection = new List<String>();

        bool _bShowEditProductsInCollectionsButton = true;

        /// <summary>
        /// Order matters: All Books is added and selected before the database rows, so it sits at
        /// index 0. Edit is enabled only when at least one stored collection follows it; for
        /// example, 3 stored rows give Count 4 and true.
        /// </summary>
        private CollectionsViewModel()
        {
            CreateAllBooksCollection();
            LoadCollectionList();

            EditCollectionItemEnabled = _objAllCollectionItems.Count > 1 ? true : false;
        }

        /// <summary>
        /// Selects the entry without a display update, so no filter or product refresh runs during
        /// construction. All Books gets no OnDelete handler, so objCollection_OnDelete is never
        /// called for it.
        /// </summary>
        private void CreateAllBooksCollection()
        {
            CollectionItem objInfo = new CollectionItem() { ID = -2, Name = ALL_BOOKS, IsEditable = false, InEditMode = false };
            CollectionViewModel objCollection = new CollectionViewModel(objInfo);
            _objAllCollectionItems.Add(objCollection);
            CollectionSelected(objCollection, false);
            // Because of this, the first FilterList does not reload from the database. The All
            // Books list is filled only through AddProductToAllProductsCollection until a
            // collection is selected with a display update.
            _bCollectionChanged = false;
        }

        bool _bEditCollectionItemEnabled = true;

        public ObservableCollection<CollectionViewModel> CollectionItems
        {
            get { return _objAllCollectionItems; }
        }

        public bool IsNewButtonEnable
        {
            get { return _isNewButtonEnable; }
            set { _isNewButtonEnable = value; RaisePropertyChanged("IsNewButtonEnable"); }
        }

        public bool EditCollectionItemEnabled
        {
            get { return _bEditCollectionItemEnabled; }
            set { _bEditCollectionItemEnabled = value; RaisePropertyChanged("EditCollectionItemEnabled"); }
        }


        public bool IsEditButtonVisible
        {
            get { return _bEditButtonVisible; }
            set { _bEditButtonVisible = value; RaisePropertyChanged("IsEditButtonVisible"); }
        }

        public bool InEditCollectionsMode
        {
            get { return _bInEditCollectionsMode; }
            set { _bInEditCollectionsMode = value; RaisePropertyChanged("InEditCollectionsMode"); }
        }

        public bool ShowSelectAll
        {
            get { return _bShowSelectAll; }
            set { _bShowSelectAll = value; RaisePropertyChanged("ShowSelectAll"); }
        }

        public bool ShowSelectNone
        {
            get { return _bShowSelectNone; }
            set { _bShowSelectNone = value; RaisePropertyChanged("ShowSelectNone"); }
        }

        
        /// <summary>
        /// True when the selected entry has ID -2. It is set by CollectionSelected without raising
        /// PropertyChanged.
        /// </summary>
        public bool AllProductsCollectionSelected
        {
            get { return _bAllProductsCollectionSelected; }
        }

        public bool ShowEditProductsInCollectionsButton
        {
            get { return _bShowEditProductsInCollectionsButton; }
            set { _bShowEditProductsInCollectionsButton = value; RaisePropertyChanged("ShowEditProductsInCollectionsButton"); }
        }

        #region icommands
        /// <summary>
        /// Each command is created on first read and can always execute, because its CanExecute
        /// delegate returns true.
        /// </summary>
        public ICommand NewClick
        {
            get
            {
                if (_cmdNewClick == null)
                {
                    _cmdNewClick = new DelegateCommand(OnNewClick, () => { return true; });
                }
                return _cmdNewClick;
            }
        }

        public ICommand EditClick
        {
            get
            {
                if (_cmdEditItemsClick == null)
                {
                    _cmdEditItemsClick = new DelegateCommand(OnEditClick, () => { return true; });
                }
                return _cmdEditItemsClick;
            }
        }


        public ICommand EditCollectionClick
        {
            get
            {
                if (_cmdEditCollectionClick == null)
                {
                    _cmdEditCollectionClick = new DelegateCommand(OnEditCollectionClick, () => { return true; });
                }
                return _cmdEditCollectionClick;
            }
        }

        public ICommand DoneEditCollectionClick
        {
            get
            {
                if (_cmdDoneEditCollectionClick == null)
                {
                    _cmdDoneEditCollectionClick = new DelegateCommand(OnDoneEditCollectionClick, () => { return true; });
                }
                return _cmdDoneEditCollectionClick;
            }
        }


        public ICommand SelectAll
        {
            get
            {
                if (_cmdSelectAllProducts == null)
                {
                    _cmdSelectAllProducts = new DelegateCommand(OnSelectAll, () => { return true; });
                }
                return _cmdSelectAllProducts;
            }
        }

        public ICommand SelectNone
        {
            get
            {
                if (_cmdSelectNoneProducts == null)
                {
                    _cmdSelectNoneProducts = new DelegateCommand(OnSelectNone, () => { return true; });
                }
                return _cmdSelectNoneProducts;
            }
        }


        public ICommand SaveClick
        {
            get
            {
                if (_cmdSaveClick == null)
                {
                    _cmdSaveClick = new DelegateCommand(OnSaveClick, () => { return true; });
                }
                return _cmdSaveClick;
            }
        }
        #endregion icommnds

        /// <summary>
        /// Returns the live list. A later selection replaces it, so a reference kept from an
        /// earlier read goes stale.
        /// </summary>
        public List<String> ProductsInCurrentCollection
        {
            get { return _objProductsInCurrentCollection; }
        }

        /// <summary>
        /// Disabling New also marks that a new item is pending, since SaveCollectionItem only saves
        /// while IsNewButtonEnable is false.
        /// </summary>
        private void OnNewClick()
        {

            IsNewButtonEnable = false;
            IsEditButtonVisible = false;
            AddCollectionItem();
        }

        /// <summary>
        /// Puts every collection after All Books into edit mode and sets the flag that sends the
        /// next Save down the rename path.
        /// </summary>
        private void OnEditClick()
        { 

            _bInEditItemsMode = true;

            // first item is "ALL BOOKS", we do not want to edit that.
            for (int i = 1; i < CollectionItems.Count; i++)
            {
                _objAllCollectionItems[i].InEditMode = true;
            }

            IsNewButtonEnable = false;
            IsEditButtonVisible = false;
        }

        /// <summary>
        /// Starts move mode: the next CollectionSelected call adds or moves the products picked in
        /// ProductsViewModel into the clicked collection.
        /// </summary>
        private void OnEditCollectionClick()
        { 
            InEditCollectionsMode = true;
            ShowSelectAll = true;
        }

        private void OnSelectNone()
        {
            ProductsViewModel.Instance.DeselectAllForCollectionMovement();
            ShowSelectAll = true;
            ShowSelectNone = false;
        }

        /// <summary>
        /// Select All and Select None swap places, so only the action that would change the picks
        /// is offered.
        /// </summary>
        private void OnSelectAll()
        { 
            ProductsViewModel.Instance.SelectAllForCollectionMove();
            ShowSelectAll = false;
            ShowSelectNone = true;
        }

        /// <summary>
        /// Leaves move mode and clears the product picks. CollectionSelected calls this after each
        /// move, so a single move ends the mode.
        /// </summary>
        private void OnDoneEditCollectionClick()
        {
            InEditCollectionsMode = false;
            ShowSelectAll = false;
            ShowSelectNone = false;

            ProductsViewModel.Instance.DeselectAllForCollectionMovement();
        }

        /// <summary>
        /// On the rename path, each edited name is either accepted into one batch update or
        /// rejected and then reset to its stored name. On the other path, SaveCollectionItem
        /// handles the pending new item. Both paths end by restoring the buttons.
        /// </summary>
        private void OnSaveClick()
        {
            if (_bInEditItemsMode)
            {
                _bInEditItemsMode = false;
                if (CollectionItems.Count > 1)
                {
                    List<KeyValuePair<int, String>> objEditableCollectionItems = new List<KeyValuePair<int, string>>();
                    List<CollectionViewModel> objDuplicateCollectionItems = new List<CollectionViewModel>();
                    for (int i = 1; i < CollectionItems.Count; i++)
                    {
                        CollectionViewModel objItem = _objAllCollectionItems[i];
                        objItem.InEditMode = false;

                        // Compares against names already accepted in this pass, ignoring case.
                        // Find returns a default pair with Key 0 when nothing matches, so Key > 0
                        // means a match with a positive ID. For example, renaming two items to
                        // Poems and poems accepts the first and rejects the second.
                        KeyValuePair<int, string> objPair =  objEditableCollectionItems.Find(obj => obj.Value.ToLower() == objItem.Name.ToLower());
                        // A name is rejected if it is empty, repeated in this pass, reported by
                        // IsDupplicateName, or equal to All Books ignoring case. IsDupplicateName
                        // asks the database, so an item left at its current name can land here and
                        // is then reset to that same stored name.
                        if(String.IsNullOrEmpty(objItem.Name) || objPair.Key > 0 || IsDupplicateName(objItem.Name) || objItem.Name.ToLower() == ALL_BOOKS.ToLower())
                        {
                            objDuplicateCollectionItems.Add(objItem);
                        }
                        else
                        {
                            objEditableCollectionItems.Add(new KeyValuePair<int, string>(objItem.ID, objItem.Name));

                        }
                    }

                    // A single database call writes all the accepted names.
                    if (objEditableCollectionItems.Count > 0)
                    {
                        DatabaseManager.Instance.UpdateEditableCollectionItems(objEditableCollectionItems);
                    }

                    // Re-reads the stored names to restore each rejected item; accepted items are
                    // left as edited.
                    DataSet objDS = DatabaseManager.Instance.FetchAllProductCollections();
                    DataRowCollection objRows = objDS.Tables["product_collection"].Rows;
                    for (int i = 0; i < objRows.Count; i++)
                    {
                        DataRow objRow = objRows[i];
                        int iID = Convert.ToInt16(objRow["collection_id"]);
                        String strName = objRow["collection_name"].ToString();

                        CollectionViewModel objduplicate = objDuplicateCollectionItems.Find(obj => obj.ID == iID);
                        if (objduplicate != null)
                            objduplicate.Name = strName;
                    }
                }
            }
            else 
            { 
                SaveCollectionItem();
            }

            IsNewButtonEnable = true;
            IsEditButtonVisible = true;
            // Recomputed because adding or rejecting a new item changes the count.
            EditCollectionItemEnabled = _objAllCollectionItems.Count > 1 ? true : false;

        }

        /// <summary>
        /// Appends without clearing the list. The constructor calls it once, after All Books has
        /// been added.
        /// </summary>
        public void LoadCollectionList()
        {
            _objDatabaseManager = DatabaseManager.Instance;
            CollectionItem objCollectionInfo;

            DataSet objDS = _objDatabaseManager.FetchAllProductCollections();
            DataRowCollection objRows = objDS.Tables["product_collection"].Rows;
            for (int i = 0; i < objRows.Count; i++)
            {
                DataRow objRow = objRows[i];
                objCollectionInfo = new CollectionItem();
                objCollectionInfo.ID = Convert.ToInt16(objRow["collection_id"]);
                objCollectionInfo.Name = objRow["collection_name"].ToString();
                objCollectionInfo.IsEditable = Convert.ToBoolean(objRow["Is_Editable"]);
                objCollectionInfo.InEditMode = false;

                CollectionViewModel objCollection = new CollectionViewModel(objCollectionInfo);
                // Lets each stored collection remove itself through objCollection_OnDelete.
                objCollection.OnDelete += new EventHandler(objCollection_OnDelete);
                _objAllCollectionItems.Add(objCollection);
            }

        }
 
        /// <summary>
        /// Appends a blank item with ID -1 and InNewMode set. It stays unsaved until
        /// SaveCollectionItem either gives it the database ID or removes it.
        /// </summary>
        public void AddCollectionItem()
        {
            CollectionItem objInfo = new CollectionItem();
            objInfo.ID = -1;
            objInfo.Name = string.Empty;
            objInfo.InNewMode = true;
            objInfo.IsEditable = true;
            CollectionViewModel objCollection = new CollectionViewModel(objInfo);
            objCollection.OnDelete += new EventHandler(objCollection_OnDelete);

            _objAllCollectionItems.Add(objCollection);

            // playback of ADD or EDIT steps the auto-focus.
            // hence set the focus on the new item using a short timer
            DispatcherTimer objTimer = new DispatcherTimer();
            // A 50 ms delay on the dispatcher, so that focus is set after the new row has been
            // added.
            objTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            objTimer.Tick += new EventHandler(SetFocusOnNewCollectionItem); 
            objTimer.Start();
        }

        /// <summary>
        /// Runs only once: it unsubscribes and stops its own timer, then asks the last item,
        /// normally the one just added, to focus its Name field.
        /// </summary>
        private void SetFocusOnNewCollectionItem(object sender, EventArgs e)
        {
            DispatcherTimer objTimer = (DispatcherTimer)sender;
            objTimer.Tick -= new EventHandler(SetFocusOnNewCollectionItem);
            objTimer.Stop();
            _objAllCollectionItems.Last().RaiseMoveFocus("Name");

        }

        /// <summary>
        /// Removes the item from the list only, with no database call here. ID -1 means the unsaved
        /// new item was dropped, so New and Edit come back. All Books is then selected with a
        /// display update, which returns early if it was already selected.
        /// </summary>
        private void objCollection_OnDelete(object sender, EventArgs e)
        {
            CollectionViewModel objCollection = sender as CollectionViewModel;
            if (objCollection.ID == -1)
            {
                IsNewButtonEnable = true;
                IsEditButtonVisible = true;
            }

            objCollection.OnDelete -= new EventHandler(objCollection_OnDelete);
            _objAllCollectionItems.Remove(objCollection);
            CollectionSelected(_objAllCollectionItems.First<CollectionViewModel>(), true);
        }

        
        /// <summary>
        /// Acts only while a new item is pending (New disabled). It takes the last item as that new
        /// one, because AddCollectionItem appended it there.
        /// </summary>
        public void SaveCollectionItem()
        {
            if (!IsNewButtonEnable)
            {
                CollectionViewModel objCollection = _objAllCollectionItems[CollectionItems.Count - 1];
                objCollection.InNewMode = false;
                // A rejected name removes the item without any database call; for example, "all
                // books" or a name that already exists removes it.
                if (String.IsNullOrEmpty(objCollection.Name) || IsDupplicateName(objCollection.Name) || objCollection.Name.ToLower() == ALL_BOOKS.ToLower())
                {
                    _objAllCollectionItems.Remove(objCollection);
                }
                else
                {
                    int iCollectionID = _objDatabaseManager.AddProductCollection(objCollection.Name);
                    // A result of -1 drops the item; any other value replaces the temporary ID -1.
                    if (iCollectionID != -1)
                    {
                        objCollection.ID = iCollectionID;

                    }
                    else
                    {
                        _objAllCollectionItems.Remove(objCollection);

                    }
                }
            }
        }

        /// <summary>
        /// In move mode, a click first writes the move, then always leaves move mode and hides the
        /// popup. After that the normal selection runs, which is skipped for an item in edit mode
        /// or for the one already selected.
        /// </summary>
        public void CollectionSelected(CollectionViewModel objCollectionItem, bool bUpdateDisplay)
        {
            if (InEditCollectionsMode)
            {
                // All Books cannot be a move target, so clicking it only leaves move mode.
                if (objCollectionItem != _objAllCollectionItems.First<CollectionViewModel>())
                {
                    List<String> objSelectedProducts = ProductsViewModel.Instance.GetSelectedProductsForCollectionChange();
                    if (objSelectedProducts.Count > 0)
                    {
                        // From All Books, the products are added to the target; from a stored
                        // collection, they are moved from its ID to the target's ID.
                        if (_objSelectedCollectionItem == _objAllCollectionItems.First<CollectionViewModel>())
                        {
                            // User is trying to move products from first collectionitem ("ALL BOOKS")
                            DatabaseManager.Instance.AddProductsToCollection(objSelectedProducts, objCollectionItem.ID);
                        }
                        else
                        {
                            DatabaseManager.Instance.MoveProductsToNewCollection(objSelectedProducts, _objSelectedCollectionItem.ID, objCollectionItem.ID);
                        }
                    }
                }

                OnDoneEditCollectionClick();
                PopupViewModel.Instance.ShowHideCollectionPopup = false;
            }

            // Do not select/deselect an item that is in edit mode
            if (objCollectionItem.InEditMode || objCollectionItem == _objSelectedCollectionItem)
                return;

            // Clears every flag first, so exactly one item ends up Selected.
            for (int i = 0; i < CollectionItems.Count; i++)
            {
                _objAllCollectionItems[i].Selected = false;
            }
            objCollectionItem.Selected = true;
            _objSelectedCollectionItem = objCollectionItem;
            _bAllProductsCollectionSelected = objCollectionItem.ID == -2 ? true : false;

            // Turns off each filter's UpdateView before DeselectAll, so the filters do not each
            // refresh. A single ProductsViewModel refresh from the collections point follows.
            if (bUpdateDisplay)
            {
                _bCollectionChanged = true;
                foreach (FilterViewModel objFilter in FiltersViewModel.Instance.Filters)
                {
                    objFilter.UpdateView = false;
                    objFilter.DeselectAll.Execute(null);
                }

                ProductsViewModel.Instance.UpdateView(ViewUpdateBeginPoint.COLELCTIONS);
            }

        }

        /// <summary>
        /// Records IDs only while All Books is selected. Duplicates are not checked, and Contains
        /// in FilterList matches them all the same.
        /// </summary>
        public void AddProductToAllProductsCollection(String strID)
        {
            if (_objSelectedCollectionItem.ID == -2)
            {
                _objProductsInCurrentCollection.Add(strID);
            }
        }

        /// <summary>
        /// Members keep visibility changes allowed, while non-members are collapsed and locked.
        /// Members are forced visible only right after a collection change; otherwise the
        /// visibility already set on them is kept.
        /// </summary>
        public void FilterList(IEnumerable<ProductViewModel> objListToFilter)
        {
            // A changed collection comes with every filter cleared, so its members are all shown.
            bool bCollectionChanged = _bCollectionChanged;
            if (_bCollectionChanged)
            {
                _bCollectionChanged = false;
                SetCollectionItems();
            }

            

            foreach (ProductViewModel objProduct in objListToFilter)
            {
                if (_objProductsInCurrentCollection.Contains(objProduct.ID))
                {
                    objProduct.AllowVisibilityChange = true;
                    if (bCollectionChanged)
                    {
                        objProduct.Visible = System.Windows.Visibility.Visible;
                    }
                }
                else 
                {
                    objProduct.Visible = System.Windows.Visibility.Collapsed;
                    objProduct.AllowVisibilityChange = false;
                }
            }

            // This is required so that the two way Binding works.
            // just setting in the ProductViewModel fails to update the Products View
            // As it uses the RelayCommand for Load and that equality test fails since the Object belongs to the same class
            // hence the first product of the collection gets its own visibility set again, which raises the change.
            ProductViewModel objFirstProduct = objListToFilter.FirstOrDefault<ProductViewModel>();
            if (objFirstProduct != null && objFirstProduct.AllowVisibilityChange)
            {
                objFirstProduct.Visible = objFirstProduct.Visible;
            }
        }

        /// <summary>
        /// An ID above -1 loads that collection's products; All Books (-2) or an unsaved item (-1)
        /// loads every product. Any exception is logged, and the list keeps whatever IDs were
        /// collected into the fresh list before the failure.
        /// </summary>
        private void SetCollectionItems()
        {
            try
            {
                if (_objSelectedCollectionItem.ID > -1)
                {
                    _objProductsInCurrentCollection = new List<String>();

                    DataSet objDS = DatabaseManager.Instance.GetProductsForCollection(_objSelectedCollectionItem.ID);

                    DataRowCollection objRows = objDS.Tables["Product_Collection_Details"].Rows;
                    for (int i = 0; i < objRows.Count; i++)
                    {
                        DataRow objRow = objRows[i];
                        if (objRow["PRODUCT_ID"] != null)
                        {
                            _objProductsInCurrentCollection.Add(objRow["Product_ID"].ToString());

                        }
                    }
                }
                else
                {
                    _objProductsInCurrentCollection = new List<String>();
                    DataSet objDS = DatabaseManager.Instance.FetchAllProducts();
                    DataRowCollection objRows = objDS.Tables["Products"].Rows;
                    for (int i = 0; i < objRows.Count; i++)
                    {
                        DataRow objRow = objRows[i];
                        if (objRow["PRODUCTID"] != null)
                        {
                            _objProductsInCurrentCollection.Add(objRow["PRODUCTID"].ToString());


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.ExceptionLogging(Config.LogFile, "FetchCollectionItems() " + ex.Message, ex.StackTrace, Config.WriteLog);
            }
        }

        /// <summary>
        /// Any exception from the database check is swallowed and reported as false, so the name is
        /// treated as new.
        /// </summary>
        private bool IsDupplicateName(string collectionName)
        {
            bool bDupplicate = false;

            try
            {
                // Is this a dupplicate collection name.
                bDupplicate = DatabaseManager.Instance.IsCollectionNameExist(collectionName);
            }
            catch (Exception)
            {

            }

            return bDupplicate;
        }
    }
}
