/*
 * Code-behind for a WPF window that hands its native handle to a helper and places itself at the
 * bottom-right corner of the desktop work area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace WelveTo {
    public partial class Window_HUD_diremote : Window {

        public Window_HUD_diremote() {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            // The native handle first exists at OnSourceInitialized, so the helper is called here.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            WindowsServices.SetWindowExTransparent(handle);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Rect workingArea = SystemParameters.WorkArea;
            // Work area excludes the taskbar; e.g. Right 1920 minus Width 300 gives Left 1620.
            this.Left = (workingArea.Right - this.Width);
            this.Top = (workingArea.Bottom - this.Height);
        }

    }

}
