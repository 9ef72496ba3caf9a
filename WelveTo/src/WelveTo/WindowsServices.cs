/*
 * Adds the WS_EX_TRANSPARENT bit to a native window's extended style. It keeps the window's other
 * extended-style bits by reading the current value with GetWindowLong and OR-ing the flag into it
 * before calling SetWindowLong.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;

namespace WelveTo
{
    public static class WindowsServices
    {
        const int WS_EX_TRANSPARENT = 0x00000020;
        const int GWL_EXSTYLE = (-20);
        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hwnd, int index);
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);
        public static void SetWindowExTransparent(IntPtr hwnd)
        {
            var extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT);
        }
    }
}
