/*
 * Runs script text in the loaded page by appending a script element to the document head, where
 * Gecko executes inline script as it is inserted. ExecuteScript removes the element again right
 * away, while AddScript leaves it in place. AddExternalInterface defines a JavaScript
 * ExternalInterface.dispatchMessageEvent that fires a MessageEvent on the document; OverrideAlert
 * sends alert calls through it as "alert" messages. Failures such as a page with no head are
 * caught and ignored.
 */
using Gecko;
using System;
using System.Linq;
using System.Text;

namespace evranex.com.magic.WindowFormAndBrowser
{
    public class ExtendedGeckoWebBrowser : GeckoWebBrowser
    {

        /// <summary>
        /// The element is returned even when appending failed, for example when First throws
        /// because there is no head.
        /// </summary>
        protected GeckoNode AddScript(string strScript)
        {
            GeckoNode objScript = this.Document.CreateElement("script");
            try
            {
                objScript.TextContent = strScript;
                this.Document.GetElementsByTagName("head").First().AppendChild(objScript);
            }
            catch (Exception)
            {

            }
            return objScript;
        }

        protected void RemoveScript(GeckoNode objScript)
        {
            try
            {
                this.Document.GetElementsByTagName("head").First().RemoveChild(objScript);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The script has already run once it is appended, so removing it straight away keeps the
        /// head from filling up with script elements.
        /// </summary>
        public void ExecuteScript(string strScript)
        {
            try
            {
                GeckoNode objScript = AddScript(strScript);
                RemoveScript(objScript);
            }
            catch (Exception)
            {

            }
        }

        public void AddExternalInterface()
        {
            StringBuilder strExternalInterface = new StringBuilder();
            strExternalInterface.Append("var ExternalInterface={};");
            strExternalInterface.Append("ExternalInterface.dispatchMessageEvent=function(strType, strData) {");
            strExternalInterface.Append("var event=document.createEvent('MessageEvent');");
            // Uses initMessageEvent where the engine provides it and the MessageEvent constructor
            // otherwise.
            strExternalInterface.Append("if (event.initMessageEvent) {");
            strExternalInterface.Append("var origin = window.location.protocol + '//' + window.location.host;");
            strExternalInterface.Append("event.initMessageEvent(strType, true, true, strData, origin, 1234, window, null);");
            strExternalInterface.Append("} else {");
            strExternalInterface.Append("event = new MessageEvent(strType, {");
            strExternalInterface.Append("'view': window,");
            strExternalInterface.Append("'bubbles': false,");
            strExternalInterface.Append("'cancelable': false,");
            strExternalInterface.Append("'data': strData");
            strExternalInterface.Append("});}");
            strExternalInterface.Append("document.dispatchEvent(event);}");
            AddScript(strExternalInterface.ToString());
        }

        public void OverrideAlert()
        {
            // Needs ExternalInterface to be defined in the page, which AddExternalInterface
            // provides.
            string strScript = "function alert(msg){ExternalInterface.dispatchMessageEvent(\"alert\",msg.toString());}";
            AddScript(strScript);
        }
    }
}
