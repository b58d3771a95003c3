using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Gecko;
using Newtonsoft.Json;
using evranex.com.utils;

namespace evranex.com.magic.WindowFormAndBrowser
{
	public class MReadBrowser : BaseBrowser
	{
		#region PRIVATE VARIABLES
			
		/// <summary>
		/// Re-entry guard for CloseBrowserOnSyncComplete: set while the process check runs, and
		/// cleared when the close proceeds or once the locked-resources message has been shown.
		/// </summary>
		private Boolean _bProductClosing;

		#endregion
		/// <summary>
		/// Subscribes to three singleton manager events so their results reach this instance's
		/// page.
		/// </summary>
		public MReadBrowser()
		{
			_bDeleteLauncherAfterLaunching = true;
			vm.AnnotationsManager.Instance.SendData += new EventHandler<events.AnnotationResponseEventArgs>(SendAnnotationData);
			vm.ProductResourcesManager.Instance.InvokeReaderMethodWithProductResourceData += InvokeReaderMethodWithProductResourceData;
			vm.ProductResourcesManager.Instance.UnblockUI += UnblockUI;
		}

		#region PROTECTED METHODS / PROPERTIES

		/// <summary>
		/// Calles file from appropriate method, online or offline
		/// </summary>
		/// <param name="bReadSessionData"></param>
		protected override void OpenFile(Boolean bReadSessionData)
		{
			// The server round trip happens only for non-anonymous users with offline mode enabled
			// and a network present; otherwise the page loads straight away with the data already
			// on hand.
			if (vm.LoginVM.Instance.UserInfo.Type != enums.UserType.ANONYMOUS && config.Config.MReadOfflineEnabled && utils.Network.IsAvailable)
			{
				// Launch chain: UpdateProductDataOnServer calls back
				// OnSyncAtProductLaunchComplete, which calls SyncProductDataWithServer, which
				// calls back OnGetProductDataForUserComplete. Local changes are pushed, then
				// server data is pulled, then the page loads.
				Action evSyncProductData = OnSyncAtProductLaunchComplete;
				vm.AnnotationsManager.Instance.UpdateProductDataOnServer(_strID, evSyncProductData);
			}
			else
				OnGetProductDataForUserComplete();
		}

		/// <summary>
		/// Sets various event listeners to GeckoFx's web browser control
		/// </summary>
		protected override void SetGeckoEventListeners()
		{
			base.SetGeckoEventListeners();

			// The save and update handlers set AllowDataSavingForcefully before writing; the fetch
			// handler below does not.
			Action<string> SaveDataInProductsInfoTableEvent = (strData) =>
			{
				AllowDataSavingForcefully = true;
				vm.AnnotationsManager.Instance.SaveDataInProductsInfoTable(strData);
			};
			Action<string> UpdateDataInProductsInfoTableEvent = (strData) =>
			{
				AllowDataSavingForcefully = true;
				vm.AnnotationsManager.Instance.UpdateDataInProductsInfoTable(strData);
			};
			Action<string> GetDataFromProductsInfoTableEvent = (strData) =>
			{
				vm.AnnotationsManager.Instance.FetchDataFromProductsInfoTable(strData);
			};
			// These handlers pass the raw message string unchanged to ProductResourcesManager; any
			// results come back through the manager events subscribed in the constructor.
			Action<string> StartRecording = (strData) =>
			{
				vm.ProductResourcesManager.Instance.StartRecording(strData);
			};
			Action<string> StopRecording = (strData) =>
			{
				vm.ProductResourcesManager.Instance.StopRecording(strData);
			};
			Action<string> DeleteResourceFile = (strData) =>
			{
				vm.ProductResourcesManager.Instance.DeleteResourceFile(strData);
			};
			Action<string> GetProductResourcesData = (strData) =>
			{
				vm.ProductResourcesManager.Instance.GetProductResourcesData(strData);
			};
			Action<string> GetResourceTypeData = (strData) =>
			{
				vm.ProductResourcesManager.Instance.GetResourceTypeData(strData);
			};
			Action<string> UpdateResourceStatus = (strData) =>
			{
				vm.ProductResourcesManager.Instance.UpdateResourceSubmitStatus(strData);
			};
			Action<string> PlayPauseReplayStopAudio = (strData) =>
			{
				vm.ProductResourcesManager.Instance.PlayPauseReplayStopAudio(strData);
			};
			Action<string> FindAudioDuration = (strData) =>
			{
				vm.ProductResourcesManager.Instance.FindAudioDuration(strData);
			};

			// The names must match exactly what the page sends, including the mixed casing such as
			// "GetResourceTypeData" next to "startRecording".
			AddMessageEventListener("saveDataInProductsInfoTable", SaveDataInProductsInfoTableEvent);
			AddMessageEventListener("updateDataInProductsInfoTable", UpdateDataInProductsInfoTableEvent);
			AddMessageEventListener("getDataFromProductsInfoTable", GetDataFromProductsInfoTableEvent);
			AddMessageEventListener("startRecording", StartRecording);
			AddMessageEventListener("stopRecording", StopRecording);
			AddMessageEventListener("deleteResourceFile", DeleteResourceFile);
			AddMessageEventListener("GetResourceTypeData", GetResourceTypeData);
			AddMessageEventListener("GetProductResourcesData", GetProductResourcesData);
			AddMessageEventListener("UpdateResourceSubmitStatus", UpdateResourceStatus);
			AddMessageEventListener("PlayPauseReplayStopAudio", PlayPauseReplayStopAudio);
			AddMessageEventListener("FindAudioDuration", FindAudioDuration);

			// Sends new-window requests to browser_CreateWindow2 so they do not open as new Gecko
			// windows.
			CreateWindow2 += new EventHandler<GeckoCreateWindow2EventArgs>(browser_CreateWindow2);
		}

