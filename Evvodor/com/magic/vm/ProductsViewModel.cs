/*
 * Keeps one shelf of product view models and drives what the user sees and launches. AddProduct
 * wraps each incoming product in a type-specific view model and puts it in two places: the front
 * of the bound collection, and the end of a plain list used for duplicate checks and theme
 * lookups. UpdateView runs the filter, collection and sorting stages in ascending enum order from
 * a chosen start, then recomputes NoContent. LoadUnloadProductViews loads only the visible
 * products inside the StartIndex..EndIndex window. Launch requests arrive through a static
 * ProductViewModel event and are sent, by product type, to the matching reader, player or browser;
 * a book launch stores the reader that the data-saving members use afterwards. Reset clears all of
 * this and detaches the ProductsAdded handler that SetEventsOnLogin attaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;

using MvvmFoundation.Wpf;
using csecure.com.security;
using evranex.com.magic.vm;
using evranex.com.magic.model;
using evranex.com.magic.vo;
using evranex.com.magic.commands;
using evranex.com.magic.enums;
using evranex.com.magic.interfaces;
using evranex.com.magic.vm.externalComponents;
using evranex.com.utils;
using evranex.com.magic.config;
using evranex.Properties;
using evranex.com.magic.vm.Analytics;

namespace evranex.com.magic.vm
{
    /// <summary>
    /// Created lazily through Instance and registered with ActionableObjectManager under two keys,
    /// so actions for either key reach Open, OpenInkPad and the other IActionableObject members
    /// below.
    /// </summary>
    public class ProductsViewModel : ObservableObject, IActionableObject
    {
        /// <summary>
        /// Raised from TotalProductsDownloadingCountChanged when the download total reads zero
        /// after CancelAllDownloads was called with bIsAppExiting set to true.
        /// </summary>
        public event EventHandler ProductsDownloadCancelled;
        /// <summary>
        /// Raised only from PromptSelected, just before a downloaded product's SelectProduct
        /// command runs.
        /// </summary>
        public event EventHandler ProductLaunching;        
        ////////////////////////////////////////////////

        private const int INITIAL_START_INDEX = 0;
        /// <summary>
        /// Inclusive bounds of the first load window, positions 0 to 50; the constructor and Reset
        /// both restore these values.
        /// </summary>
        private const int INITIAL_END_INDEX = 50;        
        
        /// <summary>
        /// Pairs of product ID and reader theme ID whose theme must be fetched again;
        /// DownloadReaderThemes rebuilds it on each call.
        /// </summary>
        private List<KeyValuePair<string, string>> _lstReaderThemes = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Set by CancelAllDownloads; while true, the download total reaching zero raises
        /// ProductsDownloadCancelled.
        /// </summary>
        private bool _bAppExiting;

        /// <summary>
        /// Every accepted product in arrival order; sorting and the RECENT move act only on the
        /// bound collection, so this list keeps its original order.
        /// </summary>
        private List<ProductViewModel> _lstAllProducts = new List<ProductViewModel>();
        /// <summary>
        /// Bound shelf collection whose order is the display order; SortList may reorder or replace
        /// it through ref, and LaunchProduct moves items within it.
        /// </summary>
        private ObservableCollection<ProductViewModel> _objAllProducts = new ObservableCollection<ProductViewModel>();

        private static ProductsViewModel _objInstance;        

        /// <summary>
        /// Private so creation goes through Instance; a second construction throws. It sets the
        /// defaults, subscribes to the two static ProductViewModel events and registers this object
        /// as the handler for both action keys.
        /// </summary>
        private ProductsViewModel()
        {
            if (_objInstance != null)
            {
                throw new InvalidOperationException("ProductsViewModel can only be instantiated once");
            }
            else
            {                
                // Assigned before the registrations so that they receive this object.
                _objInstance = this;
                Mode = ProductMode.DOWNLOAD_AND_LAUNCH;
                StartIndex = INITIAL_START_INDEX;
                EndIndex = INITIAL_END_INDEX;

                ProductViewModel.TotalProductsDownloadingCountChanged += new EventHandler(TotalProductsDownloadingCountChanged);
                ProductViewModel.LaunchProduct += new EventHandler(LaunchProduct);
                ActionableObjectManager.Instance.Register("Product", _objInstance);
                ActionableObjectManager.Instance.Register("Collaboration", _objInstance);  
            }
        }
        
        ////////////////////////////////////////////////
        
        public static ProductsViewModel Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new ProductsViewModel();
                }
                return _objInstance;
            }
        }

        /// <summary>
        /// Mirrors whether ProductViewModel.TotalProductsDownloading is nonzero; it raises no
        /// change notification when set.
        /// </summary>
        private bool _bIsAnyDownloadInProgress;

        private bool _bProductsManipulation;
        public bool ProductsManipulation
        {
            get
            {
                return _bProductsManipulation;
            }
            set
            {
                _bProductsManipulation = value;
                RaisePropertyChanged("ProductsManipulation");
            }
        }

        public ObservableCollection<ProductViewModel> Products
        {
            get
            {
                return _objAllProducts;
            }

            set
            {
                _objAllProducts = value;
            }
        }

        public bool IsAnyDownloadInProgress
        {
            get
            {
                return _bIsAnyDownloadInProgress;
            }

            set
            {
                _bIsAnyDownloadInProgress = value;
            }
        }

        ////////////////////////////////////////////////

        private ICommand _cmdSearch;
        public ICommand SearchClick
        {
            get
            {
                if (_cmdSearch == null)
                {
                    // The command can always execute; it runs OnSearchClick.
                    _cmdSearch = new DelegateCommand(new Action(OnSearchClick), new Func<bool>(() => { return true; }));
                }
                return _cmdSearch;
            }
        }

        private string _strSearchText;
        public string SearchText
        {
            get
            {
                return _strSearchText;
            }
            set
            {
                _strSearchText = value;
                RaisePropertyChanged("SearchText");
            }
        }
        
        /// <summary>
        /// Becomes DOWNLOAD_AND_LAUNCH at construction and again in Open; otherwise it changes only
        /// through SetToMode.
        /// </summary>
        public ProductMode Mode { get; private set; }

        private bool _bNoContent;

        public bool AllowDataSavingForcefully
        {
            // Reads false until a book has been launched, because the reader is assigned only in
            // LaunchProduct.
            get { return _objBookReader != null && _objBookReader.AllowDataSavingForcefully; }
        }
        
        public bool CheckForProblematicProcesses
        {
            get { return _objBookReader != null && _objBookReader.CheckForProblematicProcesses; }
            set { _objBookReader.CheckForProblematicProcesses = value; }
        }

        public MReadManager BookReader
        {
            get
            {
                return _objBookReader;
            }
        }
        
        public bool NoContent
        {
            get
            {
                return _bNoContent;
            }
            set
            {                
                _bNoContent = value;
                RaisePropertyChanged("NoContent");
            }
        }

        /// <summary>
        /// Hands out the live list rather than a copy, and DownloadReaderThemes clears and refills
        /// it.
        /// </summary>
        public List<KeyValuePair<string, string>> LstReaderThemes
        {
            get
            {
                return _lstReaderThemes;
            }
        }
        ////////////////////////////////////////////////
        
        public void AddProduct(Product objProductInfo)
        {
            // External resources are dropped while ComponentVisibilityManager hides them, so they
            // never enter either list and must be added again once shown.
            if (objProductInfo.Type == ProductType.EXT_RESOURCE && !ComponentVisibilityManager.Instance.ShowExternalResources)
            {
                return;
            }

            //Possible duplicates arrive due to category filtering.             
            ProductViewModel objFound = _lstAllProducts.Find(objTemp => objTemp.ID == objProductInfo.ID);

            if(objFound == null)
            {
                // Chooses the subclass from the product type: audio and external resources get
                // their own view models, and every other type gets the base class.
                ProductViewModel objViewModel = GetActualProductViewModel(objProductInfo);
                
                // When IndexOf finds no match it returns -1, and the pre-increment turns that into
                // 0, so a new product goes to the front of the shelf.
                int iInsertIndex = _objAllProducts.IndexOf(objViewModel);
                _objAllProducts.Insert(++iInsertIndex, objViewModel);
                // Appended at the end, so the plain list and the bound collection hold the same
                // items in different orders.
                _lstAllProducts.Add(objViewModel);

                CollectionsViewModel.Instance.AddProductToAllProductsCollection(objViewModel.ID);
                // A ProductPath of "unzipping" with the menu hidden causes the folder
                // ProductRootDirectory\ID to be deleted before extraction starts again; "zipped"
                // with the menu hidden starts extraction without deleting anything.
                if(!string.IsNullOrEmpty(objViewModel.ProductPath) && !objViewModel.ProductMenuVisibility && objViewModel.ProductPath == "unzipping".ToLower())
                {
                    ProductsViewModel.DeleteDirectory(objViewModel.ProductRootDirectory + "\\" + objViewModel.ID);
                    objViewModel.Unzip();
                }
                else if (!objViewModel.ProductMenuVisibility && objViewModel.ProductPath == "zipped".ToLower())
                {
                    objViewModel.Unzip();
                }

                // Only products accepted here get this handler, and Reset removes it before
                // disposing them.
                objViewModel.ProductSelectionForCollectionMovementChanged += new EventHandler(OnProductSelectionForCollectionMovementChanged);
            }
        }

        /// <summary>
        /// Number of selected products while collections are being edited. The change handler
        /// adjusts it by one per selection change, and the select-all and deselect-all methods for
        /// collection movement set it outright.
        /// </summary>
        private int _iNumProductsForCollectionMovementSelected;

        /// <summary>
        /// Returns null when nothing is selected, and an empty list when products are selected but
        /// none qualify, so callers can tell the two cases apart. Selected products that fail the
        /// checks are deselected as a side effect.
        /// </summary>
        public List<ProductViewModel> GetProductsToArchive()
        {
            List<ProductViewModel> lstProductsSelected = new List<ProductViewModel>();
            bool bAtleastOneSelected = false;
            foreach (ProductViewModel objProduct in _objAllProducts)
            {
                if (objProduct.Selected)
                {
                    bAtleastOneSelected = true;

                    //only those products selected that are downloaded and are not currently archived and are archivable
                    if ((objProduct.IsDownloaded && objProduct.IsArchivable && objProduct.IsProductExtracted) && 
                        (!objProduct.ForceUpdate || !objProduct.UpdateType.Equals(ContentUpdateType.FORCE)))
                    {
                        lstProductsSelected.Add(objProduct);
                    }
                    else
                    {
                        objProduct.Selected = false;
                    }
                }
            }

            if (bAtleastOneSelected)
            {
                return lstProductsSelected;
            }
            else 
            {
                return null;
            }
        }

        /// <summary>
        /// Pauses every running product download and reader-theme download. The exit flag is stored
        /// first, so that once the total reads zero the count handler raises
        /// ProductsDownloadCancelled.
        /// </summary>
        public void CancelAllDownloads(bool bIsAppExiting)
        {
            _bAppExiting = bIsAppExiting;
            foreach (ProductViewModel objProduct in _objAllProducts)
            {
                if (objProduct.IsDownloading)
                {
                    objProduct.PauseDownload();
                }
                if (objProduct.IsReaderThemeDownloading)
                {
                    objProduct.PauseReaderThemeDownload();
                }
            }
        }

        /// <summary>
        /// Walks the enum values in ascending order and runs the stage for the value that equals
        /// objPoint, then moves objPoint to the next larger value, so later values in the same loop
        /// also match. For example, if values ascend VIEW_FILTER, COLELCTIONS, SORTING, starting at
        /// COLELCTIONS runs the collection edit and then sorting, and filtering is skipped.
        /// </summary>
        public void UpdateView(ViewUpdateBeginPoint objPoint)
        {   
            bool bIsEditingCollection = false;
            foreach (ViewUpdateBeginPoint objEach in Enum.GetValues(typeof(ViewUpdateBeginPoint)))
            {
                if (objEach == objPoint)
                {
                    switch (objEach)
                    {
                        case ViewUpdateBeginPoint.VIEW_FILTER:
                            CollectionsViewModel.Instance.FilterList(_objAllProducts);
                            break;

                        case ViewUpdateBeginPoint.COLELCTIONS:
                            CollectionsViewModel.Instance.DoneEditCollectionClick.Execute(null);
                            // This flag is still true when the SORTING stage is reached in the same
                            // pass, so SortList knows the cascade came through a collection edit.
                            bIsEditingCollection = true;
                            break;

                        case ViewUpdateBeginPoint.SORTING:
                            // When the order has not changed, only the load window is refreshed.
                            // Otherwise SortList reorders the bound collection, which it receives
                            // by ref.
                            if (SortingVM.Instance.OrderChanged)
                            {
                                SortingVM.Instance.SortList(ref _objAllProducts, bIsEditingCollection);
                            }
                            else
                            {
                                LoadUnloadProductViews();
                            }
                            break;
                    }

                    try
                    {
                        // For the last value, First finds nothing and throws
                        // InvalidOperationException. The empty catch then leaves objPoint
                        // unchanged, so no later value matches and the cascade ends.
                        objPoint = Enum.GetValues(typeof(ViewUpdateBeginPoint)).Cast<ViewUpdateBeginPoint>().First(e => e > objPoint);
                    }
                    catch (Exception)
                    {
                    }
                    // NoContent is recomputed after each stage that runs.
                    TotalVisibleProductsOnShelf();
                }
            }
        }

        public List<string> GetSelectedProductsForCollectionChange()
        {
            // Collects the IDs of every selected product in shelf order, including hidden products
            // that are still selected.
            List<string> lstSelectedProducts = new List<string>();
            foreach (ProductViewModel objProduct in Products)
            {
                if (objProduct.Selected)
                {
                    lstSelectedProducts.Add(objProduct.ID);
                }
            }
            return lstSelectedProducts;
        }

        public void SelectAllForCollectionMove()
        {
            foreach (ProductViewModel objProduct in Products)
            {
                if (objProduct.Visible == Visibility.Visible) // Not apply products expiration logic. Page will be refreshed in imminent future
                {
                    objProduct.Selected = true;
                }
            }
            // Counted over all products, so hidden products that were already selected also count
            // toward the total that is compared with the collection size.
            _iNumProductsForCollectionMovementSelected = Products.Count(objProduct => objProduct.Selected);
        }

        public void SelectAll()
        {
            foreach (ProductViewModel objProduct in Products)
            {
                if (objProduct.Visible == Visibility.Visible) // Not apply products expiration logic. Page will be refreshed in imminent future
                {
                    objProduct.Selected = true;
                }
            }
        }

        /// <summary>
        /// Clears the selection on every product, hidden or visible, but leaves the
        /// collection-movement counter unchanged.
        /// </summary>
        public void DeselectAll()
        {
            foreach (ProductViewModel objProduct in Products)
            {
                objProduct.Selected = false;
            }
        }

        public void DeselectAllForCollectionMovement()
        {
            foreach (ProductViewModel objProduct in Products)
            {
                objProduct.Selected = false;
            }
            // Reset to zero here so the next selection event counts from an empty selection.
            _iNumProductsForCollectionMovementSelected = 0;
        }

        /// <summary>
        /// Returns the shelf to its state before login. It clears the search, disposes and drops
        /// all products, selects the first collection, disposes the filters, sorts by title,
        /// detaches ProductsAdded and restores the load window.
        /// </summary>
        public void Reset()
        {
            SearchText = string.Empty;
            _strPrevSearchText = string.Empty;
            SearchFilterApplied = false;
            NoContent = false;
            
            foreach (ProductViewModel objProduct in Products)
            {
                // A new delegate for the same instance method compares equal, so this removes the
                // handler that AddProduct attached.
                objProduct.ProductSelectionForCollectionMovementChanged -= new EventHandler(OnProductSelectionForCollectionMovementChanged);
                objProduct.Dispose();
            }

            Products.Clear();
            _objAllProducts.Clear();
            _lstAllProducts.Clear();

            // Needs at least one collection item, because First throws on an empty sequence.
            CollectionsViewModel.Instance.CollectionSelected(CollectionsViewModel.Instance.CollectionItems.First<CollectionViewModel>(), false);
            FiltersViewModel.Instance.Dispose();
            SortingVM.Instance.SetSorting(SortType.TITLE, false);

            // Checked because Reset can run when no user manager exists, for example before any
            // login.
            if (MainViewModel.Instance.BaseUserManager != null)
            {
                MainViewModel.Instance.BaseUserManager.ProductsAdded -= new EventHandler(OnProductsAdded);
            }

            StartIndex = INITIAL_START_INDEX;
            EndIndex = INITIAL_END_INDEX;
        }

        public void ForcefullySaveBookData()
        {
            // Needs a book to have been launched first, because _objBookReader is assigned only in
            // LaunchProduct.
            _objBookReader.SaveDataForcefully();
        }

        public void GetProblematicProcesses()
        {
            _objBookReader.GetProblematicProcesses();
        }

        public void SetToMode(ProductMode objMode)
        {
            Mode = objMode;
        }

        public void SetEventsOnLogin()
        {
            // Reset detaches this handler. Calling this twice without a Reset in between attaches
            // OnProductsAdded twice, so it runs twice per event.
            MainViewModel.Instance.BaseUserManager.ProductsAdded += new EventHandler(OnProductsAdded);
        }

        #region Product Selection On Prompt Surface
        public void PromptSelected(string strProductID)
        {            
            // Looks up the product by ID across the whole shelf, including hidden items. Only
            // downloaded products are launched, and ProductLaunching is raised before the select
            // command runs.
            List<ProductViewModel> lstAllProducts = Products.ToList();
            ProductViewModel objProductViewModel = lstAllProducts.Find(objProduct => objProduct.ID == strProductID);
            
            if (objProductViewModel != null)
            {
                if (objProductViewModel.IsDownloaded)
                {
                    SendProductLaunchingEvent();
                    objProductViewModel.SelectProduct.Execute(null);
                }
                else
                {
                    CommonUtil.ShowMessage(objProductViewModel.Name + Resources.PRODUCT_NOT_DOWNLOADED_ERROR);
                }                
            }
        } 
        #endregion

        /// <summary>
        /// Set and cleared by OnSearchClick and cleared by Reset.
        /// </summary>
        public bool SearchFilterApplied = false;
        private string _strPrevSearchText;
        /// <summary>
        /// Window bounds counted over visible products; ScrollProducts sets them and
        /// LoadUnloadProductViews reads them.
        /// </summary>
        public int StartIndex, EndIndex;

        public void ScrollProducts(int iIndexFrom, int iIndexTo)
        {
            StartIndex = iIndexFrom;
            EndIndex = iIndexTo; 
            // Load flags are refreshed immediately, so scrolling needs no separate view update.
            LoadUnloadProductViews();
        }

        /// <summary>
        /// This method fetches the product type.
        /// It is used to access the product only.
        /// </summary>
        /// <returns>Returns product type as processed in native functions.</returns>
        public static string GetProductType(ProductType Type)
        {
            // Any type without a case, including EXT_RESOURCE, maps to an empty string.
            switch (Type)
            {
                case ProductType.BOOK:
                    return "ebook".ToLower();

                case ProductType.AUDIO:
                    return "audio".ToLower();

                case ProductType.VIDEO:
                    return "video".ToLower();

                case ProductType.GAME:
                    return "game".ToLower();

                case ProductType.SIMULATION:
                    return "simulation".ToLower();

                case ProductType.PDF:
                    return "pdf";

                case ProductType.SCORM:
                    return "scorm".ToLower();

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// This method downloads latest reader themes for the 
        /// products that are already downloaded.
        /// </summary>
        public void DownloadReaderThemes()
        {
            // Only extracted, downloaded, non-external products are considered. The list starts
            // empty on each call, so themes refreshed by an earlier sync are not fetched again.
            _lstReaderThemes.Clear();
            List<ProductViewModel> lstDownloadedProducts = _lstAllProducts.FindAll(objTemp => objTemp.IsProductExtracted & objTemp.IsDownloaded && !objTemp.Type.Equals(ProductType.EXT_RESOURCE));

            foreach (ProductViewModel objProduct in lstDownloadedProducts)
            {
                DataSet objDataSet = DatabaseManager.Instance.FetchReaderThemeInfo(objProduct.ReaderThemeID);
                if (objDataSet != null)
                {
                    // A product is queued when the stored theme version differs from its own after
                    // trimming. For example, a stored "2.0" against a product's " 2.1 " is queued,
                    // while "2.0" against "2.0 " is not. With no stored row, an empty product
                    // version, or no data set at all, the product is queued without comparing
                    // versions.
                    if (objDataSet.Tables["ReaderThemeInfo"].Rows.Count > 0 && !string.IsNullOrEmpty(objProduct.ReaderThemeVersion))
                    {
                        if (!objDataSet.Tables["ReaderThemeInfo"].Rows[0]["ReaderThemeVersion"].ToString().Trim().Equals(objProduct.ReaderThemeVersion.Trim()))
                        {
                            _lstReaderThemes.Add(new KeyValuePair<string, string>(objProduct.ID, objProduct.ReaderThemeID));
                        }
                    }
                    else
                    {
                        if (objProduct.IsDownloaded)
                        {
                            _lstReaderThemes.Add(new KeyValuePair<string, string>(objProduct.ID, objProduct.ReaderThemeID));
                        }
                    }
                }
                else
                {
                    if (objProduct.IsDownloaded)
                    {
                        _lstReaderThemes.Add(new KeyValuePair<string, string>(objProduct.ID, objProduct.ReaderThemeID)); 
                    }
                }
            }

            // The second pass walks the bound collection and matches by ID. A failed Find returns
            // the default pair, whose Key is null, so the IsNullOrEmpty test skips it. A matched
            // product has its stored theme record deleted before the new download starts.
            foreach (ProductViewModel objProduct in Products)
            {
                KeyValuePair<string, string> objKeyValuePair = LstReaderThemes.Find(delegate(KeyValuePair<string, string> objKeyValuePairTemp)
                {
                    return objKeyValuePairTemp.Key.Equals(objProduct.ID);
                });
                if (!string.IsNullOrEmpty(objKeyValuePair.Key))
                {
                    DatabaseManager.Instance.DeleteReaderTheme(objProduct.ReaderThemeID);
                    objProduct.DownloadReaderTheme();
                }
            }
        }

        #region IActionalbeObject Members

        public void Open(string strID, string strTitle, string strObjectID)
        {
            // Looks up the product among all products, not just visible ones.
            List<ProductViewModel> lstAllProducts = Products.ToList();
            ProductViewModel objProductViewModel = lstAllProducts.Find(objTemp => objTemp.ID == strID);
            if (objProductViewModel != null)
            {
                // Stored before the download check, so it is updated even when the product cannot
                // be opened.
                ObjectID = strObjectID;

                // Needs the product to be both downloaded and extracted, which is stricter than
                // PromptSelected, and resets the mode to DOWNLOAD_AND_LAUNCH before selecting.
                if (objProductViewModel.IsDownloaded && objProductViewModel.IsProductExtracted)
                {
                    Mode = ProductMode.DOWNLOAD_AND_LAUNCH;
                    objProductViewModel.SelectProduct.Execute(null);
                }
                else
                {
                    CommonUtil.ShowMessage(objProductViewModel.Name + Resources.PRODUCT_NOT_DOWNLOADED_ERROR);
                }
            }
            else
            {
                CommonUtil.ShowMessage(strTitle + Resources.PRODUCT_NOT_FOUND_ERROR);
            }
        }        

        public void Delete(string strID)
        {
        }

        public void OpenInkPad(string strID, string strTitle)
        {
            // The network is checked before the lookup, so without a connection the not-found
            // message never appears.
            if (!Network.IsAvailable)
            {
                CommonUtil.ShowMessage(Resources.INTERNET_UNAVAILABLE);
                return;
            }
                
            List<ProductViewModel> lstAllProducts = Products.ToList();
            ProductViewModel objProductViewModel = lstAllProducts.Find(objTemp => objTemp.ID == strID);
            if (objProductViewModel != null)
            {
                objProductViewModel.InkPadClick.Execute(strID);
            }
            else
            {
                CommonUtil.ShowMessage(strTitle + Resources.PRODUCT_NOT_FOUND_ERROR);
            }
        }

        public void HandleUniqueCase(string strID, string strAction, string strEntityID, string strTitle)
        {
        }

        #endregion

        #region Private Methods       

        /// <summary>
        /// This method deletes the product directory.
        /// </summary>
        /// <param name="target_dir">Product Directory path string</param>
        public static void DeleteDirectory(string target_dir)
        {
            // Files are set to Normal first because File.Delete throws on read-only files.
            // Subfolders are emptied recursively so that the final non-recursive Directory.Delete
            // finds an empty folder. A missing directory does nothing.
            if (Directory.Exists(target_dir))
            {
                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    ProductsViewModel.DeleteDirectory(dir);
                }

                Directory.Delete(target_dir, false);
            }
        }
        
        /// <summary>
        /// Any change recomputes the flag from the static total. For example, after
        /// CancelAllDownloads(true), once the total reads 0 the flag turns false and
        /// ProductsDownloadCancelled fires; it fires again on every further change seen at zero.
        /// </summary>
        private void TotalProductsDownloadingCountChanged(object sender, EventArgs e)
        {
            IsAnyDownloadInProgress = false;
            if (ProductViewModel.TotalProductsDownloading != 0)
            {
                IsAnyDownloadInProgress = true;
            }
            if (!IsAnyDownloadInProgress && _bAppExiting)
            {
                EventHandler objHandler = ProductsDownloadCancelled;
                if (objHandler != null)
                {
                    objHandler(this, null);
                }
            }
        }

        private string DecodeData(string strData)
        {
            // With no content securer set, the input is returned unchanged.
            SecurityManager objSecurityManager = SecurityVM.Instance.ContentSecurer;
            if (objSecurityManager == null)
            {
                return strData;
            }

            return objSecurityManager.DecryptString(strData);
        }

        #region ProductClicked

        /// <summary>
        /// Handles the static ProductViewModel.LaunchProduct event, where the sender is the product
        /// being launched, and opens it with the manager for its type.
        /// </summary>
        protected void LaunchProduct(object sender, EventArgs e)
        {
            ProductViewModel objViewModel = sender as ProductViewModel;

            // Stays true for types whose open call returns nothing. PDF and video replace it with
            // their open result, and a false result keeps the product from moving to the front
            // below.
            bool bInternalFlag = true;

            switch (objViewModel.Type)
            {
                case ProductType.BOOK:
                   
                    _objBookReader = GetLauncher(objViewModel);
                    _objBookReader.Open(objViewModel.ID, objViewModel.Name, GetProductType(objViewModel.Type), objViewModel.Key, objViewModel.ManageSessionData, objViewModel.ReaderThemeID);
                    // Product resources are synced only after the reader has been asked to open
                    // the book.
                    ProductResourcesManager.Instance.SyncProductResources(objViewModel.ID , objViewModel );
                    break;

                case ProductType.PDF:                    
                    bInternalFlag = PDFManager.Instance.Open(objViewModel.ID, objViewModel.Name, objViewModel.Key);
                    break;

                case ProductType.VIDEO:
                    bInternalFlag = VideoManager.Instance.Open(objViewModel.ID, objViewModel.Name, objViewModel.Key);
                    break;

                case ProductType.AUDIO:
                    AudioManager.Instance.Open(objViewModel.ID, objViewModel.Name, objViewModel.Key, objViewModel.IsRedownloaded);
                    // Both flags are cleared after the audio open call, so the IsRedownloaded
                    // value passed to Open is the one from before this launch.
                    objViewModel.IsRedownloaded = false;
				    objViewModel.IsArchived = false;
                    break;

                case ProductType.GAME:
                case ProductType.SIMULATION:
                case ProductType.SCORM:
					
					// Builds Config.ProductLocalFilePath + ID + "/index.htm". When that file is
					// missing, an "l" is appended to use index.html instead, and that file's
					// existence is not checked.
					StringBuilder sbProductFilePath = new StringBuilder();

                    sbProductFilePath.Append(Config.ProductLocalFilePath);
                    sbProductFilePath.Append(objViewModel.ID);
                    sbProductFilePath.Append("/index.htm");

                    if (!File.Exists(sbProductFilePath.ToString()))
                    {
                        sbProductFilePath.Append("l");
                    }
                    StringBuilder sbProductURL = new StringBuilder();
                    sbProductURL.Append("file:///");
                    sbProductURL.Append(sbProductFilePath);
					
					
                    AnalyticsEnabledInternalBrowserManager.Instance.Open(sbProductURL.ToString(), objViewModel.ID, objViewModel.Name, objViewModel.Type, Verbs.Played);
                    break;

                case ProductType.EXT_RESOURCE:
                    // Returning here while offline also skips the RECENT reordering below.
                    if (!Network.IsAvailable)
                    {
                        CommonUtil.ShowMessage(Resources.EXT_RESOURCE_INTERNET_UNAVAILABLE);
                        return;
                    }

                    // Replaces the [TOKEN] and [PRODUCT_ID] placeholders in the configured URL
                    // with the login token and product ID, parses the result as a Uri, and passes
                    // it to Process.Start.
                    string strUrl = Config.ExternalURL.Replace("[TOKEN]", LoginVM.Instance.Token).Replace("[PRODUCT_ID]", objViewModel.ID);
                    Process.Start(new Uri(strUrl).ToString());

                    break;
            }

            // Under RECENT sorting, a launched product moves to index 0 of the shelf. Products
            // with the ID "help" do not move, and neither do PDF or video products whose open call
            // returned false.
            if (SortingVM.Instance.SelectedSortType == SortType.RECENT)
            {
                if( objViewModel.ID != "help" )
                {
                    if(bInternalFlag)
                    {
                        int iIndex = _objAllProducts.IndexOf(objViewModel);
                        _objAllProducts.Move(iIndex, 0);
                    }
                }
            }
        }

        private ProductViewModel GetActualProductViewModel(Product objProductInfo)
        {
            switch (objProductInfo.Type)
            {
                case ProductType.AUDIO:
                    return new AudioProductViewModel(objProductInfo);
                    
                case ProductType.EXT_RESOURCE:
                    return new ExternalResourceProductViewModel(objProductInfo);

                default:
                    return new ProductViewModel(objProductInfo);
            }
        }

        private void SendProductLaunchingEvent()
        {
            EventHandler objHandler = ProductLaunching;
            if (objHandler != null)
            {
                objHandler(this, new EventArgs());
            }
        }        
        #endregion

        #endregion        

        #region Local Variables

        public string ObjectID;
    
        #endregion

        #region Buy More New Implementation

        private MReadManager _objBookReader;

        /// <summary>
        /// Returns the shared MReadManager for books and null for every other type; LaunchProduct
        /// calls this only in its BOOK case.
        /// </summary>
        private MReadManager GetLauncher(ProductViewModel objProduct)
        {
            switch (objProduct.Type)
            {
                case ProductType.BOOK:
                    return MReadManager.Instance;                    
            }

            return null;
        }        

        #endregion

        #region Filtering, Sorting And Search Related

        /// <summary>
        /// Applies the current state to a single product. With no search text, all filters are
        /// re-run when the all-products collection is selected; otherwise the product is hidden and
        /// locked against visibility changes. With search text, its visibility follows the search
        /// match.
        /// </summary>
        private void FilterProductOnSync(ProductViewModel objProduct)
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                if (CollectionsViewModel.Instance.AllProductsCollectionSelected)
                {
                    foreach (FilterViewModel objFilter in FiltersViewModel.Instance.Filters)
                    {
                        objFilter.ApplyFilter(null, null);
                    }
                }
                else
                {
                    objProduct.Visible = Visibility.Collapsed;
                    objProduct.AllowVisibilityChange = false;
                }
            }
            else
            {
                if (DoesProductQualifySearchCriteria(objProduct))
                {
                    objProduct.Visible = Visibility.Visible;
                }
                else
                {
                    objProduct.Visible = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Always switches back to the first collection first. A search only narrows the shelf:
        /// hidden products stay hidden, and visible ones are hidden unless they match; then the
        /// pipeline runs from SORTING. Empty text clears the search flag and re-runs every filter
        /// instead.
        /// </summary>
        private void OnSearchClick()
        {
            CollectionsViewModel.Instance.CollectionSelected(CollectionsViewModel.Instance.CollectionItems.First<CollectionViewModel>(), false);
            
            if (!string.IsNullOrEmpty(SearchText))
            {
                SearchFilterApplied = true;
                DeselectAll();

                foreach (ProductViewModel objProduct in _objAllProducts)
                {
                    // Unlocked first so that the visibility assignments below take effect,
                    // including on products that FilterProductOnSync had locked.
                    objProduct.AllowVisibilityChange = true;
                    if (objProduct.Visible == Visibility.Visible)
                    {
                        if (DoesProductQualifySearchCriteria(objProduct))
                        {
                            objProduct.Visible = Visibility.Visible;
                        }
                        else
                        {
                            objProduct.Visible = Visibility.Collapsed;
                        }
                    }
                }
                UpdateView(ViewUpdateBeginPoint.SORTING);
            }
            else
            {
                SearchFilterApplied = false;
                foreach (FilterViewModel objFilter in FiltersViewModel.Instance.Filters)
                {
                    objFilter.ApplyFilter(null, null);
                }
            }
            _strPrevSearchText = SearchText;
        }

        /// <summary>
        /// Case-insensitive substring match over six text fields, each of which must be non-null.
        /// For example, "Chem" becomes "chem" and matches a Name of "Organic Chemistry".
        /// </summary>
        private bool DoesProductQualifySearchCriteria(ProductViewModel objProduct)
        {
            string strSearchText = SearchText.ToLower();

            if (objProduct.Author.ToLower().Contains(strSearchText) ||
                objProduct.Name.ToLower().Contains(strSearchText) ||
                objProduct.Description.ToLower().Contains(strSearchText) ||
                objProduct.ISBN13.ToLower().Contains(strSearchText) ||
                objProduct.ISBN10.ToLower().Contains(strSearchText) ||
                objProduct.KeyWords.ToLower().Contains(strSearchText))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
                   
        #endregion        

        #region Select/DeselectAll For CollectionMovement
        /// <summary>
        /// Counts only while collections are being edited; selection changes in any other mode
        /// leave the counter unchanged.
        /// </summary>
        private void OnProductSelectionForCollectionMovementChanged(object sender, EventArgs e)
        {
            if (CollectionsViewModel.Instance.InEditCollectionsMode)
            {
                ProductViewModel objProductVM = (ProductViewModel)sender;

                if (objProductVM.Selected)
                {
                    _iNumProductsForCollectionMovementSelected++;
                }
                else
                {
                    _iNumProductsForCollectionMovementSelected--;
                }

                // Select-none is offered once every product of the current collection is selected.
                // Example: a collection of 10 with 10 selected shows Select-none, and 9 selected
                // shows Select-all.
                if (_iNumProductsForCollectionMovementSelected == CollectionsViewModel.Instance.ProductsInCurrentCollection.Count)
                {
                    CollectionsViewModel.Instance.ShowSelectAll = false;
                    CollectionsViewModel.Instance.ShowSelectNone = true;
                }
                else
                {
                    CollectionsViewModel.Instance.ShowSelectAll = true;
                    CollectionsViewModel.Instance.ShowSelectNone = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Attached in SetEventsOnLogin; after products arrive it refreshes NoContent and the load
        /// window.
        /// </summary>
        private void OnProductsAdded(object sender, EventArgs e)
        {
            TotalVisibleProductsOnShelf();
            LoadUnloadProductViews();
        }

        /// <summary>
        /// NoContent becomes true exactly when no product is visible, which includes an empty
        /// shelf.
        /// </summary>
        private void TotalVisibleProductsOnShelf()
        {
            bool bNoContent = true;
            foreach (ProductViewModel objProduct in _objAllProducts)
            {
                if (objProduct.Visible == Visibility.Visible)
                {
                    bNoContent = false;
                    break;
                }                
            }
            if (bNoContent)
            {
                NoContent = true;
                return;
            }
            NoContent = false;
        }

        /// <summary>
        /// The window is counted over visible products: each hidden product before the window's end
        /// moves both bounds up by one. For example, with a 0–50 window and items 3 and 7 hidden,
        /// visible items at raw indexes 0–52 are loaded and the later ones unloaded. Hidden
        /// products keep whatever Load value they already had.
        /// </summary>
        private void LoadUnloadProductViews()
        {
            int iStart = StartIndex;
            int iEnd = EndIndex;

            for (int iCount = 0; iCount < Products.Count; iCount++)
            {
                ProductViewModel objProduct = Products[iCount];
                if (objProduct.Visible == Visibility.Visible)
                {
                    if (iCount >= iStart && iCount <= iEnd)
                    {
                        objProduct.Load = true;
                    }
                    else
                    {
                        objProduct.Load = false;
                    }
                }
                else
                {
                    iStart++;
                    iEnd++;
                }
            }
        }

    }
}
