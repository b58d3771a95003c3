/*
 * Archives products in the background and reports the outcome through the shared popup and message
 * boxes. A request records its products and count in shared fields and hands the list to the
 * archive background task with OnArchiveProductsComplete as the callback. That callback maps the
 * returned IDs back onto those products to reset their archiving and update state. The
 * ArchiveClick command archives the products returned by the products view model.
 */
namespace evranex.com.magic.vm {

  using System;
  using System.Windows.Input;
  using System.Collections.Generic;
  using MvvmFoundation.Wpf;
  using evranex.com.magic.commands;
  using evranex.com.magic.vm;
  using System.Windows.Threading;
  using System.Windows.Forms;

  /// <summary>
  /// Lazily created single instance; the private constructor throws if an instance already exists.
  /// </summary>
  public class ArchiveVM : ObservableObject {       
    private ICommand _cmdArchiveClick;
    private bool _bArchiveModeSelected = false;

    #region Singleton implementation

    private static ArchiveVM _objInstance;
    private ArchiveVM () {
      if (_objInstance != null) {
        throw new InvalidOperationException("ArchiveVM can only be instantiated once");
      }
    }

    /// <summary>
    /// Returns reference of ArchiveVM singleton.
    /// </summary>
    public static ArchiveVM Instance {
      get {
        if (_objInstance == null) {
          _objInstance = new ArchiveVM();
        }
 
        return _objInstance;
      }
    }
    #endregion

    public bool ArchiveModeSelected {
      get { return _bArchiveModeSelected; }
      set {
        _bArchiveModeSelected = value;
        RaisePropertyChanged("ArchiveModeSelected");
      }
    }

    public void ArchiveProduct(ProductViewModel objProduct) {
      ArchiveProduct(objProduct, true);
    }

    /// <summary>
    /// Passes no completion callback when isProductValid is false, so OnArchiveProductsComplete is
    /// not attached to that request. Count and list are set before the task starts because the
    /// callback reads them; a later request replaces both.
    /// </summary>
    public void ArchiveProduct(ProductViewModel objProduct, bool isProductValid) {
      try {
        _iProductCount = 1;
        List<ProductViewModel> lstProd = new List<ProductViewModel>();
        lstProd.Add(objProduct);
        _objProductList = lstProd;
        Action<bool, string> onArchiveComplete = (isProductValid) ? new Action<bool, string>(OnArchiveProductsComplete) : null;
        backgroundTasks.Archive.Instance.StartTask(lstProd, onArchiveComplete);
      }
      catch (Exception e) {
        utils.HandleException.ExceptionLogging(config.Config.LogFile, "ArchiveProduct() " + e.Message, e.StackTrace,config.Config.WriteLog);
      }
    }

    /// <summary>
    /// Two-step toggle: the first call enters archive mode and hides the edit-in-collections
    /// button; the next call leaves it, shows the button again and archives the selection.
    /// </summary>
    private void OnArchiveClick() {
      if (_bArchiveModeSelected) {
        ArchiveModeSelected = false;
        CollectionsViewModel.Instance.ShowEditProductsInCollectionsButton = true;
        ArchiveProducts();
      }
      else {
        ArchiveModeSelected = true;
        CollectionsViewModel.Instance.ShowEditProductsInCollectionsButton = false;
      }
    }

    /// <summary>
    /// A null list does nothing; an empty list sets the popup and hides it again at once; otherwise
    /// the progress message stays up until the callback hides it.
    /// </summary>
    private void ArchiveProducts() {
      List<ProductViewModel> lstProducts = ProductsViewModel.Instance.GetProductsToArchive();
      _objProductList = lstProducts;

      if (lstProducts != null) {
        PopupViewModel.Instance.DisplayMessagePopup = true;
        if (lstProducts.Count > 0) {
          _iProductCount = lstProducts.Count;
          PopupViewModel.Instance.PopupMessage = evranex.Properties.Resources.ARCHIVING_IN_PROGRESS;
          try {
            backgroundTasks.Archive.Instance.StartTask(lstProducts, new Action<bool, string>(OnArchiveProductsComplete));
          }
          catch (Exception e) {
            utils.HandleException.ExceptionLogging(config.Config.LogFile, "ArchiveProducts() " + e.Message, e.StackTrace,config.Config.WriteLog);
          }
        }
        else {
          PopupViewModel.Instance.DisplayMessagePopup = false;
        }
      }
    }