		/// <summary>
		/// Updates product's data on server, then raises the data saved forcefully event
		/// </summary>
		protected override void SaveDataForcefully()
		{
			// SendDataSavedForceFullyEvent is raised only when the server update calls back.
			Action evSyncProductData = () => { SendDataSavedForceFullyEvent(); };
			vm.AnnotationsManager.Instance.UpdateProductDataOnServer(_strID, evSyncProductData);
		}

		#endregion

		#region PRIVATE METHODS

		/// <summary>
		/// Restricts calling of URLs to open in new tabs. Directly call them instead
		/// </summary>
		/// <param name="sender"></param>
		private void browser_CreateWindow2(object sender, GeckoCreateWindow2EventArgs e)
		{
			if (e.Uri.IndexOf("http://") > -1 || e.Uri.IndexOf("https://") > -1 || e.Uri.IndexOf("file:///") > -1)
			{
				e.Cancel = true;
				OpenDialog(e.Uri);
			}

		}

		/// <summary>
		/// Finds and opens the file, with the given URL, into associated program.
		/// </summary>
		/// <param name="strURL"> File location URL</param>
		private void OpenDialog(String strURL)
		{
			String strDialogTitle = String.Empty;
			BaseDialog objDialog = null;

			Uri objURI = new Uri(strURL);
			if (objURI.Scheme != Uri.UriSchemeFile)
			{
				String[] strURLArray = strURL.Split('.');
				if (strURLArray[strURLArray.Length - 1] != "pdf")
				{
					objDialog = new BrowserDialog();
					strDialogTitle = config.Config.ApplicationName;
				}
				else
				{
					// Without Adobe Reader, the user is offered the download and nothing opens.
					if (!vm.externalComponents.PDFManager.Instance.IsAdobeReaderInstalled())
					{
						vm.externalComponents.PDFManager.Instance.AskForReaderDownload();
						return;
					}
					else
					{
						strDialogTitle = config.Config.ApplicationName;
						objDialog = new PDFDialog();
					}
				}
			}
			else
			{
				// For local files, only the path before any '?' decides the handler. The extension
				// is lowercased without its dot, so "C:/p/Notes.HTML" gives "html". Any other
				// extension leaves objDialog null and falls through to Process.Start.
				FileInfo objFile = new FileInfo(objURI.LocalPath.Split('?')[0]);
				String strExtension = objFile.Extension.ToLower().Replace(".", string.Empty);

				switch (strExtension)
				{
					case "pdf":
						{
							// Local PDFs take the file name as the title; web PDFs and HTML take
							// the application name.
							strDialogTitle = objFile.Name;
							if (!vm.externalComponents.PDFManager.Instance.IsAdobeReaderInstalled())
							{
								vm.externalComponents.PDFManager.Instance.AskForReaderDownload();
								return;
							}
							else
								objDialog = new PDFDialog();
							break;
						}
					case "htm":
					case "html":
						{
							strDialogTitle = config.Config.ApplicationName;
							objDialog = new BrowserDialog();
							break;
						}
				}
			}

			if (objDialog != null)
			{
				// ShowDialog(this) is modal, so this method returns only after the user closes the
				// dialog.
				objDialog.Icon = new System.Drawing.Icon(CommonUtil.GetImageStreamFromAppResources(config.Config.FavIcon));
				objDialog.Open(strURL);
				objDialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
				objDialog.Text = strDialogTitle;
				objDialog.ShowInTaskbar = false;
				objDialog.WindowState = System.Windows.Forms.FormWindowState.Maximized;
				objDialog.ShowDialog(this);
			}
			else
			{
				try
				{
					// Launches the file through its shell association using the unescaped path, so
					// "%20" becomes a space. If Process.Start returns null, the MainModule access
					// below throws, the generic catch swallows it, and the path is not recorded.
					Process objProcess = Process.Start(Uri.UnescapeDataString(objURI.LocalPath));
					// The lookup matches on the still-escaped LocalPath. When nothing matches,
					// Find returns a default pair with a null Key, so each path is recorded only
					// once, together with its program's file description.
					// CheckForProblematicProcesses is set so that the close sequence checks these
					// programs.
					KeyValuePair<string, string> objKeyProcess = _lstProcess.Find(delegate(KeyValuePair<string, string> obj)
					{
						return obj.Key == objURI.LocalPath;
					});
					if (String.IsNullOrEmpty(objKeyProcess.Key))
					{
						String strProcessDescription = objProcess.MainModule.FileVersionInfo.FileDescription;
						CheckForProblematicProcesses = true;
						if (objURI.LocalPath.IndexOf("http://") == -1 && objURI.LocalPath.IndexOf("https://") == -1)
						{
							KeyValuePair<string, string> objNewKeyProcess = new KeyValuePair<string, string>(objURI.LocalPath, strProcessDescription);
							_lstProcess.Add(objNewKeyProcess);
						}
					}
				}
				catch (System.ComponentModel.Win32Exception winEx)
				{
					// Only native error code 1155 shows a message; every other launch failure is
					// silent.
					if (winEx.NativeErrorCode == 1155)
						utils.CommonUtil.ShowMessage(winEx.Message);
				}
				catch (Exception)
				{
				}
			}
		}

