using System;
using System.Runtime.InteropServices;

namespace Util
{
    public static class Win32
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>Brings the window to the front where the platform has user32; elsewhere it does nothing.</summary>
        public static void SetTop(IntPtr handle)
        {
            try
            {
                SetForegroundWindow(handle);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }
    }
}
