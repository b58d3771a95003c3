using System;
using RusticiSoftware.TinCanAPILibrary.Model;

namespace evranex.com.magic.vm.Analytics
{
    /// <summary>
    /// The verbs of the statements this program sends. Each verb is one shared instance, so
    /// callers may compare verbs by reference (StatementGenerator does for login and logout).
    /// </summary>
    public static class Verbs
    {
        #region Private members
        private const string ADL_VERBS_NAMESPACE = "http://adlnet.gov/expapi/verbs/";
        private const string ANALYTICS_VERBS_NAMESPACE = "http://www.calvivik.com/mAnalytics/verbs/";
        private const string LANGUAGE = "en-US";
        #endregion Private members

        #region Public members
        // A product was opened
        public static readonly StatementVerb Attempted = new StatementVerb(new Uri(ADL_VERBS_NAMESPACE + "attempted"), LANGUAGE, "attempted");

        // Time spent on a video
        public static readonly StatementVerb Watched = new StatementVerb(new Uri(ANALYTICS_VERBS_NAMESPACE + "watched"), LANGUAGE, "watched");

        // The user logged in or out of the application
        public static readonly StatementVerb Login = new StatementVerb(new Uri(ANALYTICS_VERBS_NAMESPACE + "login"), LANGUAGE, "login");
        public static readonly StatementVerb Logout = new StatementVerb(new Uri(ANALYTICS_VERBS_NAMESPACE + "logout"), LANGUAGE, "logout");

        // Time spent on a product that is read or viewed (StatementGenerator makes it Watched for a video)
        public static readonly StatementVerb Read = new StatementVerb(new Uri(ANALYTICS_VERBS_NAMESPACE + "read"), LANGUAGE, "read");

        // Time spent on an audio
        public static readonly StatementVerb Heard = new StatementVerb(new Uri(ANALYTICS_VERBS_NAMESPACE + "heard"), LANGUAGE, "heard");

        // A product opened in the internal browser
        public static readonly StatementVerb Played = new StatementVerb(new Uri(ANALYTICS_VERBS_NAMESPACE + "played"), LANGUAGE, "played");
        #endregion Public members
    }
}