		#region CLOSE BROWSER SEQUENCE (OFFLINE)
		/// <summary>
		/// Does not close directly: it starts resource syncing with no callback. The actual close
		/// runs in CloseBrowserOnSyncComplete, which is reached through UnblockUI.
		/// </summary>
		protected override void CloseBrowser()
		{
			vm.ProductResourcesManager.Instance.SyncProductResources(_strID, null);
		}

		private void CloseBrowserOnSyncComplete()
		{
			// The flags are cleared before the re-entry guard, so they are reset even when a close
			// is already in progress.
			_bLoaded = false;
			_bSynced = false;
			if (_bProductClosing)
				return;
			_bProductClosing = true;
			// If no problematic process remains, the process list is cleared, the base class
			// closes the browser, and product data is pushed to the server with no callback.
			List<String> lstAppNames = FindProblematicProcesses();
			if (lstAppNames.Count == 0)
			{
				_bProductClosing = false;
				ClearProcessList();
				
				base.CloseBrowser();
				vm.AnnotationsManager.Instance.UpdateProductDataOnServer(_strID, null);
				return;
			}
			// Otherwise the locked-resources message runs on its own thread so this method returns
			// at once. The browser stays open, and the flag is cleared after the message so that a
			// later close can try again.
			Thread objLockedMessageThread = new Thread(() =>
			{
				vm.MainViewModel.Instance.ShowProductResourcesLockedMessage(lstAppNames);
				_bProductClosing = false;
				Thread.CurrentThread.Abort();
			});
			objLockedMessageThread.Start();
		}

