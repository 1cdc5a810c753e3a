/*
 * Declares the operations each controllable source must supply: its window handle, opening,
 * closing, window placement, exit notification, playback, release and the update calls, each
 * reporting an mmStatus.
 */
using System;

namespace MM.COMMON
{
    /// <summary>
    /// MM Comms (Browser Control)
    /// </summary>
    public abstract class MMComms
    {
        /// <summary>
        /// MMCommsApplication and MMCommsBrowser return IntPtr.Zero here when they hold no window
        /// source.
        /// </summary>
        public abstract IntPtr Alive();
        public abstract MultiMedia.mmStatus Open(SDK.MMParameters parms);
        public abstract MultiMedia.mmStatus Close(SDK.MMParameters parms);
        /// <summary>
        /// MMCommsApplication and MMCommsBrowser both ignore bfirstChild.
        /// </summary>
        public abstract MultiMedia.mmStatus UpdateWindow(SDK.MMParameters parms, Boolean bfirstChild);
        public abstract MultiMedia.mmStatus ProcessExitEvent(EventHandler handler);
        public abstract MultiMedia.mmStatus Play(SDK.MMParameters parms);
        public abstract MultiMedia.mmStatus Pause(SDK.MMParameters parms);
        public abstract MultiMedia.mmStatus Release();
        public abstract MultiMedia.mmStatus UpdateOpen(SDK.MMParameters parms);
        public abstract MultiMedia.mmStatus UpdateDewarp(SDK.MMParameters parms);
        public abstract MultiMedia.mmStatus UpdateTitleText(String text);
        public abstract MultiMedia.mmStatus UpdateOSDText(String text);
        public abstract MultiMedia.mmStatus UpdateSource(SDK.MMParameters parms);
        public abstract MultiMedia.mmStatus UpdateZoom(SDK.MMParameters parms);
        public abstract MultiMedia.mmStatus UpdateAudio(SDK.MMParameters parms);
    }
}
