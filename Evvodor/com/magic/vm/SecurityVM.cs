/// <summary>
///					SecurityVM
/// Singleton that owns the content security manager, synchronises the master key
/// with the server and re-secures the locally stored product data when it changes.
/// </summary>

using System;
using System.Collections.Generic;
using System.Linq;

using evranex.com.magic.config;
using evranex.com.utils;
using evranex.com.magic.model;
using evranex.com.magic.vo;
using evranex.com.magic.events;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Data;
using csecure.com.security;


namespace evranex.com.magic.vm
{
	/// <summary>
	/// Keeps one SecurityManager shared with the service and database layers, and brings the
	/// locally stored master key in line with the one the server returns. GetMasterKey either asks
	/// the server for the key or, in read-only and persistent-login modes, loads the stored key
	/// straight away. The server reply arrives in OnMasterKeyReceived. If that key differs from the
	/// current one, ResetData re-saves every product row under it, with a backup copy of the
	/// database as a fallback. Every path ends in RaiseKeySyncProcessCompleteEvent, which sets the
	/// synched flag so later calls finish at once. CreateDecryptedFile writes decrypted copies of
	/// content to numbered temp files.
	/// </summary>
	public class SecurityVM
	{
		#region Variable
		
		/// <summary>
		/// Raised after each sync attempt, including failed or skipped ones, so listeners can go on
		/// whatever the outcome.
		/// </summary>
		public event EventHandler KeySyncProcessComplete;

		private static SecurityVM _objInstance = null;
		private SecurityManager _objContentSecurer = null;
		private bool _bKeySynched = false;
		/// <summary>
		/// True from the server request until the completion event, so repeat calls in that window
		/// send no second request.
		/// </summary>
		private bool _bKeySynching = false;
	
		#endregion Variable

		#region Public ones

		/// <summary>
		/// Init runs here, so the shared securer exists and the key handler is subscribed before
		/// any caller can reach Instance.
		/// </summary>
		private SecurityVM()
		{
			if (_objInstance != null)
			{
				throw new InvalidOperationException("SecurityVM can be instantiated only once. Please use Instance getter for reference.");
			}

			Init();
		}

		public static SecurityVM Instance
		{
			get
			{
				if (_objInstance == null)
				{
					// Assigning the only instance of class SecurityVM
					_objInstance = new SecurityVM();
				}

				return _objInstance;
			}
		}
				
		public SecurityManager ContentSecurer
		{
			get
			{
				return _objContentSecurer;
			}
		}


		/// <summary>
		/// On the online path, three cases exist. A first call sends the request. A call while a
		/// request is pending does nothing, since the pending reply raises the event. A call after
		/// a finished sync raises the event at once. Otherwise the stored key is loaded and the
		/// event is raised in the same call.
		/// </summary>
		public void GetMasterKey()
		{
			if (!Config.ReadOnlyMode && !CommonUtil._bPersistentLogIn && !Config.ReadOnlyModeDebug)
			{

				if (!_bKeySynched && !_bKeySynching)
				{
					_bKeySynched = false;
					_bKeySynching = true;
					ServiceManager.Instance.GetMasterKey();
				}
				else if (_bKeySynched)
				{
					RaiseKeySyncProcessCompleteEvent();
				}
			}
			else
			{
				GetAndSetStoredKey();
				RaiseKeySyncProcessCompleteEvent();
			}
		}


		/// <summary>
		/// The target is a numbered temp path. An existing file at that path is reused without
		/// decrypting again. Any decryption error is swallowed, and the path is still returned.
		/// </summary>
		public string CreateDecryptedFile(string strInputPath, string strKey, bool bRedownloaded = false)		
		{
			string output = CommonUtil.GetTempFilePath(strInputPath);
			output = CreateTempFileName(output, bRedownloaded);
			
			try
			{
				if (!File.Exists(output))
				{
					_objContentSecurer.DeccryptFile(strInputPath, output, strKey);
				}
			}
			catch
			{

			}
			return output;

		}


