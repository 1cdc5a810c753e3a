using MultiMedia;

namespace MM.COMMON
{
    /// <summary>
    /// Requests to a session's window, sent as window messages or as WM_COPYDATA requests; they
    /// lie in the WM_APP range, which no window class uses for its own messages.
    /// </summary>
    public enum MMMessageBase : uint
    {
        EC_MM_REQ_CLOSE = 0x8001,
        EC_MM_REQ_UPDATE_MAIN_WINDOW = 0x8002,
        EC_MM_REQ_UPDATE_WINDOW = 0x8003,
        EC_MM_REQ_UPDATE_OPEN = 0x8004,
        EC_MM_REQ_OPEN_SEGMENT_AND_PLAY = 0x8005,
        EC_MM_REQ_PAUSE = 0x8006,
        EC_MM_REQ_UPDATE_DEWARP = 0x8007,
        EC_MM_REQ_UPDATE_SOURCE = 0x8008,
        EC_MM_REQ_UPDATE_ZOOM = 0x8009,
    }

    /// <summary>
    /// Client session codes: a status reported through MM_STATUS_CBKFN, and an error result.
    /// </summary>
    public static class EMMessageBase
    {
        public const uint MM_STATUS_SESSION_OPENED = 0x1400000A;
        public const mmStatus EC_MM_ERROR_NO_RESPONSE_FROM_PROC = (mmStatus)0x11000008;
    }
}
