// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ControlLibrary
{
    /// <summary>One instance only: a named mutex held while the program runs.</summary>
    public class CurrentApp
    {
        private Mutex _mutex;

        /// <summary>
        /// True when this is the only instance. Otherwise the args (when any) go to the running
        /// instance's main window by WM_COPYDATA, that window comes to the front when activate is
        /// true, and false is returned.
        /// </summary>
        public bool CheckCurrent(string key, string args, bool activate)
        {
            _mutex = new Mutex(true, key, out var created);
            if (created)
            {
                return true;
            }
            _mutex.Dispose();
            _mutex = null;

            var self = Process.GetCurrentProcess();
            var other = Process.GetProcessesByName(self.ProcessName)
                .FirstOrDefault(p => p.Id != self.Id && IntPtr.Zero != p.MainWindowHandle);
            if (other != null)
            {
                if (!string.IsNullOrEmpty(args))
                {
                    Win32API.SendCopyData(other.MainWindowHandle, self.MainWindowHandle, args);
                }
                if (activate)
                {
                    Win32API.SetForceForegroundWindow(other.MainWindowHandle);
                }
            }
            return false;
        }

        /// <summary>Releases the mutex taken by CheckCurrent (on the thread that took it).</summary>
        public void Close()
        {
            if (_mutex == null)
            {
                return;
            }
            _mutex.ReleaseMutex();
            _mutex.Dispose();
            _mutex = null;
        }
    }
}
