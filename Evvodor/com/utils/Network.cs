using System;
using System.Net;
using System.Net.NetworkInformation;

namespace evranex.com.utils
{
    public class Network
    {
        public static bool IsAvailable
        {
            get { return _isAvailable;  }
            set { _isAvailable = value;  }
        }

        /// <summary>
        /// An empty string means no address has been cached yet, so the adapter scan runs again on
        /// the next read.
        /// </summary>
        static string _strMacIDs = string.Empty;
        static string _strIPAddress = string.Empty;
        /// <summary>
        /// Read once when the type is initialised. It is not refreshed automatically, so it changes
        /// only through the setter.
        /// </summary>
        static bool _isAvailable = NetworkInterface.GetIsNetworkAvailable();

       #region get MACaddress and IPAddress
        /// <summary>
        /// Returns the MAC address of the current machine. The value is cached after the first
        /// call. If there are multiple ethernet cards, the address of the first one is returned.
        /// </summary>
        public static string MACAddress
        {
           
            get
            
            {
                 // If no Ethernet adapter is found, the value stays empty and every later read
                 // scans the adapters again.
                 if (_strMacIDs == string.Empty)
                 {
                     NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                     foreach (NetworkInterface adapter in interfaces)
                     {
                         // The type name must equal "ethernet" exactly after lowercasing, so types
                         // like Ethernet3Megabit or Wireless80211 are skipped. The empty check
                         // keeps the first match.
                         if (_strMacIDs == string.Empty && adapter.NetworkInterfaceType.ToString().ToLower().Equals("ethernet"))
                         {
                             // PhysicalAddress.ToString gives uppercase hex digits with no
                             // separators.
                             _strMacIDs = adapter.GetPhysicalAddress().ToString();
                         }
                     }
                 }
                return _strMacIDs;

                       
            }
}
 #endregion
    }
}