		#endregion
		/// <summary>
		/// Sends "responseFunction" method, a call received from JS frontend
		/// </summary>
		/// <param name="sender"> Object of business class containing method and appropriate data to send</param>
		/// <param name="e"> ResponseFunction and values to send</param>
		private void SendAnnotationData(object sender, events.AnnotationResponseEventArgs e)
		{
			// Builds the call "ResponseFunction(arg);". STRING data goes between single quotes as
			// given, for example fn('abc');.
			StringBuilder sbScriptToExecute = new StringBuilder();
			sbScriptToExecute.Append(e.ResponseFunction);
			sbScriptToExecute.Append("(");
			String strAnnotationPrefix = "{\"annotations\": {\"object\":";
			String strAnnotationSuffix = "}}";
			switch (e.DataType)
			{
				case enums.JSPropertyType.STRING:
					sbScriptToExecute.Append("'");
					sbScriptToExecute.Append(e.Data);
					sbScriptToExecute.Append("'");
					break;
				case enums.JSPropertyType.OBJECT:
					// Empty or null data becomes JSON null. The data is wrapped as
					// {"annotations":{"object":DATA}} and parsed into a token whose text is
					// appended as an object literal, so "[1]" gives
					// fn({"annotations":{"object":[1]}}). Invalid JSON makes the parse throw.
					String strData = e.Data;
					if (strData == string.Empty || strData == null)
						strData = "null";
					sbScriptToExecute.Append(JsonConvert.DeserializeObject(strAnnotationPrefix + strData + strAnnotationSuffix));
					break;
				// INT and BOOL values are appended raw. Any other DataType adds nothing, which
				// gives "fn();".
				case enums.JSPropertyType.INT:
				case enums.JSPropertyType.BOOL:
					sbScriptToExecute.Append(e.Data);
					break;
			}
			sbScriptToExecute.Append(");");
			ExecuteScript(sbScriptToExecute.ToString());
		}

		/// <summary>
		/// Syncs product's data with server, then launches the product
		/// </summary>
		private void OnSyncAtProductLaunchComplete()
		{
			Action evProductDataRead = OnGetProductDataForUserComplete;
			vm.AnnotationsManager.Instance.SyncProductDataWithServer(_strID, evProductDataRead);
		}

		/// <summary>
		/// Sets various properties to be sent on launching product to JS frontend
		/// </summary>
		private void OnGetProductDataForUserComplete()
		{
			// "0" marks that there is no object ID, and only other values add the objectId
			// parameter.
			String strSessionID = String.IsNullOrEmpty(vm.ProductsViewModel.Instance.ObjectID) == true ? "0" : vm.ProductsViewModel.Instance.ObjectID;
			Assembly objAssembly = Assembly.GetExecutingAssembly();
			StringBuilder sbAddressUrl = new StringBuilder();
			sbAddressUrl.Append("file:///");
			sbAddressUrl.Append(config.Config.mReadPath);
			sbAddressUrl.Append("?id=" + _strID);
			sbAddressUrl.Append("&tenant=" + config.Config.Tenant);
			sbAddressUrl.Append("&domain=" + config.Config.ServerURL.Replace("http://", "").Replace("https://", ""));
			// The backslash replacement affects only the part built so far (the reader path, id,
			// tenant and domain), so "C:\r\index.html" becomes "C:/r/index.html". Values appended
			// later are left as they are.
			sbAddressUrl = sbAddressUrl.Replace("\\", "/");

			if (vm.LoginVM.Instance.UserInfo.Type != enums.UserType.ANONYMOUS)
			{
				sbAddressUrl.Append("&username=");
				sbAddressUrl.Append(vm.LoginVM.Instance.UserInfo.LoginID);
				sbAddressUrl.Append("&guid=");
				sbAddressUrl.Append(vm.LoginVM.Instance.UserInfo.GUID);
				sbAddressUrl.Append("&userType=");
				// UserTypeInJSON is uppercased, Base64-encoded, and stripped of '=' padding, so
				// "AB" encodes as "QUI=" and is sent as "QUI". Anonymous users instead get literal
				// null placeholders, with guid and userType in quotes.
				sbAddressUrl.Append(CommonUtil.Base64Encode(vm.LoginVM.Instance.UserTypeInJSON.ToString().ToUpper()).Replace("=", ""));
			}
			else
			{
				sbAddressUrl.Append("&username=null");
				sbAddressUrl.Append("&guid=\"null\"");
				sbAddressUrl.Append("&userType=\"null\"");
			}
			sbAddressUrl.Append("&isBackApp=true");
			sbAddressUrl.Append("&isReaderOfflineEnable=");
			sbAddressUrl.Append(config.Config.MReadOfflineEnabled.ToString().ToLower());
			sbAddressUrl.Append("&passKey=");
			sbAddressUrl.Append(_strKey);
			sbAddressUrl.Append("&productType=");
			sbAddressUrl.Append(_strType.Trim().ToLower());
			if (!string.IsNullOrEmpty(utils.CommonUtil._strExternalLinkInfo))
			{
				sbAddressUrl.Append("&externalLink=");			
				// Serializing a string produces a quoted JSON string, so abc is sent as "abc" with
				// the quotes.
				sbAddressUrl.Append(JsonConvert.SerializeObject(utils.CommonUtil._strExternalLinkInfo));
			}
			sbAddressUrl.Append("&compactVersion=");
			sbAddressUrl.Append(objAssembly.GetName().Version.ToString());
			sbAddressUrl.Append("&token=");
			sbAddressUrl.Append(vm.LoginVM.Instance.Token);
			if (strSessionID != "0")
			{
				sbAddressUrl.Append("&objectId=");
				sbAddressUrl.Append(strSessionID);
			}
			// themeUrl is added only if that stylesheet exists under ReaderThemePath followed by
			// the theme ID.
			if (File.Exists(config.Config.ReaderThemePath + _strReaderThemeID + "\\sapphire-0.3.9.css"))
			{
				sbAddressUrl.Append("&themeUrl=");
				sbAddressUrl.Append("file:///" + (config.Config.ReaderThemePath + _strReaderThemeID + "\\sapphire-0.3.9.css").Replace("\\", "/"));
			}
			sbAddressUrl.Append("&productAbsPath=");
			sbAddressUrl.Append("file:///");
			sbAddressUrl.Append(config.Config.ProductLocalFilePath.Replace("\\", "/"));

			OpenFileWithQueryString(sbAddressUrl.ToString(), null, false);
			// ObjectID is cleared after loading so the next launch does not reuse it.
			vm.ProductsViewModel.Instance.ObjectID = string.Empty;
		}

