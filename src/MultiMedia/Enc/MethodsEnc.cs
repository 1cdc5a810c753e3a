/*
 * Manages the lifecycle of the single encoder kept in DrateTec.Global. Start stops any earlier
 * instance, loads the native library, reads UI settings from the registry, copies the credentials
 * and limits into Global, then creates and opens the encoder. Every public method takes the same
 * lock, so calls run one at a time, and the nested Stop/Start calls made by Start, ShowAbout and
 * Activate on the same thread do not block. The init object is kept so that a successful About
 * dialog or licence activation can restart with the same settings.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MM.COMMON;
using MultiMedia;

#pragma warning disable CA1416

namespace MultiMedia.Enc
{
    internal static class MethodsEnc
    {
        /// <summary>
        /// Guards Global's encoder and library fields and _init. A C# lock is re-entrant for the
        /// same thread, which the nested Stop/Start calls rely on.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Settings of the last Start attempt. A failed Start clears them again through Stop, so
        /// this is non-null only while a started encoder is running.
        /// </summary>
        private static MM_SERVER_INIT _init = null;
        public static bool Stop(bool ifAdmin)
        {
            lock (_lock)
            {
                // A stop requested as admin is refused while admin mode is off, and everything
                // keeps running.
                if (ifAdmin && !DrateTec.Global._adminMode)
                {
                    return false;
                }

                // The encoder is closed before the native interface is released, which is the
                // reverse of Start's order.
                if (DrateTec.Global._encoderObj != null)
                    DrateTec.Global._encoderObj.Close();
                DrateTec.Global._encoderObj = null;
                
                if (DrateTec.Global._mmAPI != null)
                    MMLoader.MMRelease(DrateTec.Global._mmAPI._load.HInterface);
                DrateTec.Global._mmAPI = null;
                // With _init cleared, a later RestartInternal does nothing.
                _init = null;
                return true;
            }
        }

        public static string Start(MM_SERVER_INIT init)
        {
            lock (_lock)
            {
                string failure = null;
                // Tears down any earlier instance, so a repeated Start replaces it.
                Stop(false);
                string strMultiMediaPath = AppDomain.CurrentDomain.BaseDirectory;
                try
                {
                    // Set before loading; if anything below throws, the catch path calls Stop,
                    // which clears it again.
                    _init = init;
                    // The single log flag is passed as both setup arguments, and the old log is
                    // purged on every start.
                    MMDebug.Setup((int)init.BCreateLog, (int)init.BCreateLog);

                    MMDebug.PurgeLogFile();

                    DrateTec.Global._mmAPI = new DrateTec.Load();
                    MMLoader.MMLoad(ref DrateTec.Global._mmAPI._load, 
                                    MMLoader.GetMultiMediaPath(strMultiMediaPath));
                    // A zero handle means the library did not load, so control falls to the throw
                    // below and comes back as the error string.
                    if (DrateTec.Global._mmAPI._load.HInterface != IntPtr.Zero)
                    {
                        // Get UI Settings
                        try
                        {
                            // Registry values override the Global defaults, and a missing value
                            // keeps the current one. Any registry failure, including a value of
                            // the wrong type in these casts, is swallowed so that startup
                            // continues.
                            Microsoft.Win32.RegistryKey key = MMRegistry.OpenBBSubKey(
                                "DrateTec");
                            if (key != null)
                            {
                                DrateTec.Global._oem = (MMConst.MM_OEM_ID)key.GetValue(
                                    "OEM", (int)DrateTec.Global._oem);
                                DrateTec.Global._ipaddress = (string)key.GetValue(
                                    "IPAddress", DrateTec.Global._ipaddress);
                                DrateTec.Global._logoPath = (string)key.GetValue(
                                    "LogoPath", DrateTec.Global._logoPath);
                                // A logo path that does not name an existing file becomes null;
                                // File.Exists also returns false for null.
                                if (!File.Exists(DrateTec.Global._logoPath)) DrateTec.Global._logoPath = null;

                                key.Close();
                            }
                        }
                        catch
                        {
                        }
                        // Each version part is padded to two digits, so 1, 2, 30 gives v01.02.30.
                        DrateTec.Global._versionString = String.Format("v{0}.{1}.{2}",
                            DrateTec.Global._mmAPI._load.Version.Major.ToString().PadLeft(2, '0'),
                            DrateTec.Global._mmAPI._load.Version.Minor.ToString().PadLeft(2, '0'),
                            DrateTec.Global._mmAPI._load.Version.Micro.ToString().PadLeft(2, '0'));
                        DrateTec.Global._testURL = new DrateTec.ManageTestURL();
                        // Only bit 0 of OutFlags marks activation: OutFlags 3 sets it, 2 does not.
                        // A clear bit leaves an earlier true value as it was.
                        if (((int)DrateTec.Global._mmAPI._load.OutFlags & 1) == 1)
                            DrateTec.Global._activated = true;

                        // Credentials are taken only when both are non-empty. Otherwise admin mode
                        // turns on, and the stored name and password stay as they were.
                        if (!String.IsNullOrEmpty(init.UserName) && !String.IsNullOrEmpty(init.Password))
                        {
                            DrateTec.Global._userName = init.UserName;
                            DrateTec.Global._password = init.Password;
                            DrateTec.Global._userpassSet = true;
                            DrateTec.Global._adminMode = false;
                        }
                        else
                        {
                            DrateTec.Global._userpassSet = false;
                            DrateTec.Global._adminMode = true;
                        }
                        
                        // Caps the count at 10, so 25 becomes 10; values up to 10, including 0,
                        // pass through unchanged.
                        if (init.ApplicationCount > 10)
                            DrateTec.Global._appCount = 10;
                        else
                            DrateTec.Global._appCount = (int)init.ApplicationCount;

                        // Start the encoder
                        DrateTec.Global._encoderObj = 
                            new DrateTec.DrateTecObject(init);
                        // If Open throws, the catch below stops everything and returns the error
                        // text.
                        DrateTec.Global._encoderObj.Open();
                        // failure is still null here, so a successful start returns null.
                        return failure;
                    }

                    throw new ArgumentException("multimedia.dll not found");
                }
                catch (Exception ex)
                {
                    // Formatting the exception itself embeds its full ToString text, including the
                    // type and the stack trace.
                    failure = String.Format("Error: Runtime Exception Caught: {0}",
                        ex);
                    // Releases whatever was loaded before the failure and clears _init.
                    Stop(false);
                }

                return failure;
            }
        }

        public static MM_SERVER_SESSION[] GetSessionList()
        {
            lock (_lock)
            {
                try
                {
                    // A missing encoder or any error yields an empty array, never null.
                    if (DrateTec.Global._encoderObj != null)
                        return DrateTec.Global._encoderObj
                                .GetURLs().ToArray();
                }
                catch { }
                return new List<MM_SERVER_SESSION>().ToArray();
            }
        }

        public static bool ShowSettings(Object session, Int32 left, Int32 top)
        {
            // Session must be a DrateTec.MMServerSession; any other object fails the cast and
            // yields false.
            lock (_lock)
	        {
		        try
		        {
                    if (DrateTec.Global._encoderObj != null)
                    {
                        return DrateTec.Global._encoderObj
                                .ShowSettings((DrateTec.MMServerSession)session, left, top);
                    }
		        }
		        catch {}

		        return false;
            }
        }

        public static bool ShowAbout(Int32 left, Int32 top)
        {
            lock (_lock)
            {
                try
                {
                    if (DrateTec.Global._encoderObj != null)
                    {
                        bool bShow = DrateTec.Global._encoderObj
                                .ShowAbout(left, top);
                        // A true result restarts everything with the saved init, and the text
                        // returned by the restart is discarded.
                        if(bShow) RestartInternal();
                        return bShow;
                    }
                }
                catch { }

                return false;
            }
        }

        public static string Activate(string key)
        {
            lock (_lock)
            {
                // Exceptions from activation or from parsing the reply are not caught here and
                // pass to the caller.
                string reply = MMActivate.ActivateLicenceKey(key, null);
                MM_MESSAGE response = MMJsonHelper.WebResponse(reply);
                // Status 0 means the key was accepted. Restarting reruns Start, which reads the
                // activation bit again; if no encoder is running, nothing restarts.
                if (0 == response.mmStatus)
                {
                    // Start's error text, or null once the encoder runs again.
                    return RestartInternal();
                }

                // return response
                return response.mmMessage;
            }
        }

        public static string DrawText(Object session, MM_OVERLAY_TEXT overlay)
        {
            lock (_lock)
            {
                try
                {
                    // A session of another type fails the cast and comes back as an "Error: "
                    // string carrying the exception message.
                    if (DrateTec.Global._encoderObj != null)
                        return DrateTec.Global._encoderObj
                            .DrawText((DrateTec.MMServerSession)session, overlay);
                }
                catch (Exception ex) { return String.Format("Error: {0}", ex.Message); }
                // Reached only when no encoder exists.
                return "Error: uninitialized";
            }
        }

        public static string PrivacyMode(Object session, bool bEnable)
        {
            lock (_lock)
            {
                try
                {
                    if (DrateTec.Global._encoderObj != null)
                        return DrateTec.Global._encoderObj
                                .PrivacyMode((DrateTec.MMServerSession)session, bEnable);
                }
                catch (Exception ex) { return String.Format("Error: {0}", ex.Message); }

                return "Error: uninitialized";
            }
        }
        /// <summary>
        /// Called only while _lock is already held; the lock is re-entrant for the same thread, so
        /// the nested Stop and Start do not block. Does nothing if Start never succeeded or Stop
        /// has run. Returns Start's error text, or null.
        /// </summary>
        private static string RestartInternal()
        {
            if(_init != null)
            {
                // Copied first because Stop sets _init to null.
                MM_SERVER_INIT tmp = _init;
                Stop(false);
                return Start(tmp);
            }
            return null;
        }
    }
}
