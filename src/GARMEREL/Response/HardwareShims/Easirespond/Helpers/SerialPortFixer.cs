using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace GARMEREL.Response.HardwareShims.Easirespond.Helpers
{
    /// <summary>
    /// On Windows, clears the port's abort-on-error flag, which would otherwise make every read and
    /// write fail after a line error until the error is cleared. Other systems have no such flag.
    /// </summary>
    public static class SerialPortFixer
    {
        private const int AbortOnErrorFlag = 1 << 14;

        public static void Execute(string portName)
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            // GENERIC_READ | GENERIC_WRITE, no sharing, OPEN_EXISTING.
            using (var handle = CreateFile(@"\\.\" + portName, 0xC0000000, 0, IntPtr.Zero, 3, 0, IntPtr.Zero))
            {
                // The DCB is 28 bytes; its third 32-bit word holds the flag bits.
                var dcb = new int[7];
                dcb[0] = 28;
                if (!handle.IsInvalid && GetCommState(handle, dcb))
                {
                    dcb[2] &= ~AbortOnErrorFlag;
                    SetCommState(handle, dcb);
                }
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetCommState(SafeFileHandle handle, [In, Out] int[] dcb);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetCommState(SafeFileHandle handle, int[] dcb);
    }
}
