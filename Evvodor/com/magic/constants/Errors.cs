/*
 * Maps the numeric error codes declared here to user-facing text from the app's resources, with
 * the wording chosen by user type. The two-argument GetMessage forwards with an empty prefix, and
 * the three-argument form puts the caller's error-code string in front of the chosen resource
 * text. For several codes, non-learners get text in which the {{supportmail}} placeholder is
 * replaced by Config.SupportEmail, while learners get a different resource string used as is. A
 * code with no matching case yields an empty string.
 */
using System;
using evranex.com.magic.config;
using evranex.com.magic.enums;

namespace evranex.com.magic.constants
{
    public class Errors
    {
        /// <summary>
        /// Values run from 1 to 30 with no repeats, and GetMessage's switch labels must be distinct
        /// constants, so a new code needs an unused number.
        /// </summary>
        public const int INVALID_USERNAME_PASSWORD = 1;
        /// <summary>
        /// GetMessage has no case for this code, so it returns an empty string for it; the same is
        /// true of DOWNLOAD_PAUSED, READER_UPDATE_REQUIRED and several others.
        /// </summary>
        public const int SOME_PRODUCTS_AVAILABLE = 2;
        public const int INTERNET_UNAVAILABLE = 3;
        public const int PRODUCT_ACTIVATION_EXHAUSTED = 4;
        public const int DOWNLOAD_PAUSED = 5;
        public const int READER_UPDATE_REQUIRED = 6;
        public const int SOME_ERROR_OCCURRED = 7;
        public const int ARCHIVING_BOOKS = 8;
        public const int ENTER_USERNAME = 9;
        public const int ENTER_PASSWORD = 10;
        public const int ENTER_USERNAME_AND_PASSWORD = 11;
        public const int ERROR_500 = 12;
        public const int LOW_DISK_SPACE = 13;
        public const int INACTIVE_ACCESS_CODE = 14;
        public const int INVALID_USER = 15;
        public const int ACTIVATIONS_EXHAUSTED = 16;
        public const int APPLICATION_ERROR = 17;
        public const int UNKNOWN_SERVER_ERROR = 18;
        public const int ERROR_WHILE_DOWNLOADING = 19;
        public const int REDOWNLOAD_BOOK = 20;
        public const int ARCHIVED_BOOKS = 21;
        public const int ASSIGNMENTS_WITH_UNSYNCHED_CONTENT = 22;
        /// <summary>
        /// It is numbered 30 although it is declared before 23; only the values matter here, not
        /// the order of declaration.
        /// </summary>
        public const int MAX_SIMULTANEOUS_DOWNLOADS = 30;
        public const int NO_ACCESS_CODE_ASSIGNED = 23;
        public const int COPPA_ACTIVATION_APPROVAL = 24;
        public const int INACTIVE_LICENSE_ERROR = 25;
        public const int INVALID_DEVICE_APP_CODE_FOR_TENANT_ERROR = 26;
        public const int LEARNER_PRODUCT_EMPTY = 27;

        public const int LICENSE_DEACTIVATED_ON_DEVICE = 28;
        public const int SESSION_EXPIRED = 29;
        
        /// <summary>
        /// For example, GetMessage(Errors.ERROR_500, UserType.TEACHER) returns the ERROR_500_OTHERS
        /// text with the support address filled in and nothing in front of it.
        /// </summary>
        public static  string GetMessage(int iError,UserType objType)
        {
            return GetMessage(iError,string.Empty, objType);
        }

