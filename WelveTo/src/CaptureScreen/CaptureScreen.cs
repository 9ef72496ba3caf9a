/*
 * Captures the primary screen into a managed Bitmap through Win32 calls. GetDesktopImage takes the
 * desktop window's device context and builds a memory context and a compatible bitmap of screen
 * size. It copies pixels across with BitBlt, then releases both contexts. Finally it converts the
 * native bitmap to a Bitmap and deletes the native one. The two PlatformInvoke classes only
 * declare the native entry points, and SIZE carries the width and height.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace CaptureScreen
{
    public class CaptureScreen
    {
        public static Bitmap GetDesktopImage()
        {
            SIZE size;

            IntPtr hDesk = PlatformInvokeUSER32.GetDesktopWindow();
            IntPtr hSrce = PlatformInvokeUSER32.GetDC(hDesk);
            IntPtr hDest = PlatformInvokeGDI32.CreateCompatibleDC(hSrce);
            IntPtr hBmp;
            
            IntPtr hOldBmp;

            // Indices 0 and 1 give the primary monitor's width and height in pixels, so other
            // monitors of a multi-monitor desktop are not captured.
            size.cx = PlatformInvokeUSER32.GetSystemMetrics(0);
            size.cy = PlatformInvokeUSER32.GetSystemMetrics(1);


            hBmp = PlatformInvokeGDI32.CreateCompatibleBitmap(hSrce, size.cx, size.cy);
            // A zero handle means the bitmap could not be created, so control drops to the cleanup
            // below and null is returned.
            if (hBmp != IntPtr.Zero)
            {
                // BitBlt only draws into the bitmap while it is selected into the memory context;
                // the previous object is kept so it can be put back first.
                hOldBmp = PlatformInvokeGDI32.SelectObject(hDest, hBmp);
                PlatformInvokeGDI32.BitBlt(hDest, 0, 0, size.cx, size.cy, hSrce, 0, 0, 
                        PlatformInvokeGDI32.SRCCOPY);
                PlatformInvokeGDI32.SelectObject(hDest, hOldBmp);
                PlatformInvokeGDI32.DeleteDC(hDest);
                PlatformInvokeUSER32.ReleaseDC(PlatformInvokeUSER32.GetDesktopWindow(), hSrce);

                // FromHbitmap builds its own copy, so the native bitmap can be deleted on the next
                // line.
                Bitmap bitmap = System.Drawing.Image.FromHbitmap(hBmp);
                PlatformInvokeGDI32.DeleteObject(hBmp);
                
                System.GC.Collect();
                return bitmap;
            }

            PlatformInvokeGDI32.DeleteDC(hDest);
            PlatformInvokeUSER32.ReleaseDC(PlatformInvokeUSER32.GetDesktopWindow(), hSrce);
            return null;
        }
    }

    public class PlatformInvokeGDI32
    {
        public const int SRCCOPY = 0x00CC0020;

        [DllImport("gdi32.dll")]
        public static extern IntPtr DeleteDC(IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr DeleteObject(IntPtr hDc);

        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSource, int xSrc, int ySrc, int RasterOp);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr bmp);
    }

    public class PlatformInvokeUSER32
    {
        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll", EntryPoint = "GetDC")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public int cx;
        public int cy;
    }
}
