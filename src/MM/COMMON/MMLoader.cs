using System;
using System.IO;
using MultiMedia;

namespace MM.COMMON
{
    /// <summary>
    /// Loads and releases the native streaming engine.
    /// </summary>
    public static class MMLoader
    {
        private const string _engineName = "multimedia.dll";

        /// <summary>
        /// Leaves HInterface zero when the engine cannot be found, which the caller reports.
        /// </summary>
        public static mmStatus MMLoad(ref MM_LOAD load, string path)
        {
            try
            {
                return MMAPI.MMLoad(ref load, path);
            }
            catch (DllNotFoundException)
            {
                load.HInterface = IntPtr.Zero;
                return mmStatus.mmStsNotFoundError;
            }
        }

        /// <summary>
        /// A zero handle is an engine that never loaded: there is nothing to release.
        /// </summary>
        public static mmStatus MMRelease(IntPtr hInterface)
        {
            if (hInterface == IntPtr.Zero) return mmStatus.mmStsNotFoundError;
            return MMAPI.MMRelease(hInterface);
        }

        public static string GetMultiMediaPath(string folder)
        {
            return Path.Combine(folder, _engineName);
        }
    }
}