        /// <summary>
        /// strErrorCode is joined directly to the message with no separator, so callers supply any
        /// spacing; a null prefix concatenates as empty in C#.
        /// </summary>
        public static string GetMessage(int iError, string strErrorCode, UserType objType)
        {
            // This stays empty when no case matches, so an unhandled code gives callers an empty
            // string rather than an exception.
            string strMessage = string.Empty;
            switch (iError)
            {
                case Errors.INVALID_USERNAME_PASSWORD:
                    strMessage = strErrorCode + Properties.Resources.INVALID_USERNAME_PASSWORD; 
                    break;
                case Errors.INTERNET_UNAVAILABLE:
                    strMessage = strErrorCode + Properties.Resources.INTERNET_UNAVAILABLE;

                    break;
                case Errors.PRODUCT_ACTIVATION_EXHAUSTED:
                {
                    // Only LEARNER gets the learner wording; every other role, ANONYMOUS included,
                    // gets LICENSES_EXHAUSTED.
                    if (objType == UserType.LEARNER)
                    {
                        strMessage = strErrorCode + Properties.Resources.LICENSES_EXHAUSTED_LEARNER;
                    }
                    else
                    {
                        strMessage = strErrorCode + Properties.Resources.LICENSES_EXHAUSTED; 
                    }
                    
                        break;
                    }
                 case Errors.NO_ACCESS_CODE_ASSIGNED:
                    {
                        // The choice has three branches: LEARNER, then TEACHER, then every
                        // remaining role (publisher, author, school admin, anonymous), which gets
                        // the admin wording.
                        if (objType == UserType.LEARNER)
                        {
                            strMessage = strErrorCode + Properties.Resources.NO_ACCESS_CODE_ASSIGNED_LEARNER;
                        }
                        else if (objType == UserType.TEACHER)
                        {
                            strMessage = strErrorCode + Properties.Resources.NO_ACCESS_CODE_ASSIGNED;
                        }
                        else
                        {
                            strMessage = strErrorCode + Properties.Resources.NO_ACCESS_CODE_ASSIGNED_ADMIN;
                        }
                        break;
                    }
                // Both codes share the same texts, so changing one message changes it for both
                // codes.
                case Errors.SOME_ERROR_OCCURRED:
                case Errors.UNKNOWN_SERVER_ERROR:
                    {
                        if (objType == UserType.LEARNER)
                        {
                            strMessage = strErrorCode + Properties.Resources.UNEXPECTED_ERROR_LEARNER;
                        }
                        else
                        {
                            // Replace substitutes every occurrence of the placeholder; if the
                            // resource text lacks it, the text comes back unchanged.
                            strMessage = strErrorCode + Properties.Resources.UNEXPECTED_ERROR_OTHERS.Replace("{{supportmail}}", Config.SupportEmail);
                        }
                        break;
                    }
                case Errors.ERROR_500:
                    {
                        if (objType == UserType.LEARNER)
                        {
                            strMessage = strErrorCode + Properties.Resources.ERROR_500_LEARNER;
                        }
                        else
                        {
                            strMessage = strErrorCode + Properties.Resources.ERROR_500_OTHERS.Replace("{{supportmail}}", Config.SupportEmail);
                        }
                        break;
                    }
                // APPLICATION_ERROR uses the ERROR_405 resource strings.
                case Errors.APPLICATION_ERROR:
                    {
                        if (objType == UserType.LEARNER)
                        {
                            strMessage = strErrorCode + Properties.Resources.ERROR_405_LEARNER;
                        }
                        else
                        {
                            strMessage = strErrorCode +Properties.Resources.ERROR_405_OTHERS.Replace("{{supportmail}}", Config.SupportEmail);
                        }
                        break;
                    }
                // A download error and a redownload request show the same
                // NO_INFO_RECEIVED_FROM_SERVER text.
                case Errors.ERROR_WHILE_DOWNLOADING:
                case Errors.REDOWNLOAD_BOOK:
                    {
                        if (objType == UserType.LEARNER)
                        {
                            strMessage = strErrorCode + Properties.Resources.NO_INFO_RECEIVED_FROM_SERVER_LEARNER;
                        }
                        else
                        {
                            strMessage = strErrorCode + Properties.Resources.NO_INFO_RECEIVED_FROM_SERVER_OTHERS.Replace("{{supportmail}}", Config.SupportEmail);
                        }
                        break;
                    }
                    // An error pop-up when a COPPA learner tries to activate or use perpetual books in the shelf
                case Errors.COPPA_ACTIVATION_APPROVAL:
                    {
                        strMessage = strErrorCode + Properties.Resources.COPPA_ERROR;

                        break;
                    }
                // LMS error handling: the 418 error
                case Errors.LICENSE_DEACTIVATED_ON_DEVICE:
                    {
                        strMessage = strErrorCode + Properties.Resources.LICENSE_DEACTIVATED_ON_DEVICE_MSG;

                        break;
                    }
                case Errors.SESSION_EXPIRED:
                    {
                        strMessage = strErrorCode + Properties.Resources.SESSION_EXPIRED_MSG;

                        break;
                    }
                case Errors.INACTIVE_LICENSE_ERROR:
                    {
                        strMessage = strErrorCode + Properties.Resources.INACTIVE_LICENSE_ERROR_TEXT;

                        break;
                    }
                case Errors.INVALID_DEVICE_APP_CODE_FOR_TENANT_ERROR:
                    {
                        strMessage = strErrorCode + Properties.Resources.INVALID_DEVICE_APP_CODE_FOR_TENANT_ERROR_TEXT;

                        break;
                    }
                // The login error of a PSVC learner who is not in the active state
                case Errors.LEARNER_PRODUCT_EMPTY:
                    {
                            strMessage = strErrorCode + Properties.Resources.LEARNER_PRODUCT_EMPTY_ERROR_TEXT;

                        break;
                    }

            }
            return strMessage;
        }
    }
}
