using System;
using MultiMedia;

namespace MM.SDK
{
    public enum SHOWSTATE : uint
    {
        SHOW = 0,
        HIDE = 1,
        MAXIMIZE = 2,
        MINIMIZE = 3,
        RESTORE = 4,
    }

    public enum STATE
    {
        STOPPED = 0,
        OPEN = 1,
    }

    /// <summary>
    /// The transport a session runs through, one per MMComms class.
    /// </summary>
    public enum CONTEXT
    {
        INTERNAL = 0,
        EXTERNAL = 1,
        BROWSER = 2,
        APPLICATION = 3,
        VISION = 4,
    }

    /// <summary>
    /// Everything a client session is opened, played and shown with; the transports read it and
    /// marshal its structs to the window or process that shows the session.
    /// </summary>
    public class MMParameters
    {
        public class OpenParameters
        {
            public string URL;
            public string URLSecondary;
            public string UserName;
            public string PassWord;
            public string Arguments;
            public int Reserved;
            public MM_CLIENT_OPEN OpenParms;
        }

        public class PlayParameters
        {
            public string StartTime;
            public string EndTime;
            public MM_CLIENT_PLAY PlayParms;
        }

        public class WindowParameters
        {
            public MM_WINDOW WindowParms;
        }

        public class DewarpParameters
        {
            public MM_CLIENT_DEWARP DewarpParms;
        }

        public class SourceParameters
        {
            public MM_CLIENT_SOURCE SourceParms;
        }

        public class ZoomParameters
        {
            public MM_RECT ZoomParms;
        }

        public int ChildMarker;
        public uint ARGBTheme;
        public uint TimeoutMS;
        public string Logpath;
        public bool AudioEnabled;
        public uint uintID;
        public OpenParameters Open = new OpenParameters();
        public PlayParameters Play = new PlayParameters();
        public WindowParameters Window = new WindowParameters();
        public DewarpParameters Dewarp = new DewarpParameters();
        public SourceParameters Source = new SourceParameters();
        public ZoomParameters Zoom = new ZoomParameters();
    }
}
