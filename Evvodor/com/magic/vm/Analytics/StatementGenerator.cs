using System;
using System.Collections.Generic;
using RusticiSoftware.TinCanAPILibrary.Model;
using Newtonsoft.Json;
using evranex.com.magic.config;
using evranex.com.magic.vm;
using evranex.com.magic.enums;
using RusticiSoftware.TinCanAPILibrary;

namespace evranex.com.magic.vm.Analytics
{
    public class StatementGenerator
    {
        #region Private members
        private const string ANALYTICS_NAMESPACE = "http://www.calvivik.com/mAnalytics";

        private ProductType _objType;
        private Actor _objActor;
        private Context _objContext;
        #endregion Private members

        #region Constructor
        /// <summary>
        /// Statement Generator Constructor
        /// </summary>
        public StatementGenerator(string strUserName, string strLoginUserURL, string strTenant)
        {
            CreateActor(strUserName, strLoginUserURL, strTenant);
        }

        public StatementGenerator(string strUserName, string strLoginUserURL, string strTenant, ProductType objType)
        {
            _objType = objType;
            CreateActor(strUserName, strLoginUserURL, strTenant);
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Create JSON Object for "Attempted" Statement
        /// </summary>
        public string CreateAttemptedJSON(string strProductID, string strProductTitle)
        {

            if (String.IsNullOrEmpty(strProductID) ||
                String.IsNullOrEmpty(strProductTitle))
            { throw new ArgumentException("Provided argument(s) are invalid"); }

            Activity objActivity = CreateProductActivity(strProductID, strProductTitle);
            CreateContext(strProductID);
            Statement objStatement = GenerateStatement(Verbs.Attempted, objActivity);

            return CreateReturnString(objStatement);
        }

        /// <summary>
        /// Create JSON Object for "Spent Time" Statement
        /// </summary>
        public string CreateTimeSpentJSON(string strProductID, string strProductTitle, string strTimeSpent, StatementVerb objVerb)
        {

            if (String.IsNullOrEmpty(strProductID) ||
                String.IsNullOrEmpty(strProductTitle) ||
                String.IsNullOrEmpty(strTimeSpent) ||
                objVerb == null)
            { throw new ArgumentException("Provided argument(s) are invalid"); }


            Activity objActivity = CreateProductActivity(strProductID, strProductTitle, strTimeSpent);
            CreateContext(strProductID);
            //if type is video the verb should be watch
            if (ProductsViewModel.GetProductType(_objType).ToUpper().Equals(ProductType.VIDEO.ToString().ToUpper()))
            {
                objVerb = Verbs.Watched;
            }
            Statement objStatement = GenerateStatement(objVerb, objActivity);

            return CreateReturnString(objStatement);
        }
        
        public string CreateLogInOutStatement(string strActivityID, string strActivityName,StatementVerb objVerb, string strLogInOut)
        {
            if (String.IsNullOrEmpty(strActivityID) ||
                String.IsNullOrEmpty(strActivityName) ||
                objVerb == null )
            { throw new ArgumentException("Provided argument cannot have a null value."); }

            if(objVerb != Verbs.Login && objVerb != Verbs.Logout)
            { throw new ArgumentException("Incorrect Verb. Verb must either be for login or logout"); }
            Activity objActivity = CreateActivity(strActivityID, strActivityName, LoginVM.Instance.UserInfo.Type.ToString().ToLower(), strLogInOut);
            CreateContext(strActivityID, LoginVM.Instance.UserInfo.Type.ToString().ToLower());
            Statement objStatement = GenerateStatement(objVerb, objActivity);

            return CreateReturnString(objStatement);
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Create the Actor Object
        /// </summary>
        private void CreateActor(string strUserName, string strLoginUserURL, string strTenant)
        {
            if (String.IsNullOrEmpty(strUserName) ||
                String.IsNullOrEmpty(strLoginUserURL) ||
                String.IsNullOrEmpty(strTenant))
            { throw new ArgumentException("Provided argument(s) are invalid"); }

            String strHomePage = strLoginUserURL + "/tenant=" + strTenant;

            AgentAccount objAccount = new AgentAccount();
            objAccount.HomePage = strHomePage;
            objAccount.Name = strUserName;

            _objActor = new Actor(strUserName, objAccount);
        }

        /*
        * Define the Context of the actor's statement
        */
        private void CreateContext(String strID, string strUserType = "")
        {
            String strObjectType = ProductsViewModel.GetProductType(_objType);
            Activity objActivity = new Activity();
            objActivity.Id = string.IsNullOrEmpty(strUserType) ? ANALYTICS_NAMESPACE + "/" + strObjectType + "/" + strID : ANALYTICS_NAMESPACE + "/" + strID;
            objActivity.ObjectType  = string.IsNullOrEmpty(strUserType) ? strObjectType :  strUserType; 

            ContextActivities objContextActivities = new ContextActivities();
            objContextActivities.Parent = objActivity;

            _objContext = new Context(objContextActivities);
        }
        /// <summary>
        /// Generate Statement Object
        /// </summary>
        private Statement GenerateStatement(StatementVerb objVerb, Activity objActivity)
        {
            return new Statement(_objActor, objVerb, objActivity, _objContext);
        }

        private Activity CreateActivity(string strActivityID, string strActivityName, string strUserType, string strLogInOut)
        {
            ActivityDefinition statementObjectDefinition = new ActivityDefinition();
            statementObjectDefinition.Type = new Uri(ANALYTICS_NAMESPACE + "/" + strActivityID + "/" + strLogInOut +"/" + strUserType);
            statementObjectDefinition.Name = new LanguageMap();
            statementObjectDefinition.Name.Add("en-US", strActivityName);
            Dictionary<Uri, object> extensions = new Dictionary<Uri, object>();
            extensions.Add(new Uri(ANALYTICS_NAMESPACE + "/UserType"), strUserType);
            extensions.Add(new Uri(ANALYTICS_NAMESPACE + "/AppName"), Config.ApplicationName);
            extensions.Add(new Uri(ANALYTICS_NAMESPACE + "/DeviceType"), Config.DeviceType);
            Activity objActivity = new Activity();
            objActivity.Id = ANALYTICS_NAMESPACE + "/" + strActivityID;
            objActivity.Definition = statementObjectDefinition;
            objActivity.Definition.Extensions = extensions;
            objActivity.ObjectType = strUserType;
            return objActivity;
        }

        /// <summary>
        /// Create the Statement's Object
        /// </summary>
        private Activity CreateProductActivity(string strProductID, string strProductTitle, string strTimeSpent = "")
        {
            String strObjectType = ProductsViewModel.GetProductType(_objType);
            ActivityDefinition statementObjectDefinition = new ActivityDefinition();
            statementObjectDefinition.Type = new Uri(ANALYTICS_NAMESPACE + "/activities/" + strObjectType);
            statementObjectDefinition.Name = new LanguageMap();
            statementObjectDefinition.Name.Add("en-US", strProductTitle);
            Dictionary<Uri, object> extensions = new Dictionary<Uri, object>();
            extensions.Add(new Uri(ANALYTICS_NAMESPACE + "/UserType"), LoginVM.Instance.UserInfo.Type.ToString().ToLower());
            extensions.Add(new Uri(ANALYTICS_NAMESPACE + "/AppName"), Config.ApplicationName);
            extensions.Add(new Uri(ANALYTICS_NAMESPACE + "/DeviceType"), Config.DeviceType);
            if (!String.IsNullOrEmpty(strTimeSpent))
            { extensions.Add(new Uri(ANALYTICS_NAMESPACE + "/timeSpent"), strTimeSpent); }

            Activity objActivity = new Activity();
            objActivity.Id = ANALYTICS_NAMESPACE + "/" + strObjectType + "/" + strProductID;
            objActivity.Definition = statementObjectDefinition;
            objActivity.Definition.Extensions = extensions;
            objActivity.ObjectType = strObjectType;  
            return objActivity;
        }
        /// <summary>
        /// Cleanup the statement string 
        /// </summary>
        private string CreateReturnString(Statement objStatement)
        {
            String strSerializedStatement = TinCanJsonConverter.Instance.SerializeToJSON(objStatement);
            dynamic objReturnStatement = JsonConvert.DeserializeObject(strSerializedStatement);
            objReturnStatement.version = "1.0.0";
            //set time in correct format
            objReturnStatement.timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            return JsonConvert.SerializeObject(objReturnStatement);
        }
        #endregion Private Methods
    }
}
