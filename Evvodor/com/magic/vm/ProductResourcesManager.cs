/*
 * Coordinates syncing a product's resources with a remote service through one shared instance,
 * whose constructor subscribes to two ServiceManager response events. A resources-info response
 * with code 200 builds the resource list and stops there. Any other code, or an exception while
 * reading the response, moves on: it either requests teacher-submission info, when that sync is
 * configured, or starts resource downloads. The teacher-submission response follows the same
 * pattern. A separate counter of finished uploads or deletions decides, once it reaches the
 * expected total, which of these steps runs next or whether the reader UI is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zip;
using NAudio.Wave;
using System.Windows.Media;
using System.Collections;
using evranex.com.magic.config;
using evranex.com.magic.vo;
using evranex.com.magic.model;
using System.Data;
using System.Windows;
using evranex.com.utils;
using evranex.com.magic.events;


//----------------------------------------------
//Product Resources Manager
//----------------------------------------------

namespace evranex.com.magic.vm
{
    public partial class ProductResourcesManager
    {
        private const string STR_STATUS_SUBMIT = "SUBMIT";
        private const string STR_STATUS_NOT_SUBMIT = "NOTSUBMIT";

        #region Variable Declaration

        private int _iPlayAudioResourceType;
        private MediaPlayer objMediaPlayer;
        private Hashtable _objHashtableToUploadResources;
        private bool _bProductResourcesDataSent;
        private int _iCount;
        /// <summary>
        /// Raised by one on each finished upload or deletion; a follow-up step runs only when it
        /// exactly equals _iTotalProductResourcesToUpload.
        /// </summary>
        private int _iTotalProductResourcesUploaded;
        private int _iTotalProductResourcesToUpload;
        private int _iTotalFilesDownloaded;
        private WaveIn _objWaveInSource;
        private WaveFileWriter _objWaveFile;
        private DataRowCollection _objDataRowCollection;
        private static ProductResourcesManager _objProductResourceManager;

        private List<DownloadFileAsyncExtended> _objWebClients = new List<DownloadFileAsyncExtended>();
        private List<KeyValuePair<String, ProductResource>> _objList = new List<KeyValuePair<string, ProductResource>>();
        private List<KeyValuePair<String, ProductResource>> _objProductResourcesList = new List<KeyValuePair<String, ProductResource>>();
        private List<KeyValuePair<String, ProductResource>> _objProductResourcesTeacherSubmissionList = new List<KeyValuePair<String, ProductResource>>();

        public event EventHandler<ProductResourceEventArgs> InvokeReaderMethodWithProductResourceData;
        public event EventHandler<MReadBrowserEventArgs> UnblockUI;

        #endregion

        #region Properties

        private String _strProductID                                            = String.Empty;
        private String _strProductResourcesData                                 = String.Empty;
        private String _strProductResourcesTecherSubmissionData                 = String.Empty;
        private String _strGetProductResourcesDataResponseMethod                = String.Empty;
        private String _strGetProductResourcesTeacherSubmissionDataResponseMethod = String.Empty;
        /// <summary>
        /// Its ID is sent with every follow-up service request, and a null value sends the upload
        /// completion path to temp-file cleanup instead of a request.
        /// </summary>
        private ProductViewModel _objProductViewModel;
        
        #endregion

        #region Constructor

        private ProductResourcesManager()
        {
            // The static field is assigned only after this constructor returns, so this check
            // stops a second construction once Instance has already built one.
            if (_objProductResourceManager != null)
            {
                throw new System.InvalidOperationException("ProductResourcesManager can be instantiated only once. Please use Instance getter for reference.");
            }

            init();
        }

        #endregion


        public static ProductResourcesManager Instance
        {
            get
            {
                // Created on first access; later calls return the same object, so the event
                // subscriptions made in init happen once per instance.
                if (_objProductResourceManager == null)
                {
                    _objProductResourceManager = new ProductResourcesManager();
                }

                return _objProductResourceManager;
            }
        }

        public String ProductResourcesDataResponseMethod
        {
            get
            {
                return _strGetProductResourcesDataResponseMethod;
            }

            private set
            {
                _strGetProductResourcesDataResponseMethod = value;
            }
        }

        public String ProductResourcesTeacherSubmissionDataResponseMethod
        {
            get
            {
                return _strGetProductResourcesTeacherSubmissionDataResponseMethod;
            }

            set
            {
                _strGetProductResourcesTeacherSubmissionDataResponseMethod = value;
            }
        }

        //Init Production Resource Manager
        private void init()
        {
            // Both handlers stay subscribed for the instance's lifetime, so every response
            // ServiceManager raises for these two calls is routed here.
            ServiceManager.Instance.OnProductResourcesInfoReceived += new EventHandler<RestServiceResponseEventArgs>(OnProductResourcesInfoReceived);
            ServiceManager.Instance.OnProductResourcesSubmitToTeacherInfoReceived += new EventHandler<RestServiceResponseEventArgs>(OnProductResourcesTeacherSubmitionInfoReceived);
        }

        //On per-page respones received
        private void OnProductResourcesInfoReceived(Object sender, RestServiceResponseEventArgs e)
        {
            // Read dynamically, so a missing member or a null response throws a runtime binding
            // exception, which the catch below handles.
            dynamic dynResponse = e.Response;

            try
            {
                int iResponseCode;

                // If parsing fails the code stays 0 and falls to default. For example, "200" gives
                // 200 and builds the list, while "abc" gives 0 and continues to the follow-up
                // step.
                Int32.TryParse(dynResponse.audio.code.ToString(), out iResponseCode);
                switch (iResponseCode)
                {

                    case 200:

                        CreateProductResourceList(dynResponse.audio.pageLevelResponseSOList);
                        // Returning here skips the teacher-submission request and the download
                        // below, so a successful response ends this handler after the list is
                        // built.
                        return;
                    case 403:
                    case 404:
                    case 405:
                    case 2603:
                    case 2604:
                    case 2605:
                    case 2606:
                    case 2607:
                    default:
                        break;
                }
                // Chooses the next step for every non-200 code: with teacher-submission sync on,
                // downloads are left to that response's handler, which calls DownloadResources
                // itself.
                if (Config.SyncProductResourcesTeacherSubmission)
                {
                 ServiceManager.Instance.GetProductResourcesSubmitToTeacherInfo(_objProductViewModel.ID, LoginVM.Instance.Token, LoginVM.Instance.UserName);
                }
                else
                {
                DownloadResources();
                }
            }
            catch (Exception ex)
            {
                // Mirrors the non-200 path, so a malformed or null response still moves the flow
                // forward instead of stalling it.
                if (Config.SyncProductResourcesTeacherSubmission)
                {
                    ServiceManager.Instance.GetProductResourcesSubmitToTeacherInfo(_objProductViewModel.ID, LoginVM.Instance.Token, LoginVM.Instance.UserName);
                }
                else
                {
                    DownloadResources();
                }
                //Response is null. Got error from server, hence dirserct loading of resources on client
            }
        }

        //On per-page respones received
        private void OnProductResourcesTeacherSubmitionInfoReceived(Object sender, RestServiceResponseEventArgs e)
        {
            dynamic dynResponse = e.Response;

            try
            {
                int iResponseCode;

                // Same parsing rule as the resources-info handler: an unparseable code becomes 0
                // and takes the default branch.
                Int32.TryParse(dynResponse.audio.code.ToString(), out iResponseCode);
                switch (iResponseCode)                       
                {

                    case 200:

                        CreateProductResourceTeacherSubmissionList(dynResponse.audio.pageLevelResponseSOList);

                        return;
                    case 403:
                    case 404:
                    case 405:
                    case 2603:
                    case 2604:
                    case 2605:
                    case 2606:
                    case 2607:
                    default:
                        break;
                
                }
                // Reached for every code other than 200, so downloads still start when the server
                // reports an error.
                DownloadResources();
            }
            catch (Exception ex)
            {
                //Response is null. Got error from server, hence dirserct loading of resources on client
                DownloadResources();
            }
        }

        /// <summary>
        /// The branches are checked in order, so resources-info sync takes priority over
        /// teacher-submission sync when both are enabled and the network is up.
        /// </summary>
        private void OnProducteResourceDeletedOrUploaded()
        {

            _iTotalProductResourcesUploaded++;

            // Example: with 3 expected, the first two calls only count, and the third makes 3
            // equal 3 and triggers one follow-up. If the count moves past the total, no branch
            // runs again.
            if (_iTotalProductResourcesToUpload == _iTotalProductResourcesUploaded && _objProductViewModel != null && Network.IsAvailable && Config.SyncProductResources)
            {
                ServiceManager.Instance.GetProductResourcesInfo(_objProductViewModel.ID, LoginVM.Instance.Token);
            }
            else if (_iTotalProductResourcesToUpload == _iTotalProductResourcesUploaded && _objProductViewModel != null && Network.IsAvailable && Config.SyncProductResourcesTeacherSubmission)
            {
                ServiceManager.Instance.GetProductResourcesSubmitToTeacherInfo(_objProductViewModel.ID, LoginVM.Instance.Token, LoginVM.Instance.UserName);
            }
            else if (_iTotalProductResourcesToUpload == _iTotalProductResourcesUploaded && _objProductViewModel != null)
            {
                // Reached when the counts match and a view model exists but no configured sync can
                // run, for instance when the network is unavailable.
                PrepareJSON();
            }
            else if (_iTotalProductResourcesToUpload == _iTotalProductResourcesUploaded && _objProductViewModel == null)
            {
                // Reached only without a view model, so cleanup is keyed by the stored product ID,
                // and the reader UI is then released.
                DeleteTempFiles(_strProductID);
                UnblockReaderUI(true);
            }
        }


    }
}