		/// <summary>
		/// The number comes from the last matching file the folder listing returns. For example,
		/// for C:\t\book.pdf with book_TempFile_2.pdf present, the count is 2. A redownload then
		/// gives book_TempFile_3.pdf, and otherwise book_TempFile_2.pdf is reused.
		/// </summary>
		private string CreateTempFileName(string strFile, bool bRedownloaded)
		{
			int fileCount = 0;
			string strNewFilePath = string.Empty;
			string fileName = string.Empty;
			string folder = string.Empty;
			string fileExtension = Path.GetExtension(strFile);
			string fileNameWithoutExtension = string.Empty;

			try
			{
				fileName = Path.GetFileName(strFile);
				folder = strFile.Replace(fileName, "");
				fileNameWithoutExtension = Path.GetFileNameWithoutExtension(strFile);
				DirectoryInfo directory = new System.IO.DirectoryInfo(folder);
				FileInfo[] files = directory.GetFiles();

				foreach (FileInfo fileChecking in files)
				{
					if (fileChecking.FullName.Contains(fileNameWithoutExtension + "_TempFile_"))
					{
						// Stripping the folder, prefix and extension leaves only the number. A
						// name that doesn't parse throws, which ends the scan and keeps the count
						// found so far.
						fileCount = Convert.ToInt32(fileChecking.FullName.Replace(folder, "").Replace(Path.GetFileNameWithoutExtension(strFile) + "_TempFile_", "").Replace(fileExtension, ""));
					}
				}

			}
			catch (Exception)
			{

			}
			finally
			{
				// The path is built in finally, so a failed scan still yields a name, with count 0
				// or 1.
				if (bRedownloaded)
				{
					strNewFilePath = folder + fileNameWithoutExtension + "_TempFile_" + ++fileCount + fileExtension;
				}
				else
				{
					strNewFilePath = folder + fileNameWithoutExtension + "_TempFile_" + fileCount + fileExtension;
				}
			}

			return strNewFilePath;

		}

		#endregion Public ones

		#region RestServiceResponse

		private void Init()
		{
			_objContentSecurer = new csecure.com.security.SecurityManager(Config.ApplicationSecurityType);
			// The same instance goes to both managers, so they use whatever master key is set
			// here.
			ServiceManager.Instance.SetContentSecurer(_objContentSecurer);
			DatabaseManager.Instance.SetContentSecurer(_objContentSecurer);
			ServiceManager.Instance.OnMasterKeyReceived += new EventHandler<RestServiceResponseEventArgs>(OnMasterKeyReceived);
		}
		
