using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace ConConnect.Services
{
    internal static class UnsafeNative
    {
        // Struct for sending strings via Windows messages
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            /// <summary>
            /// Byte length plus the two-byte terminator; for "ab" that is 4 bytes of UTF-16 plus 2,
            /// giving 6.
            /// </summary>
            public int cbData;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        /// <summary>
        /// WM_COPYDATA lets a second process hand a string to the running instance's window.
        /// </summary>
        private const int WM_COPYDATA = 0x4A;

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
		
		/// <summary>
		/// Sends a message to the first instance.
		/// </summary>
		/// <param name="hwnd">Handle to the first instance</param>
		/// <param name="message">Message to send to the first instance</param>
		public static void SendMessage(IntPtr hwnd, string message)
        {
            var data = Encoding.Unicode.GetBytes(message);

            var cds = new COPYDATASTRUCT
            {
                dwData = IntPtr.Zero,
                lpData = message,
                cbData = data.Length + 2
            };

            // A non-zero return is treated as failure here, so the receiving window must return
            // zero after handling the message.
            if (SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref cds) != 0)
            {
                // Error has ocurred (SendMessage returns non-zero).
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public static string GetMessage(int message, IntPtr lParam)
        {
            if (message == WM_COPYDATA)
            {
                try
                {
                    COPYDATASTRUCT cds = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
                    // The string is copied before returning because the struct memory only lives
                    // for the duration of the message.
                    return String.Copy(cds.lpData);
                }
                catch
                {
                    // Any marshalling failure yields null, as do messages other than WM_COPYDATA;
                    // callers must check for null.
                    return null;
                }
            }

            return null;
        }
    }
}
