using System;
using evranex.com.magic.events;
using evranex.com.magic.model;
using System.Windows.Threading;
using Newtonsoft.Json;
using evranex.com.magic.vo;
using evranex.com.utils;
using evranex.com.magic.backgroundTasks;
using Newtonsoft.Json.Linq;

namespace evranex.com.magic.vm.Analytics
{
    /// <summary>
    /// This class is responsible for managing analytics data and the methods
    /// </summary>
    public class AnalyticsManager
    {
        //This event is triggered once the synthcornization of the analytics data is completed
        public event EventHandler AnalyticsDataSynched;
        //This event will give details regrading every single transaction that is synched, including the status of the trancation
        //such whether the transaction synched successfully or it failed
        public event EventHandler<TransactionSynchronizedEventArgs> TransactionSynchronized;

        //Instance of the AnalyticsManager
        private static AnalyticsManager _objInstance;

        //This is a dispatch timer to call the synchronize method to do the synchronization repeatedly after some interval of time
        private DispatcherTimer _objTaskRepeater;

        //This flag is used to ensure weather the sync process has started or not
        //here this flag is used to start the timer only once
        private bool _bProcessStarted;

        //This flag is used to make sure if the sync is already in progress
        private bool _bSynchronizeInProgress;

        /// <summary>
        /// Constructor
        /// </summary>
        private AnalyticsManager()
        {
            // The constructor is private and reached only through Instance, so this check only
            // trips if a second instance is created by reflection or from inside this class.
            if (_objInstance != null)
                throw new InvalidOperationException("AnalyticsManager can be instantiated only once");

            _objInstance = this;
        }

        /// <summary>
        /// Represents the singleton instance of the AnalyticsManager class
        /// </summary>
        public static AnalyticsManager Instance
        {
            get
            {
                // Lazy creation with no lock, so Instance is expected to be first read on a single
                // thread, normally the UI thread that also owns the DispatcherTimer.
                if (_objInstance == null)
                    _objInstance = new AnalyticsManager();

                return _objInstance;
            }
        }

        /// <summary>
        /// This Method will start the process of synchronizing the search locte/search query/search books data
        /// </summary>
        public void StartSynchronizationProcess()
        {
            // A repeat call after the timer exists runs one sync at once instead of building a
            // second timer; if a sync is already running it falls through and replaces the timer,
            // and the old one keeps its Tick handler.
            if (_bProcessStarted && _bSynchronizeInProgress == false)
            {
                Synchronize(null, null);
                return;
            }

            _bProcessStarted = true;

            _objTaskRepeater = new DispatcherTimer();
            // Two minutes between sync passes; the timer is restarted only after a pass finishes
            // or when the network is down, so passes never overlap.
            _objTaskRepeater.Interval = new TimeSpan(0, 2, 0);
            _objTaskRepeater.Tick += Synchronize;

            Synchronize(null, null);
        }

        /// <summary>
        /// Inserts data into the database
        /// </summary>
        /// <param name="strData"></param>
        /// <param name="strAdditionalInfo"></param>
        public void AddTransactionData(string strData, string strAdditionalInfo)
        {
            // strData may be a plain event whose own "id" is kept and the whole object is stored
            // as Data, or a wrapper with "transactionID" and a ready "data" field. JSON text
            // "null" deserializes to null and is dropped.
            dynamic dynJson = JsonConvert.DeserializeObject(strData);
            if (dynJson == null)
                return;

            var objTincanInfo = new TinCanTransaction();
            objTincanInfo.ID = dynJson.id;
            objTincanInfo.AdditionalInfo = strAdditionalInfo;
            
            if (objTincanInfo.ID == null)
            {
                objTincanInfo.ID = dynJson.transactionID;
                objTincanInfo.Data = dynJson.data;
            }
            else
                objTincanInfo.Data = JsonConvert.SerializeObject(dynJson);

            AddTransactionData(objTincanInfo);
        }

        public void AddTransactionData(TinCanTransaction objTransaction)
        {
            DatabaseManager.Instance.InsertTincanTransaction(objTransaction);
        }

        #region Private Members
        /// <summary>
        /// This Method will sync all the pending analytics data to the cloud
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Synchronize(object sender, EventArgs e)
        {
            // The timer stays stopped for the whole upload and is restarted from
            // OnSynchronizeComplete, so a slow pass is not re-entered by the next tick.
            _objTaskRepeater.Stop();
            
            if (Network.IsAvailable)
            {
                _bSynchronizeInProgress = true;
                // The callback fires once per uploaded transaction with that TinCanTransaction,
                // and once at the end with a string that marks completion.
                AnalyticsSynchronizer.Instance.StartTask(null, new Action<object>(OnCallback));
            }
            else
                _objTaskRepeater.Start();            
        }

        private void OnCallback(object obj)
        {
            // A null obj would throw here; only a string value ends the pass, and every other
            // value must be a TinCanTransaction or the cast fails.
            if (obj.GetType() == typeof(string))
                OnSynchronizeComplete();
            else
                OnTransactionSynchronized((TinCanTransaction)obj);
        }

        /// <summary>
        /// This method will handle when the search analytics data is synchronized with the cloud
        /// </summary>
        private void OnSynchronizeComplete()
        {
            if(AnalyticsDataSynched != null)
                AnalyticsDataSynched(this, new EventArgs());
            // The flag is cleared after the event handlers run, so a StartSynchronizationProcess
            // call made from inside a handler still sees a pass in progress.
            _bSynchronizeInProgress = false;
            _objTaskRepeater.Start();
        }

        /// <summary>
        /// This method will handle when a particular analytics data is synchronized with the cloud
        /// </summary>
        /// <param name="objTincanInfo"></param>
        private void OnTransactionSynchronized(TinCanTransaction objTincanInfo)
        {
            if (TransactionSynchronized != null)
                TransactionSynchronized(this, new TransactionSynchronizedEventArgs(objTincanInfo));
        }
        #endregion
    }
}
