// Stand-in for GeckoFx's Xpcom (start-up of the engine and access to its services) and the
// nsICookieManager service. The only service is the cookie manager, whose store is empty.
using System.Collections.Generic;

namespace Gecko
{
    public static class Xpcom
    {
        private static readonly Dictionary<string, object> _dictServices = new Dictionary<string, object>
        {
            { "@mozilla.org/cookiemanager;1", new CookieManager() }
        };

        /// <summary>
        /// Would load the engine from the given folder; the stand-in has none to load.
        /// </summary>
        public static void Initialize(string strBinDirectory)
        {
        }

        /// <summary>
        /// Returns the service registered under the contract id, or null if there is none or it
        /// is not a T.
        /// </summary>
        public static T GetService<T>(string strContractID) where T : class
        {
            object objService;
            _dictServices.TryGetValue(strContractID, out objService);
            return objService as T;
        }

        public static T QueryInterface<T>(object objInstance) where T : class
        {
            return objInstance as T;
        }

        private class CookieManager : nsICookieManager
        {
            public void RemoveAll()
            {
            }
        }
    }

    public interface nsICookieManager
    {
        void RemoveAll();
    }
}
