/*
 * Restores a minimized WPF or MahApps Metro window by reading its native handle from the window's
 * HwndSource and calling user32 ShowWindow with the restore command. Both public methods take the
 * same steps.
 */
using MahApps.Metro.Controls;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace ChatClient
{
    public static class Win32
    {
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);

        public static void Unminimize(Window window)
        {
            // The window must already have a presentation source, which it gets once shown;
            // otherwise the cast yields null and reading Handle throws.
            var hwnd = (PresentationSource.FromVisual(window) as System.Windows.Interop.HwndSource).Handle;
            ShowWindow(hwnd, ShowWindowCommands.Restore);
        }

        public static void UnminimizeMetro(MetroWindow window)
        {
            var hwnd = (PresentationSource.FromVisual(window) as System.Windows.Interop.HwndSource).Handle;
            ShowWindow(hwnd, ShowWindowCommands.Restore);
        }

        /// <summary>
        /// Holds only the one command used here; 9 is the Win32 restore value.
        /// </summary>
        enum ShowWindowCommands
        {
            Restore = 9
        }
    }
}
