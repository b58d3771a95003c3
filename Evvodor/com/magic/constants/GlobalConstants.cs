/*
 * Holds the program's shared string values as compile-time constants: lowercase file extensions,
 * MIME types, operating-system version labels, settings keys, status and event names, role names,
 * subject names and URL scheme prefixes. The class has no state and no methods, so each value is
 * read directly by its constant name. The comparisons that matter are on the literal text, not on
 * the constant names. Several values are substrings of others, and some keys are spelled
 * differently from their constant names.
 */
using System;

namespace evranex.com.magic.constants
{
    /// <summary>
    /// Being const, each value is copied into every assembly that uses it when that assembly is
    /// compiled. Changing a value here therefore needs every referencing assembly rebuilt, or it
    /// keeps the old text.
    /// </summary>
    public class GlobalConstants
    {
        
        //media
        public const string MOV = "mov";
        /// <summary>
        /// Extensions are stored lowercase and without a leading dot. Code that matches a file name
        /// against them must strip the dot and settle case first; for example ".MP4" only equals
        /// MP4 after both steps.
        /// </summary>
        public const string MP4 = "mp4";
        public const string MPEG = "mpeg";
        public const string JPG = "jpg";
        /// <summary>
        /// Both JPG and JPEG exist, so a check for JPEG images has to test both values to cover
        /// "photo.jpg" and "photo.jpeg".
        /// </summary>
        public const string JPEG = "jpeg";
        public const string PNG = "png";
        public const string BMP = "bmp";
        public const string MP3 = "mp3";
        public const string WAV = "wav";
        public const string ZIP = "zip";
        public const string PDF = "pdf";
        public const string DOC = "doc";
        /// <summary>
        /// "doc" is a prefix of "docx", and the same holds for XLS/XLSX, PPT/PPTX and HTM/HTML. A
        /// StartsWith or Contains test against the shorter value also accepts the longer one, so
        /// the longer value must be tested first.
        /// </summary>
        public const string DOCX = "docx";
        public const string XLS = "xls";
        public const string XLSX = "xlsx";
        public const string OGG = "ogg";
        public const string XML = "xml";
        public const string HTML = "html";
        public const string HTM = "htm";
        public const string PPT = "ppt";
        public const string PPTX = "pptx";
        public const string PPS = "pps";
        public const string TXT = "txt";
        public const string RTF = "rtf";
        public const string POT = "pot";
        public const string RTX = "rtx";
        public const string DOT = "dot";
        public const string DAT = "dat";

        //mime types
        //video 
        public const string MIME_TYPE_VIDEO_QUICK_TIME = "video/quicktime";
        /// <summary>
        /// The MP4 MIME value is "video/mp4v-es", not "video/mp4", so an exact comparison with the
        /// plain "video/mp4" type does not match it.
        /// </summary>
        public const string MIME_TYPE_VIDEO_MP4 = "video/mp4v-es";
        public const string MIME_TYPE_VIDEO_MPEG = "video/mpeg";
        //audio
        public const string MIME_TYPE_AUDIO_MPEG = "audio/mpeg";
        public const string MIME_TYPE_AUDIO_WAV = "audio/wav";
        //app
        public const string MIME_TYPE_XLS = "application/vnd.ms-excel";
        public const string MIME_TYPE_XLSX = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public const string MIME_TYPE_DOC = "application/msword";
        public const string MIME_TYPE_DOCX = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        public const string MIME_TYPE_PDF = "application/pdf";
        
        
        //windows versions
        public const string WIN_95 = "95";
        /// <summary>
        /// "98SE" begins with "98", so a prefix or Contains test against WIN_98 also matches
        /// WIN_98_SE unless WIN_98_SE is checked first.
        /// </summary>
        public const string WIN_98_SE = "98SE";
        public const string WIN_98 = "98";
        public const string WIN_ME = "Me";
        public const string WIN_NT_3_DOT_51 = "NT 3.51";
        public const string WIN_NT_4_Dot_0 = "NT 4.0";
        public const string WIN_NT_2000 = "2000";
        public const string WIN_XP = "XP";
        public const string WIN_VISTA = "Vista";
        public const string WIN_7 = "7";

