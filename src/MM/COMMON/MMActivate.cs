/*
 * Provides a Contains overload that takes a string comparison, and the licence calls. Both licence
 * calls identify the host by the MAC of its first PCI network adapter and send it with a key as
 * query parameters through MMWebReq.Post. A reply containing "Error" in any case counts as
 * failure. Every licence result is JSON from MMJsonHelper.WebResponse, with code 0 for success and
 * -1 otherwise, and exceptions are turned into such results rather than thrown.
 */
using System;
using System.Management;
using System.Linq;

namespace MM.COMMON
{
    /// <summary>
    /// string extensions
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns true when substring occurs in str under the given comparison; an empty substring
        /// matches at index 0 and returns true. A null substring or an undefined comparison value
        /// throws ArgumentNullException or ArgumentException. Calling it on a null str throws
        /// NullReferenceException from IndexOf.
        /// </summary>
        public static bool Contains(this string str, string substring, StringComparison comp)
        {
            if (substring == null)
                throw new ArgumentNullException("substring", "substring cannot be null.");
            
            if (!Enum.IsDefined(typeof(StringComparison), comp))
                throw new ArgumentException("comp is not a member of StringComparison",
                    "comp");

            return str.IndexOf(substring, comp) >= 0;
        }
    }

    /// <summary>
    /// MultiMedia License Key and enabling services
    /// </summary>
    public static class MMActivate
    {
        #region activate

        /// <summary>
        /// Returns the MAC of the first network adapter whose PNP id contains "pci", ignoring case,
        /// and only if the MAC is 17 characters long ("AA:LORNEREX:CC:DD:EE:FF"). Returns null when
        /// nothing matches or WMI fails.
        /// </summary>
        public static string GetFirstPCIMACAddrress()
        {
            string rtnc = null;

            try
            {
                // WMI query
                var adapterClass = new ManagementClass("Win32_NetworkAdapter");

                var adapters = adapterClass.GetInstances();

                foreach (ManagementObject mgtObject in adapters)
                {
                    var pi = mgtObject.Properties["PNPDeviceID"].Value;
                    // Only adapters whose PNP id holds "pci" are considered. An adapter with no
                    // MAC value, or with a MAC of another length, is passed over and the search
                    // continues.
                    if (pi != null && pi.ToString().Contains("pci", StringComparison.OrdinalIgnoreCase))
                    {
                        var ma = mgtObject.Properties["MACAddress"].Value;
                        if (ma != null && ma.ToString().Length == 17)
                        {
                            rtnc = ma.ToString();
                            break;
                        }
                    }
                }
            }
            catch 
            {
                // Ignore error
            }

            return rtnc;
        }

        /// <summary>
        /// Activate licence key on host
        /// </summary>
        public static string ActivateLicenceKey(string key, string mac = null)
        {
            //MAC passed (of other host)
            if (String.IsNullOrEmpty(mac)) mac = GetFirstPCIMACAddrress();

            if (!String.IsNullOrEmpty(mac) && !String.IsNullOrEmpty(key))
            {
                // The MAC and key go into the query string as given, without URL encoding.
                string message = String.Format("?mac={0}&key={1}", mac, key);
                string res = ActivateLicenceKeyEx(message, key);
                return res;
            }

            return MMJsonHelper.WebResponse(-1, "Error: unable to determine hardware hash or key");
        }

        /// <summary>
        /// Posts the query to the activation script. An empty reply is reported as a network error,
        /// and a reply containing "Error" becomes the -1 message. Any other reply is stored through
        /// MMRegistry together with the key, and success depends on that store.
        /// </summary>
        private static string ActivateLicenceKeyEx(string message, string key)
        {
            //activate licence
            try
            {

                string url = "https://downloads.vendor.example/cgi-bin/452activate.pl" + message;
                string response = MMWebReq.Post(null, "text/html; charset=utf-8", url);
                if (String.IsNullOrEmpty(response)) return MMJsonHelper.WebResponse(-1, "Error: network communication");
                String res = response;
                if (!(res.Contains("Error", StringComparison.OrdinalIgnoreCase)))
                {
                    //store - store as key
                    if (MMRegistry.UdpateMMAPIRegistrVolume(res, key))
                        return MMJsonHelper.WebResponse(0, "Success: software activated");

                    return MMJsonHelper.WebResponse(-1, "Error: storing activation result");
                }
                return MMJsonHelper.WebResponse(-1, response);
            }
            catch (Exception ex)
            {
                return MMJsonHelper.WebResponse(-1, String.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Request licence key for host
        /// </summary>
        public static string RequestLicenceKey(APPLIANCE_ACTIVATE activate)
        {
            try
            {
                string mac = GetFirstPCIMACAddrress();
                if (!String.IsNullOrEmpty(mac))
                {
                    Guid guid = Guid.NewGuid();
                    string key = guid.ToString(); key = key.TrimStart('{').TrimEnd('}');

                    //set message
                    string message = String.Format("?mac={0}&key={1}&oem={2}&product={3}&email={4}&count={5}", mac, guid, activate.OEM, activate.Product, activate.Email, activate.Count);

                    string url = "https://downloads.vendor.example/cgi-bin/452invoice.pl" + message;
                    string response = MMWebReq.Post(null, "text/html; charset=utf-8", url);
                    if (String.IsNullOrEmpty(response)) return MMJsonHelper.WebResponse(-1, "Error: network communication");
                    if (response.Contains("Error", StringComparison.OrdinalIgnoreCase)) return MMJsonHelper.WebResponse(-1, response);
                    return MMJsonHelper.WebResponse(0, response);
                }
                return MMJsonHelper.WebResponse(-1, "Error: unable to determine hardware hash");
            }
            catch (Exception ex)
            {
                return MMJsonHelper.WebResponse(-1, String.Format("Error: {0}", ex.Message));
            }
        }

        #endregion
    }
}