		/// <summary>
		/// Handled when master key is received from server
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnMasterKeyReceived(object sender, RestServiceResponseEventArgs e)
		{

			// The work runs on the UI thread through the dispatcher, so it is serialised with
			// other UI-thread work.
			Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
				delegate()
				{

					bool bResponseParseFailed = false;

					string strMasterKeyFromStorage = null;
					string strEncodedMasterKeyFromServer = null;
					try
					{
						dynamic dynResponse = e.Response;

						int iResponseCode;
						Int32.TryParse(dynResponse.code.ToString(), out iResponseCode);
						// A 200 reply supplies the key. A 7004 reply sets an empty key. Any other
						// code leaves the key null, and the null skips the reset below.
						if (iResponseCode == 200)
						{
							strEncodedMasterKeyFromServer = dynResponse.publicKey.ToString();
						}
						else if (iResponseCode == 7004)
						{
							strEncodedMasterKeyFromServer = "";
						}
					}
					catch (Exception exp)
					{
						bResponseParseFailed = true;
						HandleException.ExceptionLogging(Config.LogFile, "OnMasterKeyReceived:: " + exp.Message, exp.StackTrace, Config.WriteLog);
					}
			

					// A backup left by an interrupted ResetData is restored first. This puts the
					// database back under its old key before the stored key is read, and removes
					// the backup so ResetData can create a new one.
					RestoreOriginalAndRemoveBackupDatabase();
					try
					{
						// This sets the stored key as the securer's master key, and the comparison
						// below runs against that key.
						strMasterKeyFromStorage = GetAndSetStoredKey();

						string encKey = _objContentSecurer.EncryptKey(strEncodedMasterKeyFromServer);

						if ((strEncodedMasterKeyFromServer != null) && (!_objContentSecurer.IsKeySameAsMasterKey(strEncodedMasterKeyFromServer)) && (bResponseParseFailed == false))
						{
							bool bUpdateKey = false;
							if (strMasterKeyFromStorage != null)
							{
								// A stored key means its row is updated. With no stored key, a new
								// row is saved.
								bUpdateKey = true;
							}

							bool bSucess = ResetData(encKey, bUpdateKey);
							if (bSucess == false)
							{
								// Puts the old key back after a failed reset, to match the
								// restored database.
								_objContentSecurer.SetMasterKey(strMasterKeyFromStorage, true);									
							}
						}

					}
					catch (Exception exp)
					{
						HandleException.ExceptionLogging(Config.LogFile, "SecurityVM OnMasterKeyReceived():: " + exp.Message, exp.StackTrace, Config.WriteLog);
					}

					RaiseKeySyncProcessCompleteEvent();
				}));

		}

		#endregion RestServiceResponse


		#region Master key

		/// <summary>
		/// Checking the master key stored in device
		/// </summary>
		private string GetAndSetStoredKey()
		{
			string masterKey = null;
			DataSet objDataSet = DatabaseManager.Instance.GetMasterKey();
			// Only the first Crypto row counts. With no rows, the master key is set to null.
			DataRowCollection objDataRows = objDataSet.Tables["Crypto"].Rows;

			if ((objDataSet != null) && (objDataRows.Count > 0))
			{
				DataRow objDataRow = objDataRows[0];
				masterKey = objDataRow["key"].ToString();
			}
			_objContentSecurer.SetMasterKey(masterKey,true);

			return masterKey;
		}

		/// <summary>
		/// Restoring original and removing the backup database
		/// </summary>
		private void RestoreOriginalAndRemoveBackupDatabase()
		{
			try
			{

				if (File.Exists(Config.DatabasePath + "bckup"))
				{			
					DatabaseManager.Instance.CloseAllConnections();
					// Waits 50 ms after closing the connections before the database file is
					// deleted.
					System.Threading.Thread.Sleep(50);
					File.Delete(Config.DatabasePath);
					File.Copy(Config.DatabasePath + "bckup", Config.DatabasePath);
					File.Delete(Config.DatabasePath + "bckup");
					DatabaseManager.Instance.OpenConnection();
				}
			}
			catch
			{
				// Reopens the connection even after a failed file swap, so the database manager
				// has an open connection again.
				DatabaseManager.Instance.OpenConnection();
			}

		}

		/// <summary>
		/// Resetting the data with the new key received
		/// </summary>
		/// <param name="strEncodedMasterKeyFromServer"></param>
		/// <param name="bUpdateKey"></param>
		private bool ResetData(string strEncodedMasterKeyFromServer, bool bUpdateKey)
		{
			bool bSucess = false;
			try
			{
				// The rows must be read and decrypted before the key is switched, because
				// DecodeData uses the current master key.
				List<Product> objProducts = GetProductsMetadata();
				_objContentSecurer.SetMasterKey(strEncodedMasterKeyFromServer, true);
				// File.Copy fails if a backup already exists; the restore step called earlier in
				// OnMasterKeyReceived removes any old one.
				File.Copy(Config.DatabasePath, Config.DatabasePath + "bckup");

				foreach (Product objProduct in objProducts)
				{
					// Each product is written back while the new key is set.
					DatabaseManager.Instance.UpdateSecureProductMetaData(objProduct);

				}

				if (bUpdateKey == false)
				{
					DatabaseManager.Instance.SaveMasterKey(strEncodedMasterKeyFromServer);
				}
				else 
				{
					DatabaseManager.Instance.UpdateMasterKey(strEncodedMasterKeyFromServer);
				}
				// The backup is deleted only after every row and the key record are written. Until
				// then, a failure restores it.
				File.Delete(Config.DatabasePath + "bckup");
				bSucess = true;
			}
			catch (Exception exp)
			{
				RestoreOriginalAndRemoveBackupDatabase();
				HandleException.ExceptionLogging(Config.LogFile, "SecurityVM ResetData():: " + exp.Message, exp.StackTrace, Config.WriteLog);
			}

			return bSucess;
		}

		/// <summary>
		/// Fetching the products meta data
		/// </summary>
		/// <returns></returns>
		private List<Product> GetProductsMetadata()
		{
			List<Product> objProducts = new List<Product>();
			DataSet objDataSet = DatabaseManager.Instance.FetchAllProducts();
			DataRowCollection objDataRows = objDataSet.Tables["Products"].Rows;

			foreach (DataRow objDataRow in objDataRows)
			{
				// Each column passes through DecodeData. The text fields also turn doubled single
				// quotes back into single ones.
				if (objDataRow["PRODUCTID"] != null)
				{
					Product objProduct = new Product();
					objProduct.ID = objDataRow["PRODUCTID"].ToString();
					objProduct.Name = DecodeData( objDataRow["Title"].ToString()).Replace("''", "'");
					objProduct.Author = DecodeData(objDataRow["Author"].ToString()).Replace("''", "'");
					objProduct.ListImagePath = DecodeData(objDataRow["ListThumbnailPath"].ToString());
					objProduct.GridImagePath = DecodeData(objDataRow["GridThumbnailPath"].ToString());
					objProduct.ThumbnailHeight = Convert.ToInt32(DecodeData(objDataRow["ThumbnailHeight"].ToString()));
					objProduct.ThumbnailWidth = Convert.ToInt32(DecodeData(objDataRow["ThumbnailWidth"].ToString()));
					objProduct.Description = DecodeData(objDataRow["MetaData"].ToString()).Replace("''", "'");
					objProduct.ISBN10 = DecodeData(objDataRow["ISBN10"].ToString());
					objProduct.ISBN13 = DecodeData(objDataRow["ISBN13"].ToString());
					objProduct.ReadingLevel = DecodeData(objDataRow["ReadingLevel"].ToString()).Replace("''", "'");
					objProduct.UDID = DecodeData(objDataRow["UDID"].ToString());
					objProduct.ProductServerPath = DecodeData(objDataRow["ProductServerPath"].ToString());
					objProduct.RenderMetadata = DecodeData(objDataRow["RenderMetadata"].ToString());
					objProduct.DownloadedSize = Convert.ToDouble(DecodeData(objDataRow["downloaded"].ToString()));
					objProduct.Type = (evranex.com.magic.enums.ProductType)Convert.ToInt32(DecodeData(objDataRow["ProductType"].ToString()));
					objProduct.ModifiedDate = DecodeData(objDataRow["modified_date"].ToString());
					objProduct.Key = DecodeData(objDataRow["ProductAuth"].ToString());
					objProduct.SysDate = DecodeData(objDataRow["SysDate"].ToString());
					objProduct.SubStartDate = DecodeData(objDataRow["SubStartDate"].ToString());
					objProduct.SubExpiryDate = DecodeData(objDataRow["SubExpiryDate"].ToString());
					objProduct.ProductPath = DecodeData(objDataRow["ProductPath"].ToString());
					// Both update flags are true only when the decrypted value is "true" and
					// content update notification is on in config.
					objProduct.OptionalUpdate = ((DecodeData(objDataRow["OptionalUpdate"].ToString()).ToLower() == "true") && (Config.ContentUpdateNotification));
					objProduct.ForceUpdate = ((DecodeData(objDataRow["ForceUpdate"].ToString()).ToLower() == "true") && (Config.ContentUpdateNotification));
					objProduct.KeyWords = DecodeData(objDataRow["KeyWords"].ToString());
					objProducts.Add(objProduct);
				}
			}
			return objProducts;
		}

		private string DecodeData(string strData)
		{
			return _objContentSecurer.DecryptString(strData);
		}
		#endregion Master key


		#region Raising Event

		private void RaiseKeySyncProcessCompleteEvent()
		{
			// Setting synched also covers read-only mode, so later GetMasterKey calls in any mode
			// finish without a request.
			_bKeySynching = false;
			_bKeySynched = true;

			if (KeySyncProcessComplete != null)
			{
				KeySyncProcessComplete(this, new EventArgs());
			}
		}

		#endregion Raising Event
	}
}