        /// <summary>
        /// This key joins its words with underscores, unlike the run-together lowercase keys that
        /// follow, so it must be used exactly as written.
        /// </summary>
        public const string CLEVER_LOG_IN_VISIBILITY = "clever_log_in_visibility";

        public const string APP_UPGRADE_AVAILABLE = "app_upgrade_available";
        public const string ENGLISH_US_LANGUAGE_VISIBILITY = "englishuslanguagevisibility";
        public const string FRENCH_LANGUAGE_VISIBILITY = "frenchlanguagevisibility";
        public const string MULTI_LANGUGAE_VISIBILITY = "multilanguagevisibility";
        public const string PRODUCT_METADATA_CHUNK_SIZE = "productmetadatachunksize";
        public const string ASSESSMENT_BUTTON_VISIBILITY = "assessmentbuttonvisibility";
        public const string ASSIGNMENT_BUTTON_VISIBILITY = "assignmentbuttonvisibility";
        public const string POLL_VISIBILITY = "pollvisibility";
        public const string CONTENT_UPDATE_NOTIFICATION = "contentupdatenotification";
        public const string SYNC_PRODUCT_RESOURCES = "syncproductresources";
        public const string SYNC_PRODUCT_RESOURCES_TEACHER_SUBMISSION = "syncproductresourcesteachersubmission";
        /// <summary>
        /// The key text is only "showexternalresources", shorter than the constant's name. Lookups
        /// must go through the constant or the exact literal, never a string rebuilt from the name.
        /// </summary>
        public const string SHOW_EXTERNAL_RESOURCES_FILTER_BUTTON_VISIBILITY = "showexternalresources";
        public const string SHOW_FORGOT_PASSWORD = "showforgotpassword";
        public const string SHOW_REGISTER_NEW_USER = "showregisternewuser";
        public const string SHOW_SYNC = "showsync";
        public const string SHOW_PRODUCT_ORDER = "showproductorder";
        public const string SHOW_ABOUT_BOX = "showabout";
        public const string SHOW_PRIVACY_POLICY = "showprivacypolicy";
        public const string SERVER_URL = "serverurl";
        public const string STATIC_CONTENT_SERVER_URL = "staticcontentserverurl";
        public const string APP_ID = "appid";
        public const string CREATE_LOG = "createlog";
        public const string APP_NAME = "appname";
        public const string SUPPORT_MAIL = "supportmail";
        /// <summary>
        /// These keys end in the literal "visibilty". A key typed as "filtersvisibility" would not
        /// match one stored under this value.
        /// </summary>
        public const string FILTER_VISIBILITY = "filtersvisibilty";
        public const string SORTINGS_VISIBILITY = "sortingsvisibilty";
        public const string SETTINGS_VISIBILITY = "settingsvisibilty";
        public const string GRADE_FILTERS_VISIBILITY = "gradefiltersvisibilty";
        public const string SUBJECT_FILTERS_VISIBILITY = "subjectfiltersvisibilty";
        public const string PRODUCT_TYPE_FILTERS_VISIBILITY = "producttypefiltersvisibilty";
        public const string DOWNLOAD_FILTERS_VISIBILITY = "downloadfiltersvisibilty";
        public const string LEFT_VIEW_VISIBILITY = "leftviewvisibilty";
        public const string NOTIFICATIONS_VISIBILITY = "notificationsvisibilty";
        public const string LOG_IN_VIEW_VISIBILITY = "loginviewvisibilty";
        public const string READ_ONLY_MODE = "readonlymode";
        public const string SEARCH_VISIBILITY = "searchvisibilty";
        public const string GO_TO_ADMIN_VISIBILITY = "gotoadminvisibilty";
        public const string RECENT_SORT_VISIBILITY = "recentsortvisibilty";
        public const string TITLE_SORT_VISIBILITY = "titlesortvisibilty";
        public const string LEXILE_SORT_VISIBILITY = "lexilesortvisibilty";
        public const string INK_PAD_VISIBILITY = "inkpadvisibilty";
        public const string READER_OFF_LINE = "readeroffline";
        /// <summary>
        /// The value reads "analyticsdatacapture" even though the constant name differs, so the
        /// stored text is what gets compared.
        /// </summary>
        public const string ANALITICS_DATA_CAPTURE = "analyticsdatacapture";
        public const string LOCALE = "locale";
        public const string APPLICATION = "application";
        public const string LOG_IN = "login";
        public const string LOG_OUT = "logout";
        public const string DOWNLOAD = "download";
        /// <summary>
        /// "downloaded" is contained in "undownloaded", and "download" in "undownload". Contains or
        /// EndsWith tests must check the "un" forms first, or use exact equality.
        /// </summary>
        public const string DOWNLOADED = "downloaded";
        public const string UNDOWNLOAD = "undownload";
        public const string UNDOWNLOADED = "undownloaded";
        /// <summary>
        /// The value is "pendingdownload", which does not follow the spelling of the constant's
        /// name.
        /// </summary>
        public const string PENDING_DONWLOAD = "pendingdownload";
        public const string SUBMITTED = "submitted";
        public const string UNDEFINED = "undefined";
        /// <summary>
        /// These are lowercase, while bool.ToString() yields "True" and "False". A direct ==
        /// comparison with that output fails, whereas bool.Parse, which ignores case, accepts
        /// either form.
        /// </summary>
        public const string FALSE = "false";
        public const string TRUE = "true";

