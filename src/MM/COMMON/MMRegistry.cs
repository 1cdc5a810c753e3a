using Microsoft.Win32;

namespace MM.COMMON
{
    /// <summary>
    /// The product's settings live under HKEY_CURRENT_USER\Software\MultiMedia.
    /// </summary>
    public static class MMRegistry
    {
        private const string _root = @"Software\MultiMedia\";

        /// <summary>
        /// Taken by code that may open a key while another thread has it open: under Mono,
        /// closing one handle of a key breaks the others.
        /// </summary>
        public static readonly object _keyLock = new object();

        /// <summary>
        /// Opens the named subkey for writing, creating it when missing; null when that fails.
        /// </summary>
        public static RegistryKey OpenBBSubKey(string name)
        {
            try
            {
                return Registry.CurrentUser.CreateSubKey(_root + name);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the licence host's activation result under the key it was given for.
        /// </summary>
        public static bool UdpateMMAPIRegistrVolume(string result, string key)
        {
            RegistryKey subKey = OpenBBSubKey("MMAPI");
            if (subKey == null) return false;
            try
            {
                subKey.SetValue(key, result, RegistryValueKind.String);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                subKey.Close();
            }
        }
    }
}
