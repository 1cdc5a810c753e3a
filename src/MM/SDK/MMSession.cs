using System;
using MM.COMMON;
using MultiMedia;

namespace MM.SDK
{
    /// <summary>
    /// One client session shown through the transport of its context. The session is STOPPED
    /// again when it is closed, or when its window or process ends by itself.
    /// </summary>
    public class MMSession
    {
        public MMParameters _Parms = new MMParameters();
        public STATE _SessionState = STATE.STOPPED;
        private MMComms _comms = null;

        /// <summary>
        /// The marker names this session's child in the window or process that shows it; marker 1
        /// is the first child, which owns the main window.
        /// </summary>
        public MMSession(uint childMarker)
        {
            _Parms.ChildMarker = (int)childMarker;
        }

        /// <summary>
        /// Every input is opened as a stream by the transports, so the input type only names it.
        /// </summary>
        public mmStatus Open(CONTEXT context, MM_INPUT_TYPE inputType)
        {
            switch (context)
            {
                case CONTEXT.EXTERNAL: _comms = new MMCommsExternal(); break;
                case CONTEXT.BROWSER: _comms = new MMCommsBrowser(); break;
                case CONTEXT.APPLICATION: _comms = new MMCommsApplication(); break;
                case CONTEXT.VISION: _comms = new MMCommsVision(); break;
                default: _comms = new MMCommsInternal(); break;
            }

            mmStatus sts = _comms.Open(_Parms);
            if (sts == mmStatus.SUCCESS)
            {
                _SessionState = STATE.OPEN;
                _comms.ProcessExitEvent((sender, e) => _SessionState = STATE.STOPPED);
            }
            return sts;
        }

        public mmStatus UpdateSession()
        {
            return _comms.UpdateOpen(_Parms);
        }

        public mmStatus UpdateWindow()
        {
            return _comms.UpdateWindow(_Parms, _Parms.ChildMarker == 1);
        }

        public mmStatus SetWindowTitleText(string text)
        {
            return _comms.UpdateTitleText(text);
        }

        public mmStatus Close()
        {
            if (_comms == null) return mmStatus.mmStsNotFoundError;
            mmStatus sts = _comms.Close(_Parms);
            _comms.Release();
            _SessionState = STATE.STOPPED;
            return sts;
        }

        /// <summary>
        /// The handle of the session's window, or zero when nothing shows it.
        /// </summary>
        public IntPtr Alive()
        {
            return _comms == null ? IntPtr.Zero : _comms.Alive();
        }
    }
}
