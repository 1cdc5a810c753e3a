/*
 * Persists each session's encoder, overlay and stream settings as compact JSON strings under the
 * registry subkey "DrateTec", one value per session tag. Template is the stored shape.
 * SaveTemplate copies a ServerParms into a Template and writes it, and OpenTemplate reads one back
 * into a ServerParms. Both hold MMRegistry._keyLock for their whole body and swallow every
 * exception, so a failed read or write is silent to the caller.
 */
using System;
using Microsoft.Win32;
using Newtonsoft.Json;
using MM.COMMON;

namespace DrateTec
{
    #region data models

    /// <summary>
    /// Field initialisers take the program-wide defaults from Global. Newtonsoft builds the object
    /// with these values and then overwrites only the members present in the JSON, so a stored
    /// template that lacks a field reads back with the current default.
    /// </summary>
    class Template
    {
        public string Session;
        public int CODEC = Global._codec;
        public int FrameRate = Global._frameRate;
        public int KeyFrameInterval = Global._keyFrameInterval;
        public int Profile = Global._profile;
        public int TargetUsage = Global._targetUsage;
        public int RateMethod = Global._rateMethod;
        public int TargetKbps = Global._targetKbps;
        public int QFactor = Global._qFactor;
        public String OverlayText = "";
        public bool OverlayAlignTop = true;
        public String ApplicationTitleText = "";
        public UInt32 OverlayColour = 0x00FF00;
        public bool EnableStream = true;
        /// <summary>
        /// Defaults to true only when both a user name and a password are configured.
        /// </summary>
        public bool EnableAuthentication = !String.IsNullOrEmpty(Global._userName) && !String.IsNullOrEmpty(Global._password);
        public bool PrivacyMode = false;
        public String URL = "";
    }

    #endregion

    #region save/open

    static class SaveTemplate
    {
        /// <summary>
        /// Copies the enum and unsigned fields of parms into Template ints and writes the result as
        /// the string value named urlTag. The key is closed after the write.
        /// </summary>
        public static void Save(string urlTag, ServerParms parms)
        {
            // Saves run on their own tasks; Mono's registry loses a key that two threads hold open.
            lock (MMRegistry._keyLock)
            try
            {
                Template template = new Template();

                template.Session = urlTag;
                template.CODEC = (int)parms._open.OpenParms.EncodeParams.CODEC;
                template.FrameRate = (int)parms._open.OpenParms.EncodeParams.FrameRate;
                template.KeyFrameInterval = (int)parms._open.OpenParms.EncodeParams.AVCParams.KeyFrameInterval;
                template.Profile = (int)parms._open.OpenParms.EncodeParams.AVCParams.Profile;
                template.TargetUsage = (int)parms._open.OpenParms.EncodeParams.AVCParams.TargetUsage;
                template.RateMethod = (int)parms._open.OpenParms.EncodeParams.AVCParams.RateMethod;
                template.TargetKbps = (int)parms._open.OpenParms.EncodeParams.AVCParams.TargetKbps;
                template.QFactor = (int)parms._open.OpenParms.EncodeParams.JPGParams.QFactor;
                template.OverlayText = parms._overlay.OverlayText;
                template.OverlayColour = parms._overlay.OverlayParams.TextColor;
                template.OverlayAlignTop = parms._overlay.OverlayAlignTop;
                template.ApplicationTitleText = parms._applicationTitleText;
                template.EnableStream = parms._streamEnabled;
                template.EnableAuthentication = parms._useAuthentication;
                template.PrivacyMode = parms._privacyMode;
                template.URL = parms._url;

                // If the subkey cannot be opened, nothing is written and no error is reported.
                RegistryKey subKey = MMRegistry.OpenBBSubKey("DrateTec");
                if (subKey != null)
                {
                    //Custom Settings
                    subKey.SetValue(urlTag, JsonConvert.SerializeObject(template, Formatting.None), RegistryValueKind.String);
                    subKey.Close();
                }
            }
            catch (Exception) { }
        }
    }

    static class OpenTemplate
    {
        /// <summary>
        /// Reads the value named urlTag and copies each stored field into parms, casting the ints
        /// back to the encoder enums and uint fields.
        /// </summary>
        public static void Open(string urlTag, ref ServerParms parms)
        {
            lock (MMRegistry._keyLock)
            try
            {
                // The key is closed on every path, also when the tag has no template.
                using (RegistryKey subKey = MMRegistry.OpenBBSubKey("DrateTec"))
                if (subKey != null)
                {
                    // When the tag has no stored value, either this line throws or the next one
                    // does on a null template. In both cases the exception is caught before parms
                    // is touched, so parms keep their prior values.
                    Template template = JsonConvert.DeserializeObject<Template>((string)subKey.GetValue(urlTag));
                    parms._open.OpenParms.EncodeParams.CODEC = (MultiMedia.MM_CODEC_ENCODE)template.CODEC;
                    parms._open.OpenParms.EncodeParams.FrameRate = (uint)template.FrameRate;
                    parms._open.OpenParms.EncodeParams.AVCParams.KeyFrameInterval = (uint)template.KeyFrameInterval;
                    parms._open.OpenParms.EncodeParams.AVCParams.Profile = (MultiMedia.MM_ENC_PROFILE)template.Profile;
                    parms._open.OpenParms.EncodeParams.AVCParams.TargetUsage = (MultiMedia.MM_ENC_TARGET_USAGE)template.TargetUsage;
                    parms._open.OpenParms.EncodeParams.AVCParams.RateMethod = (MultiMedia.MM_ENC_RATE_METHOD)template.RateMethod;
                    parms._open.OpenParms.EncodeParams.AVCParams.TargetKbps = (uint)template.TargetKbps;
                    parms._open.OpenParms.EncodeParams.JPGParams.QFactor = (uint)template.QFactor;
                    parms._overlay.OverlayText = template.OverlayText;
                    parms._overlay.OverlayParams.TextColor = template.OverlayColour;
                    // Alignment goes through SetOSDAlignment rather than a plain field write, the
                    // same call DrawText uses.
                    ServerParms.SetOSDAlignment(ref parms._overlay, template.OverlayAlignTop);
                    parms._applicationTitleText = template.ApplicationTitleText;
                    parms._streamEnabled = template.EnableStream;
                    // The stored authentication flag counts only when Global._userpassSet is true;
                    // otherwise authentication is forced off.
                    parms._useAuthentication = Global._userpassSet ? template.EnableAuthentication : false;
                    parms._privacyMode = template.PrivacyMode;

                    subKey.Close();
                }
            }
            catch (Exception) { }
        }
    }

    #endregion
}