		/// <summary>
		/// Unblocks UI
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Determines to close product session on unblocking UI</param>
		private void UnblockUI(object sender, events.MReadBrowserEventArgs e)
		{
			try
			{
				// _bSynced is set just before the test, so the close happens exactly when the
				// event asks for it and the page has loaded; otherwise only the reader UI is
				// unblocked. Any exception is swallowed.
				_bSynced = true;
				if (e.CloseBrowser && _bLoaded && _bSynced)
				{
					CloseBrowserOnSyncComplete();
					// After closing, the MReadManager singleton's UnblockReaderUI runs, not this
					// instance's.
					vm.externalComponents.MReadManager.Instance.UnblockReaderUI();
				}
				else
				{
					UnblockReaderUI();
				}
			}
			catch { }
		}

		/// <summary>
		/// Sends "responseFunction" method, a call received from JS frontend
		/// </summary>
		/// <param name="sender"> Object of business class containing method and appropriate data to send</param>
		/// <param name="e"> ResponseFunction and values to send</param>
		private void InvokeReaderMethodWithProductResourceData(object sender, events.ProductResourceEventArgs e)
		{
			StringBuilder sbScriptToExecute = new StringBuilder();
			sbScriptToExecute.Append(e.ResponseFunction);
			sbScriptToExecute.Append("(");
			// Data is serialized to JSON, so a list gives fn([...]) with no trailing semicolon.
			sbScriptToExecute.Append(JsonConvert.SerializeObject(e.Data));
			sbScriptToExecute.Append(")");
			// Dispatcher.Invoke runs the script on the application's UI thread, whatever thread
			// raised the event. The caller waits until the script has run.
			System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
				{
					ExecuteScript(sbScriptToExecute.ToString());
				})
			);
		}

		#endregion

		#region ABSTRACT EVENT HANDLERS

		protected override void OnDocumentComplete(object sender, EventArgs e)
		{
			// The base handler receives nulls rather than the original arguments.
			base.OnDocumentComplete(null, null);
			// UnblockUI checks _bLoaded before it will close the browser.
			_bLoaded = true;
			UnblockReaderUI();
		}
		#endregion
	}
}