    /// <summary>
    /// Timer tick handler that stops the timer and unsubscribes itself so it runs once.
    /// </summary>
    private void HideNoProductToArchiveMessage(object sender, EventArgs e) {
      DispatcherTimer objDtimer = (DispatcherTimer)sender;
      objDtimer.Stop();
      objDtimer.Tick -= HideNoProductToArchiveMessage;
      PopupViewModel.Instance.DisplayMessagePopup = false;
      // descr="if No product to archive has been clicked, need to reset the Display message popup to empty"
      PopupViewModel.Instance.PopupMessage = string.Empty;
    }


    private void OnArchiveProductsComplete(bool bErrorInArchiving, string strIDs) {
      ProductViewModel productVM = null;
      try {
        ArchiveModeSelected = false;
        PopupViewModel.Instance.DisplayMessagePopup = false;
        if (bErrorInArchiving == true) {
          if (_iProductCount == 1) {
            // Sends Enter to the active window and waits before the message box is shown.
            SendKeys.SendWait("{Enter}");
            utils.CommonUtil.ShowMessage(evranex.Properties.Resources.ARCHIVE_ERROR_1_PRODUCT.Replace("{@app_name}", config.Config.ApplicationName));
          }
          else {
            SendKeys.SendWait("{Enter}");
            utils.CommonUtil.ShowMessage(evranex.Properties.Resources.ARCHIVE_ERROR_MULTIPLE_PRODUCTS.Replace("{@app_name}", config.Config.ApplicationName));
          }
        }
        string[] strArray;
        // Example: "a,b" yields two IDs and "a" yields one. A null strIDs throws here and is
        // handled by the catch block.
        if (strIDs.Contains(","))
          strArray = strIDs.Split(new char[] { ',' });
        else
          strArray = new string[] { strIDs };

        foreach (string strID in strArray) {
          // IDs not found in the recorded list are skipped.
          productVM = _objProductList.Find(obj => obj.ID == strID);
          if (productVM != null) {
            // Only products flagged for a forced or optional update get
            // ForceUpdateOnArchiveComplete, told whether archiving failed; every matched product
            // has Archiving cleared.
            if (((productVM.ForceUpdate || productVM.OptionalUpdate) && bErrorInArchiving == false)) {
              productVM.ForceUpdateOnArchiveComplete(false);
            }
            else if ((productVM.ForceUpdate || productVM.OptionalUpdate) && bErrorInArchiving == true) {
              productVM.ForceUpdateOnArchiveComplete(true);
            }
            productVM.Archiving = false;
          }          
        }        
      }
      catch (Exception e) {
        // Only the product matched last is reset, and it is treated as failed.
        if (productVM != null) {
          productVM.Archiving = false;
          productVM.ForceUpdateOnArchiveComplete(true);
        }
        utils.HandleException.ExceptionLogging(config.Config.LogFile, "OnArchiveProductsComplete() " + e.Message, e.StackTrace,config.Config.WriteLog);
      }
      productVM = null;
      _objProductList.Clear();
    }

    /// <summary>
    /// A count of 1 picks the single-product error wording; any other count picks the
    /// multiple-products wording.
    /// </summary>
    private int _iProductCount = 0;
    private List<ProductViewModel> _objProductList;

    #region Command Handlers

    /// <summary>
    /// Created once, always executable, and runs ArchiveProducts directly.
    /// </summary>
    public ICommand ArchiveClick {
      get {
        if (_cmdArchiveClick == null) {
          _cmdArchiveClick = new DelegateCommand(ArchiveProducts, () => { return true; });
        }

        return _cmdArchiveClick;
      }
    }
    #endregion
  }

}
