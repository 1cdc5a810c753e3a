using System;
using System.Diagnostics;

namespace MM.COMMON
{
    /// <summary>
    /// One started program: its main window handle, its exit and its end.
    /// </summary>
    public class MMProcess
    {
        private Process _process = null;
        private readonly bool _useShellExecute;
        private readonly ProcessWindowStyle _windowStyle;
        private readonly bool _raiseExitEvents;

        public MMProcess(bool useShellExecute, ProcessWindowStyle windowStyle, bool raiseExitEvents)
        {
            _useShellExecute = useShellExecute;
            _windowStyle = windowStyle;
            _raiseExitEvents = raiseExitEvents;
        }

        /// <summary>
        /// Starts path with the arguments; false when it cannot be started.
        /// </summary>
        public bool Load(string arguments, string path, bool waitForInputIdle)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(path, arguments ?? "");
                info.UseShellExecute = _useShellExecute;
                info.WindowStyle = _windowStyle;
                _process = new Process();
                _process.StartInfo = info;
                _process.EnableRaisingEvents = _raiseExitEvents;
                _process.Start();
                if (waitForInputIdle) _process.WaitForInputIdle();
                return true;
            }
            catch
            {
                _process = null;
                return false;
            }
        }

        public IntPtr GetHWND()
        {
            try
            {
                _process.Refresh();
                return _process.MainWindowHandle;
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        public void Release()
        {
            Release(true);
        }

        /// <summary>
        /// Ends a running program, by killing it or by asking its main window to close.
        /// </summary>
        public void Release(bool kill)
        {
            if (_process == null) return;
            try
            {
                if (!_process.HasExited)
                {
                    if (kill) _process.Kill();
                    else _process.CloseMainWindow();
                }
            }
            catch { }
            _process = null;
        }

        public void AddProcessExitEvent(EventHandler handler)
        {
            _process.Exited += handler;
        }

        /// <summary>
        /// The exit code, or -1 when no program was started or it is still running after ms
        /// milliseconds.
        /// </summary>
        public int WaitForExit(int ms)
        {
            if (_process == null || !_process.WaitForExit(ms)) return -1;
            return _process.ExitCode;
        }
    }
}
