/*
 * Declares the Win32 SendMessage call from user32.dll, which sends a message to a window by
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Galranex.MailServer.Utils
{
    public static class WindowsUtils
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);
    }
}