        public const string DRAFT = "draft";
        public const string ASSIGNMENT = "assignment";
        public const string ASSESSMENT = "assessment";
        public const string COLLABORATION = "collaboration";
        public const string INKPAD = "inkpad";
        public const string PRODUCT = "product";
        public const string PRODUCTS = "products";
        public const string TENANT = "tenant";

        /// <summary>
        /// Collaboration and comment events use underscores, while assignment, prompt, product and
        /// assessment events use hyphens. A name assembled in code must use the matching separator.
        /// </summary>
        public const string UPDATED_COLLABORATION = "updated_collaboration";
        public const string CREATED_COLLABORATION = "created_collaboration";
        public const string SHARE_COLLABORATION = "share_collaboration";
        public const string SHARED_COLLABORATION = "shared_collaboration";
        public const string DELETED_COLLABORATION = "deleted_collaboration";
        public const string ADDED_COMMENT = "added_comment";
        public const string UPDATED_COMMENT = "updated_comment";
        public const string DELETED_COMMENT = "deleted_comment";
        public const string EDIT_ASSIGNMENT = "edit-assignment";
        public const string CREATE_ASSIGNMENT = "create-assignment";
        public const string DELETE_ASSIGNMENT = "delete-assignment";
        public const string EVALUATE_ASSIGNMENT = "evaluate-assignment";
        public const string FEEDBACK_ASSIGNMENT = "feedback-assignment";
        public const string EVALUATE_PROMPT = "evaluate-prompt";
        public const string FEEDBACK_PROMPT = "feedback-prompt";
        public const string PRODUCT_ASSIGN = "product-assign";
        public const string PRODUCT_UNASSIGN = "product-unassign";
        public const string FEEDBACK_ASSESSMENT = "feedback-assessment";
        public const string EVALUATE_ASSESSMENT = "evaluate-assessment";
        public const string ASSIGN_ASSESSMENT = "assign-assessment";
        public const string DELETE_ASSESSMENT = "delete-assessment";

        public const string POST_REJECT = "post-reject";
        public const string POST_DELETE = "post-delete";

        public const string QUESTION = "question";
        public const string DELETE = "delete";
        public const string UPDATE = "update";
        
        public const string ASSIGNMENT_QUESTION = "assignmentquestion";
        
        public const string CLASS = "class";
        public const string GROUP = "group";
        public const string POST = "post";
        public const string GENERAL = "general";
        public const string CLASSES = "classes";

        //Roles
        public const string LEARNER_VIEW = "SCREEN_ONE";
        public const string TEACHER_VIEW = "SCREEN_TWO";
        public const string SUP_ADMIN_VIEW = "SCREEN_THREE";

