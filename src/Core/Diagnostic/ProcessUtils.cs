using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace EzPing.Core.Diagnostic
{
    public static class ProcessUtils
    {
        /// <summary>
        /// PROCESS_QUERY_LIMITED_INFORMATION is enough for QueryFullProcessImageName and is granted
        /// for more processes than full query rights.
        /// </summary>
        private const uint ProcessQueryLimitedInformation = 0x1000;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, int processId);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool QueryFullProcessImageName(IntPtr process, int flags, StringBuilder exeName, ref int size);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// The full path of the process's image, or null where it can't be read.
        /// </summary>
        public static string GetProcessLocation(Process process, int capacity)
        {
            // Zero comes back when access is denied or the process no longer exists.
            var handle = OpenProcess(ProcessQueryLimitedInformation, false, process.Id);
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                var buffer = new StringBuilder(capacity);
                // Size goes in as the buffer's capacity in characters and comes back as the length
                // written, so ToString(0, size) drops the rest of the buffer. A longer path makes
                // the call fail, and null is returned.
                var size = capacity;
                return QueryFullProcessImageName(handle, 0, buffer, ref size) ? buffer.ToString(0, size) : null;
            }
            finally
            {
                // The handle is closed on every path once OpenProcess has succeeded.
                CloseHandle(handle);
            }
        }

        /// <summary>
        /// The icon that the shell shows for the file.
        /// </summary>
        public static BitmapSource GetFileIcon(string path)
        {
            // ExtractAssociatedIcon throws for a file that no longer exists.
            using (var icon = Icon.ExtractAssociatedIcon(path))
            {
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }
}
