using evranex.com.magic.enums;
using evranex.com.magic.events;
using System;

namespace evranex.com.magic.vm.externalComponents
{
    /// <summary>
    /// Singleton that opens e-books in the MRead reader. The reader control listens to its events:
    /// LaunchBookEvent opens a book, the lock events cover the reader while page audio syncs, and the
    /// forced-save and problematic-process requests go out as events.
    /// </summary>
    public class MReadManager : ExternalComponent
    {
        private static MReadManager _objInstance;

        public event EventHandler<LaunchBookEventArgs> LaunchBookEvent;
        public event EventHandler SaveDataEvent;
        public event EventHandler CheckForProblematicProcessesEvent;
        public event EventHandler DisplayBorderToLockSapphireScreen;
        public event EventHandler HideBorderToLockSapphireScreen;

        public static MReadManager Instance
        {
            get
            {
                if (_objInstance == null)
                {
                    _objInstance = new MReadManager();
                }

                return _objInstance;
            }
        }

        /// <summary>
        /// Construct only through Instance; a second construction throws.
        /// </summary>
        private MReadManager() : base(Component.MREAD_READER)
        {
            if (_objInstance != null)
            {
                throw new InvalidOperationException("MReadManager can be instantiated only once");
            }

            this.PType = ProductType.BOOK;
            _objInstance = this;
        }

        /// <summary>
        /// Set by the reader control from the reader's footer check boxes.
        /// </summary>
        public bool AllowDataSavingForcefully { get; set; }
        public bool CheckForProblematicProcesses { get; set; }

        public void Open(string strProductID, string strProductTitle, string strType, string strKey, bool bReadSessionData, string strReaderThemeID)
        {
            this.ID = strProductID;
            this.Title = strProductTitle;

            // The reader component is shown before the book is handed to it, so the shelf hides
            // first.
            ComponentViewManager.ShowComponent(this.Type);
            this.Visible = true;

            if (LaunchBookEvent != null)
            {
                LaunchBookEventArgs objArgs = new LaunchBookEventArgs();
                objArgs.ID = strProductID;
                objArgs.Title = strProductTitle;
                objArgs.Type = strType;
                objArgs.Key = strKey;
                objArgs.ReadSessionData = bReadSessionData;
                objArgs.strReaderThemeID = strReaderThemeID;
                LaunchBookEvent(this, objArgs);
            }
        }

        public void SaveDataForcefully()
        {
            if (SaveDataEvent != null)
            {
                SaveDataEvent(this, new EventArgs());
            }
        }

        public void GetProblematicProcesses()
        {
            if (CheckForProblematicProcessesEvent != null)
            {
                CheckForProblematicProcessesEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// The reader control's answers to SaveDataForcefully and GetProblematicProcesses; no part
        /// of the program waits for them, so they end here.
        /// </summary>
        public void SendDataForcefullySavedEvent(DataSavedForceFullyEventArgs e)
        {
        }

        public void SendGetProblematicProcessesList(ProblematicProcessesEventArgs e)
        {
        }

        /// <summary>
        /// Covers the reader while page audio is synced, so the page cannot be used meanwhile.
        /// </summary>
        public void BlockReaderUI()
        {
            if (DisplayBorderToLockSapphireScreen != null)
            {
                DisplayBorderToLockSapphireScreen(this, new EventArgs());
            }
        }

        public void UnblockReaderUI()
        {
            if (HideBorderToLockSapphireScreen != null)
            {
                HideBorderToLockSapphireScreen(this, new EventArgs());
            }
        }

        internal override void OnShowComponentEvent(object sender, ShowComponentEventArgs e)
        {
            // Another component shown while the reader is visible means the reader was left.
            if (e.Type != this.Type && this.Visible)
            {
                this.Visible = false;
            }
        }
    }
}