        /// <summary>
        /// Role values are uppercase with underscores. Since == on strings is ordinal and
        /// case-sensitive, "teacher" does not equal TEACHER.
        /// </summary>
        public const string TEACHER = "TEACHER";
        public const string IND_TEACHER = "IND_TEACHER";
        public const string IND_USER = "IND_USER";
        public const string LEARNER = "LEARNER";
        public const string IND_LEARNER = "IND_LEARNER";
        public const string SCHOOL_ADMIN = "SCHOOL_ADMIN";
        public const string SUP_ADMIN = "SUP_ADMIN";
        public const string SUP_PUBLISHER = "SUP_PUBLISHER";
        public const string ECOM_USER = "ECOM_USER";
        public const string CONTENT_AUTHOR = "CONTENT_AUTHOR";
        public const string CUSTOMER_CARE = "CUSTOMER_CARE";
        public const string REPORT_VIEWER = "REPORT_VIEWER";
        public const string PUBLISHER = "PUBLISHER";
        public const string MAGIC_SUPER_ADMIN = "MAGIC_SUPER_ADMIN";


        /// <summary>
        /// NO and YES are uppercase, unlike the lowercase TRUE and FALSE above, so the two pairs
        /// cannot be used in place of each other.
        /// </summary>
        public const string NO = "NO";
        public const string YES = "YES";

        /// <summary>
        /// "zipped" is contained in both "unzipped" and "unzipping", so substring tests must check
        /// the longer states first.
        /// </summary>
        public const string ZIPPED = "zipped";
        public const string UNZIPPED = "unzipped";
        public const string UNZIPPING = "unzipping";
        
        public const string EXT_RESOURCE = "ext_resource";
        public const string EBOOK = "ebook";
        public const string BOOKS = "books";
        public const string AUDIO = "audio";
        public const string VIDEO = "video";

        public const string GAME = "game";
        public const string SIMULATION = "simulation";
        public const string SCORM = "scorm";

        public const string PLAY = "play";
        public const string REPLAY = "replay";
        public const string PAUSE = "pause";
        public const string STOP = "stop";
        public const string RESET = "reset";
        public const string END = "end";
        public const string STOP_CURRENT = "stopcurrent";
        public const string RECORD = "record";
        
        /// <summary>
        /// These values contain capitals and spaces, so they are compared as whole display strings,
        /// not as run-together keys.
        /// </summary>
        public const string VLC_MEDIA_PLAYER = "VLC Media Player";

        public const string WEB_LINK = "Web Link";

        public const string WEB_RESOURCE = "Web Resource";
        
        /// <summary>
        /// Subject names are lowercase and may contain spaces. Mathematics has four separate
        /// spellings, so recognising the subject means testing all four values.
        /// </summary>
        public const string LANGUAGE_ARTS = "language arts";
        public const string SCIENCE = "science";
        public const string GENERAL_KNOWNLEDGE = "general knowledge";
        public const string SOCIAL_STUDIES = "social studies";
        public const string MATH = "math";
        public const string MATHS = "maths";
        public const string MATHEMATIC = "mathematic";
        public const string MATHEMATICS = "mathematics";
        /// <summary>
        /// This value contains "&amp;", which must be escaped when it is placed in XML, HTML or a
        /// URL query.
        /// </summary>
        public const string HEALT_N_SPORTS = "health & sports";

        /// <summary>
        /// EN_US is "en-US" but FR_FR is "fr-fr". CultureInfo name lookup ignores case, but a plain
        /// string comparison between such codes does not.
        /// </summary>
        public const String EN_US = "en-US";
        public const String FR_FR = "fr-fr";

        /// <summary>
        /// These are run-together language names, separate from the culture codes above, so
        /// "englishus" never equals EN_US.
        /// </summary>
        public const String ENGLISH_US = "englishus";
        public const String French = "french";

        public const string HTTP = "http://";
        public const string HTTPS = "https://";
        public const string FILE = "file:///";
        public const string COD = "COD";

        public const String ETHERNET = "ethernet";
    }



}
