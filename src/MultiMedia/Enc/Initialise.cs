/*
 * Forms the public surface of the encoder. Plain data classes carry the startup settings, session
 * details and overlay text, and mmMethodsEnc passes each call straight to the internal MethodsEnc,
 * which runs them one at a time behind a single lock. Start has to succeed before the session,
 * settings, overlay and privacy calls do anything; until then they return an empty list, false or
 * an error string.
 */
using System;

namespace MultiMedia.Enc
{
    public static class MM_CULTURE_NAME
    {
        public static string MM_EN_GB = "en-gb";
        public static string MM_EN_US = "en-us";
    }

    public class MM_OVERLAY_TEXT
    {
        public string Text;
        public bool AlignTop;
        public UInt32 Color;
    }

    public class MM_SERVER_SESSION
    {
        public object HSession;
        public string FriendlyName;
        public string URL;
        public bool Active;
        public int Status;
    }

    public class MM_SERVER_INIT
    {
        public string CultureName;
        public string URLID;
        public UInt32 RTSPPortOffset;
        /// <summary>
        /// If either this or Password is empty, Start turns admin mode on instead of storing
        /// credentials.
        /// </summary>
        public string UserName;
        public string Password;
        /// <summary>
        /// Start caps values above 10 at 10.
        /// </summary>
        public UInt32 ApplicationCount;
        public UInt32 BCreateLog;
    }

    public class mmMethodsEnc
    {
        public static string Start(MM_SERVER_INIT init)
        {
            return MethodsEnc.Start(init);
        }

        /// <summary>
        /// With ifAdim true, nothing is stopped and false comes back unless admin mode is on.
        /// </summary>
        public static bool Stop(bool ifAdim = false)
        {
            return MethodsEnc.Stop(ifAdim);
        }

        public static MM_SERVER_SESSION[] GetSessionList()
        {
            return MethodsEnc.GetSessionList();
        }

        public static bool ShowSettings(Object session, Int32 left = -1, Int32 top = -1)
        {
            return MethodsEnc.ShowSettings(session, left, top);
        }

        public static bool ShowAbout(Int32 left = -1, Int32 top = -1)
        {
            return MethodsEnc.ShowAbout(left, top);
        }

        public static string Activate(string key)
        {
            return MethodsEnc.Activate(key);
        }

        public static string DrawText(Object session, MM_OVERLAY_TEXT overlay)
        {
            return MethodsEnc.DrawText(session, overlay);
        }

        public static string PrivacyMode(Object session, bool bEnable)
        {
            return MethodsEnc.PrivacyMode(session, bEnable);
        }
    }
}
