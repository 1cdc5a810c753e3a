/*
 * Holds process-wide state shared by the encoder code. MethodsEnc.Start fills these fields from
 * the registry, the loaded native library and the init settings, and Stop clears the encoder and
 * library objects.
 */
using MM.COMMON;
using MultiMedia;

#pragma warning disable CA1416

namespace DrateTec
{
    internal class Load
    {
        public MM_LOAD _load = new MM_LOAD();
    }

    internal static class Global
    {
        /// <summary>
        /// Start turns this on only when the init lacks a user name or a password, and Stop(true)
        /// succeeds only while it is on.
        /// </summary>
        public static bool _adminMode = false; 
        public static string _versionString = "unknown"; 
        public static string _logoPath   = null;
        
        public static MMConst.MM_OEM_ID _oem = MMConst.MM_OEM_ID.MM_OEM_GENERIC;

        public static string _userName = ""; 
        public static string _password = ""; 
        public static string _ipaddress = "";
        public static bool   _userpassSet = true; 
        /// <summary>
        /// Start caps this at 10.
        /// </summary>
        public static int    _appCount = 1;

        public static bool _activated   = false; // set on load
        public static int _codec        = 1;
        public static int _frameRate    = 5;     // def
        public static int _keyFrameInterval = 30;// def
        public static int _profile      = 1;
        public static int _targetUsage  = 2;
        public static int _rateMethod   = 2;
        public static int _targetKbps   = 5000;  // def
        public static int _qFactor      = 75;

        public static ManageTestURL _testURL = null;
        public static DrateTecObject _encoderObj = null;
        public static Load _mmAPI = null;
    }
}
