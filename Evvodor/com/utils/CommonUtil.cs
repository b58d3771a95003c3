/*
 * Gathers static helpers shared across the application: message boxes marshalled onto the UI
 * dispatcher, bindings with type-based fallback values, colour and MIME conversion, file naming,
 * resource image loading and MD5 fingerprints. It also holds process-wide static fields that other
 * code reads and writes, including the UI thread id that IsMainThread compares against. Most
 * helpers stand alone. The ShowMessage overloads chain into one another, and both binding builders
 * share GetTargetValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using evranex.com.magic.config;
using evranex.com.magic.enums;

namespace evranex.com.utils
{
    public class CommonUtil
    {
        public static Boolean DesignMode;
        /// <summary>
        /// Stays 0 until other code assigns it. IsMainThread depends on it being set from the UI
        /// thread.
        /// </summary>
        public static int mainThreadId;
        /// <summary>
        /// Mutable process-wide state. Within this class these fields are only given their initial
        /// values, so their contents come from other callers.
        /// </summary>
        public static bool _bPersistentLogIn = false;
        public static bool _bSavePersistentLogInInfo = false;
        public static string _strUserDetails = string.Empty;
        public static string _strProducts = string.Empty;
        public static string _strPollData = string.Empty;
        public static string _strAssignmentsData = string.Empty;
        public static string _strNotificationsResponse = string.Empty;
        public static string _strAssessmentAssignmentCountResponse = string.Empty;
        public static string _strExternalLinkInfo = string.Empty;
        public static string _strCleverResponseData = string.Empty;
        public static Boolean IsMainThread
        {
            get
            {
                if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true both when it creates the directory and when it already exists. If creation
        /// fails, the exception from Directory.CreateDirectory propagates instead of a false
        /// result.
        /// </summary>
        public static bool createDirectory(string Path)
        {
            Boolean bSuccess = false;
            DirectoryInfo objDirectoryInfo = new DirectoryInfo(Path);
            

            if (!Directory.Exists(Path))
            {
                Directory.CreateDirectory(Path);
                bSuccess = true;
            }
            else if (Directory.Exists(Path))
            {
                bSuccess = true;
            }
           
            return bSuccess;
        }

        /// <summary>
        /// Each overload fills the missing callbacks with null and passes down to the five-argument
        /// version, which performs the dispatcher hop and uses MainWindow as owner.
        /// </summary>
        public static void ShowMessage(string strMessage)
        {
            ShowMessage(strMessage, MessageBoxButton.OK, null);
        }

        public static void ShowMessage(string strMessage, MessageBoxButton ButtonsType, Delegate OkYes)
        {
            ShowMessage(strMessage, ButtonsType, OkYes, null);
        }
        
        public static void ShowMessage(string strMessage, MessageBoxButton ButtonsType, Delegate OkYes, Delegate No)
        {
            ShowMessage(strMessage, ButtonsType, OkYes, No, null);
        }

        public static void ShowMessage(string strMessage, MessageBoxButton ButtonsType, Delegate OkYes, Delegate No, Delegate Cancel)
        {
            // Invoke blocks the caller until the box closes and any callback has run, so a worker
            // thread calling this waits for the user's answer.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => {
                ShowMessage(Application.Current.MainWindow, strMessage, ButtonsType, OkYes, No, Cancel);
            }));

        }
        
        /// <summary>
        /// Shows a modal box captioned with Config.ApplicationName and routes the result. OK and
        /// Yes run OkYes, No runs No, and None or Cancel runs Cancel. Callbacks get no arguments,
        /// so each delegate must take no parameters. An exception inside one reaches the caller
        /// wrapped in a TargetInvocationException.
        /// </summary>
        public static void ShowMessage(Window objWindow, string strMessage, MessageBoxButton ButtonsType, Delegate OkYes, Delegate No, Delegate Cancel)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => 
            {
                MessageBoxResult objResult = MessageBox.Show(objWindow, strMessage, Config.ApplicationName, ButtonsType);

                switch (objResult)
                {
                    case MessageBoxResult.OK:
                    case MessageBoxResult.Yes:
                        if (OkYes != null)
                        {
                            OkYes.DynamicInvoke((object[])null);
                        }
                        break;

                    case MessageBoxResult.No:
                        if (No != null)
                        {
                            No.DynamicInvoke((object[])null);
                        }
                        break;

                    case MessageBoxResult.None:
                    case MessageBoxResult.Cancel:
                        if (Cancel != null)
                        {
                            Cancel.DynamicInvoke((object[])null);
                        }
                        break;
                }
            }));
        }

        /// <summary>
        /// Local time with milliseconds. In a custom format, '/' is the current culture's date
        /// separator, so some cultures print a different character there.
        /// </summary>
        public static String GetCurrentDateTime()
        {
            string strFormat = "yyyy/MM/dd HH:mm:ss.fff";
            return DateTime.Now.ToString(strFormat);
        }

        /// <summary>
        /// Expects RRGGBB hex, with or without a leading '#'. Example: "#FF8000" becomes "FF8000",
        /// which splits into FF, 80 and 00 and gives RGB 255, 128, 0. Only six digits are read and
        /// FromRgb always sets alpha to 255. Fewer than six characters throw from Substring.
        /// </summary>
        public static SolidColorBrush ConvertColorToBrush(String strColor)
        {
            if (strColor.Contains('#'))
            {
                strColor = strColor.Substring(1);
            }
            String R = strColor.Substring(0, 2);
            String G = strColor.Substring(2, 2);
            String B = strColor.Substring(4, 2);

            return new SolidColorBrush(Color.FromRgb(Convert.ToByte(R, 16), Convert.ToByte(G, 16), Convert.ToByte(B, 16)));
        }

        /// <summary>
        /// The extension is the text after the last dot, compared in lower case. A name without a
        /// dot is treated as its own extension. Example: "Clip.MP4" gives "mp4" and then
        /// "video/mp4v-es". Unlisted extensions return null, and callers must handle that.
        /// </summary>
        public static string GetMimeType(string strFilePath)
        {
            String[] strSplitFilePath = strFilePath.Split('.');
            String strFileExtenstion = strSplitFilePath[strSplitFilePath.Length - 1];
            
            switch (strFileExtenstion.ToLower())
            {
                case "mov":
                    return "video/quicktime";
                case "mp4":
                    return "video/mp4v-es";
                case "mpeg":
                    return "video/mpeg";
                case "jpg":
                case "jpeg":
                case "png":
                case "bmp":
                    // Image types reuse the extension, so "photo.JPG" yields "image/jpg".
                    return "image/" + strFileExtenstion.ToLower();
                case "mp3":
                    return "audio/mpeg";
                case "wav":
                    return "audio/wav";
                case "pdf":
                    return "application/pdf";
                case "doc":
                    return "application/msword";
                case "docx":
                    return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case "xls":
                    return "application/vnd.ms-excel";
                case "xlsx":
                    return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                default:
                    return null;
            }
        }

        public static Binding GetBinding(string Property, Object Source, PropertyType Type)
        {
            return GetBinding(Property, null, Source, Type);
        }

        /// <summary>
        /// The binding reads Property from Source, optionally through objConverter. Whenever the
        /// bound value is null, it shows the default for the type from GetTargetValue.
        /// </summary>
        public static Binding GetBinding(string Property, IValueConverter objConverter, Object Source, PropertyType Type)
        {
            Binding objBinding = new Binding(Property);   //here model name is use to set path
            objBinding.Source = Source;

            if (objConverter != null)
            {
                objBinding.Converter = objConverter;
            }
            objBinding.TargetNullValue = GetTargetValue(Type);
            return objBinding;
        }

        /// <summary>
        /// Builds one child binding per list entry, all reading the same Source and added in list
        /// order. The multi-value converter receives values in that order. A null list, a null
        /// source or a blank property name throws ArgumentException. A null key throws from Trim
        /// before that check runs.
        /// </summary>
        public static MultiBinding GetMultiBinding(List<KeyValuePair<string, IValueConverter>> PropertiesList, IMultiValueConverter objMultiValueConverter, Object Source, PropertyType Type)
        {
            if (PropertiesList == null)
            {
                throw new System.ArgumentException();
            }

            if (Source == null)
            {
                throw new System.ArgumentException("Value for binding source is null");
            }

            List<BindingBase> objBindingList = new List<BindingBase>();
            MultiBinding objMultiBinding = new MultiBinding();
            foreach (KeyValuePair<string, IValueConverter> objState in PropertiesList)
            {
                if (string.IsNullOrEmpty(objState.Key.Trim()))
                {
                    throw new System.ArgumentException("Value for binding property is null or empty");
                }

                Binding objBinding = new Binding(objState.Key);
                objBinding.Source = Source;
                if (objState.Value != null)
                {
                    objBinding.Converter = objState.Value;
                }
                objMultiBinding.Bindings.Add(objBinding);
            }

            if (objMultiValueConverter != null)
            {
                objMultiBinding.Converter = objMultiValueConverter;
            }

            objMultiBinding.TargetNullValue = GetTargetValue(Type);
            return objMultiBinding;
        }

        /// <summary>
        /// Maps the declared type to the value a binding shows in place of null: an empty string,
        /// 0, false, Visibility.Hidden (hidden but still taking layout space) or 0.0. Any other
        /// type gets null.
        /// </summary>
        private static Object GetTargetValue(PropertyType Type)
        {
            switch (Type)
            {
                case PropertyType.STRING:
                    return string.Empty;

                case PropertyType.INT:
                    return 0;

                case PropertyType.BOOL:
                    return false;

                case PropertyType.VISIBILITY:
                    return Visibility.Hidden;

                case PropertyType.DOUBLE:
                    return 0.0;

                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Returns a short name without the word Windows, or an empty string for unlisted platforms
        /// and versions. On NT, major 6 with minor 0 gives "Vista" and every other minor gives "7".
        /// Major 10 falls to default and returns "".
        /// </summary>
        public static string GetWindowsName()
        {
            OperatingSystem OS = Environment.OSVersion;
            Version objVersion = OS.Version;
            string operatingSystem = "";
            if (OS.Platform == PlatformID.Win32Windows)
            {
                switch (objVersion.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        if (objVersion.Revision.ToString() == "2222A")
                            operatingSystem = "98SE";
                        else
                            operatingSystem = "98";
                        break;
                    case 90:
                        operatingSystem = "Me";
                        break;
                    default:
                        break;
                }
            }
            else
                if (OS.Platform == PlatformID.Win32NT)
                {
                    switch (objVersion.Major)
                    {
                        case 3:
                            operatingSystem = "NT 3.51";
                            break;
                        case 4:
                            operatingSystem = "NT 4.0";
                            break;
                        case 5:
                            if (objVersion.Minor == 0)
                                operatingSystem = "2000";
                            else
                                operatingSystem = "XP";
                            break;
                        case 6:
                            if (objVersion.Minor == 0)
                                operatingSystem = "Vista";
                            else
                                operatingSystem = "7";
                            break;
                        default:
                            break;
                    }
                }
            return operatingSystem;
        }

        /// <summary>
        /// Produces ID_User_MMddyy_HHmmss followed by strExtention, which must include its own dot.
        /// For example, ID "7", user "guest" and ".xml" give a name shaped like
        /// 7_guest_MMddyy_HHmmss.xml. Two calls with the same inputs in the same second return the
        /// same name.
        /// </summary>
        public static string CreateFileName(string strID, string strUserName, string strExtention)
        {
            string strFileName = string.Empty;

            DateTime currentDateTime = DateTime.Now;
            // The colons are quoted literals, so they stay ':' in every culture and the split on
            // ':' below finds three parts.
            string strCurrentDateTimeValue = currentDateTime.ToString("MM-dd-yy HH':'mm':'ss");
            String[] objDate_Time = strCurrentDateTimeValue.Split(' ');
            String[] objDate_DateValues = objDate_Time[0].Split('-');
            String[] objDate_TimeValues = objDate_Time[1].Split(':');


            strFileName = strID + "_" + strUserName + "_" + objDate_DateValues[0] + objDate_DateValues[1] + objDate_DateValues[2] + "_" + objDate_TimeValues[0] + objDate_TimeValues[1] + objDate_TimeValues[2] + strExtention;


            return strFileName;
        }

        /// <summary>
        /// Keeps only the input's file name and places it under Config.EvraNexContent, creating
        /// that folder as hidden if it is missing. The file itself is not copied, and same-named
        /// inputs from different folders map to one path.
        /// </summary>
        public static string GetTempFilePath(string strInputFilePath)
        {
            FileInfo objFileInfo = new FileInfo(strInputFilePath);

            String strOutputFilename = Config.EvraNexContent + "\\" + objFileInfo.Name;

            objFileInfo = new FileInfo(strOutputFilename);

            if (!Directory.Exists(objFileInfo.Directory.FullName))
            {
                DirectoryInfo objDirInfo = Directory.CreateDirectory(objFileInfo.Directory.FullName);
                objDirInfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }

            return strOutputFilename;
        }

        public static String ConcatenateString(String strMain, String strSub)
        {
            return strMain + strSub;
        }

        /// <summary>
        /// Freeze makes the loaded image read-only, so threads other than the creating one can use
        /// it.
        /// </summary>
        public static BitmapImage GetImage(String strPath)
        {
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            img.StreamSource = GetImageStreamFromAppResources(strPath);
            img.EndInit();
            img.Freeze();
            return img;
        }

        public static Stream GetImageStreamFromAppResources(String strPath)
        {
            System.Windows.Resources.StreamResourceInfo objStreamResourceInfo = Application.GetResourceStream(new Uri(strPath, UriKind.RelativeOrAbsolute));

            return objStreamResourceInfo.Stream;
        }

        /// <summary>
        /// Returns the UTF-8 bytes in Base64 form; for example, "abc" becomes "YWJj".
        /// </summary>
        public static string Base64Encode(string strPlainText)
        {
            byte[] encData_byte = System.Text.Encoding.UTF8.GetBytes(strPlainText);
            return Convert.ToBase64String(encData_byte);
        }

        /// <summary>
        /// True only when the Uri constructor accepts the string as an absolute URI. Relative text
        /// and null both reach the catch and give false. A local path such as C:\data is accepted
        /// as a file URI.
        /// </summary>
        public static Boolean IsValidUrl(string strUrl)
        {
            try
            {
                Uri uri = new Uri(strUrl);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Files are sorted by full path. For each file, its lower-cased relative path and then its
        /// bytes go into one running MD5, and the last file's contents close the hash. The result
        /// is 32 lowercase hex digits. It changes when a file is added, removed, moved or edited,
        /// but not when only the case of a name changes.
        /// </summary>
        public static string CalculateMd5ForFolder(string path)
        {
            // include nested folders
            var files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories)
                                 .OrderBy(p => p).ToList();

            MD5 md5 = MD5.Create();
            for (int i = 0; i < files.Count; i++)
            {
                string file = files[i];

                // hash path
                string relativePath = file.Substring(path.Length + 1);
                byte[] pathBytes = Encoding.UTF8.GetBytes(relativePath.ToLower());
                md5.TransformBlock(pathBytes, 0, pathBytes.Length, pathBytes, 0);

                // hash contents
                byte[] contentBytes = File.ReadAllBytes(file);
                if (i == files.Count - 1)
                    md5.TransformFinalBlock(contentBytes, 0, contentBytes.Length);
                else
                    md5.TransformBlock(contentBytes, 0, contentBytes.Length, contentBytes, 0);
            }
            // An empty tree never reaches TransformFinalBlock inside the loop, so the hash is
            // closed here to make Hash readable. The result is then the MD5 of no bytes.
            if (files.Count == 0)
                md5.TransformFinalBlock(new byte[0], 0, 0);

            return BitConverter.ToString(md5.Hash).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Substring(path.Length) is always empty, so the path step adds no bytes and the result is
        /// the lowercase hex MD5 of the file contents alone. Unlike the folder hash, renaming or
        /// moving the file leaves this value unchanged.
        /// </summary>
        public static string CalculateMd5OfFile(string path)
        {
            MD5 md5 = MD5.Create();
            string relativePath = path.Substring(path.Length);
            byte[] pathBytes = Encoding.UTF8.GetBytes(relativePath.ToLower());
            md5.TransformBlock(pathBytes, 0, pathBytes.Length, pathBytes, 0);

            byte[] contentBytes = File.ReadAllBytes(path);
            md5.TransformFinalBlock(contentBytes, 0, contentBytes.Length);
            return BitConverter.ToString(md5.Hash).Replace("-", "").ToLower();
        }
    }
}
