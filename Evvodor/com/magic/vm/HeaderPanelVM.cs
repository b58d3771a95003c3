/*
 * Holds the header panel's sync state in a lazily created singleton and runs a full resync. Sync
 * needs the network, and it does nothing while SyncFlag is already set. Otherwise it sets the
 * flag, records the selected sort type and tells listeners to reset filter counts. It then shows a
 * popup and animation, clears filters and products (cancelling downloads), fetches the master key
 * and prunes attachments. Finally it requests a token, either with the plain credentials or with a
 * stored Clever response. Any exception is logged and clears SyncFlag.
 */
#region Namespaces

using System;
using evranex.com.magic.commands;
using evranex.com.magic.enums;
using evranex.com.magic.vm.assignments;
using evranex.Properties;
using evranex.com.magic.model;
using MvvmFoundation.Wpf;

using Newtonsoft.Json;
using evranex.com.utils;
using evranex.com.magic.config;
using System.Windows;
using System.Windows.Threading;
#endregion
namespace evranex.com.magic.vm
{
    public class HeaderPanelVM : ObservableObject
    {

        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static HeaderPanelVM _objInstance;

        /// <summary>
        /// Raised once for each sync that actually starts, before filters are disposed and products
        /// reset.
        /// </summary>
        public event EventHandler ResetFilterViewCount;

        public static HeaderPanelVM Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new HeaderPanelVM();
                }
                return _objInstance;
            }

        }



        private bool _bSync = false;
        /// <summary>
        /// The setter mirrors the value into ServiceManager.Instance.Syncing. When the flag is
        /// cleared, it resets SelectedSortTypeOnSync to PRODUCT_ORDER before raising the change
        /// notification.
        /// </summary>
        public bool SyncFlag
        {
            get
            {
                return _bSync;
            }
            set
            {
                _bSync = value;
                ServiceManager.Instance.Syncing = _bSync;
                if (_bSync == false)
                {
                    SelectedSortTypeOnSync = SortType.PRODUCT_ORDER;
                }
                RaisePropertyChanged("SyncFlag");
            }
        }

        /// <summary>
        /// Captured when a sync starts from the first sort item marked Selected.
        /// </summary>
        public SortType SelectedSortTypeOnSync { get; set; }

        public void Sync()
        {
            try
            {

                if (Network.IsAvailable)
                {

                    // Guards against re-entry: a Sync call made while SyncFlag is true returns
                    // without doing anything.
                    if (!SyncFlag)
                    {
                        SyncFlag = true;
                        // Defaults to the shelf order when no sort item is marked Selected.
                        SelectedSortTypeOnSync = SortType.PRODUCT_ORDER;
                        // The first Selected item wins; the loop stops there, so any later
                        // selected items are ignored.
                        foreach (SortItemVM objSortItem in SortingVM.Instance.Items)
                        {
                            if (objSortItem.Selected)
                            {
                                SelectedSortTypeOnSync = objSortItem.Type;
                                break;
                            }
                        }
                        if (ResetFilterViewCount != null)
                        {
                            ResetFilterViewCount(this, new EventArgs());
                        }

                        MainViewModel.Instance.PopupManager.PopupMessage = Resources.THUMBNAILS_FETCHED_MSG;
                        MainViewModel.Instance.PopupManager.DisplayMessagePopup = true;
                        AssignmentsVM.Instance.ShowAnimation();

                        FiltersViewModel.Instance.Dispose();

                        // Running downloads are cancelled, with false passed, before the product
                        // list is reset.
                        if (ProductsViewModel.Instance.IsAnyDownloadInProgress)
                        {
                            ProductsViewModel.Instance.CancelAllDownloads(false);
                        }
                        ProductsViewModel.Instance.Reset();
                        SecurityVM.Instance.GetMasterKey();

                        AssignmentAttachmentManager.Instance.DeleteUnwantedAttachments();
                        // Three cases fall back to a plain credential login with an empty third
                        // argument: the stored response parses to null, it has no CleverResponse,
                        // or CleverResponse renders as an empty string.
                        dynamic jResponseData = JsonConvert.DeserializeObject(CommonUtil._strCleverResponseData);
                        if (jResponseData == null)
                        {
                            ServiceManager.Instance.GetToken(LoginVM.Instance.UserName, LoginVM.Instance.Password, "");
                        }
                        else if (jResponseData.CleverResponse == null)
                        {
                            ServiceManager.Instance.GetToken(LoginVM.Instance.UserName, LoginVM.Instance.Password, "");
                        }
                        else
                        {
                            string strMessage = jResponseData.CleverResponse.ToString();
                            if (string.IsNullOrEmpty(strMessage))
                            {
                                ServiceManager.Instance.GetToken(LoginVM.Instance.UserName, LoginVM.Instance.Password, "");
                            }
                            else
                            {
                                // A non-empty CleverResponse marks the login as a Clever one and
                                // passes the response on, re-serialized as JSON.
                                LoginVM.Instance.ProcessingCleverLogIn = true;
                                ServiceManager.Instance.GetToken(LoginVM.Instance.UserName, LoginVM.Instance.Password, JsonConvert.SerializeObject(jResponseData.CleverResponse));
                            }
                        }
                    }
                }
                else
                {
                    // With no network only a message is shown, and SyncFlag is left unchanged.
                    CommonUtil.ShowMessage(Resources.INTERNET_UNAVAILABLE);
                }
            }

            catch (Exception ex)
            {
                // Every failure is logged, and SyncFlag is reset so a later Sync call can run.
                HandleException.ExceptionLogging(Config.LogFile, "HeaderPanelVM ==> Sync() ::: " + ex.Message, string.Empty, Config.WriteLog);
                SyncFlag = false;
            }
        }



    }

}
