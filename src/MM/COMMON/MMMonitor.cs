/*
 * Builds a list of every monitor that EnumDisplayMonitors reports, with its device name from
 * GetMonitorInfo. The callback runs during the enumeration call, so the list is complete when
 * GetMonitors returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MM.SDK;
using MultiMedia;

namespace MM.COMMON
{
    /// <summary>
    /// Lists the desktop's monitors by device name and handle.
    /// </summary>
    public class MMMonitor
    {
        public class MonitorInfo
        {
            public string DeviceName;
            public IntPtr HMonitor;
        }

        public List<MonitorInfo> GetMonitors()
        {
            List<MonitorInfo> monitors = new List<MonitorInfo>();
            MMInterop.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
                (IntPtr hMonitor, IntPtr hdc, ref MM_RECT rect, IntPtr data) =>
                {
                    MMInterop.MONITORINFOEX info = new MMInterop.MONITORINFOEX();
                    // cbSize must be the size of the extended struct, or szDevice is not filled.
                    info.cbSize = Marshal.SizeOf(typeof(MMInterop.MONITORINFOEX));
                    if (MMInterop.GetMonitorInfo(hMonitor, ref info))
                        monitors.Add(new MonitorInfo { DeviceName = info.szDevice, HMonitor = hMonitor });
                    // Returning true keeps enumerating, so a monitor whose info cannot be read is
                    // skipped, not treated as the end.
                    return true;
                }, IntPtr.Zero);
            return monitors;
        }
    }
}
