/*
 * The mouse handlers run as one press–drag–release sequence. The press fixes the start corner awal
 * and captures the mouse, and each move reshapes rect_pilih through AturKotak. The release turns
 * the rectangle into screen pixels, hides the overlay, copies that part of the screen into a PNG
 * and passes its path to SimpanPath. The window closes after the release whether or not a file was
 * written.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelveTo;

namespace ChatClient
{
    /// <summary>
    /// Full-screen overlay: the area dragged with the mouse is saved as a PNG in
    /// C:\tmp\screenshot, and its path is left in PathScreenshot of the chat window registered for
    /// the same UserIDTujuan. Escape closes it without a capture, leaving PathScreenshot "".
    /// </summary>
    public partial class Window_Screenshot : Window
    {
        private readonly string userIdTujuan;
        private System.Windows.Point awal;
        /// <summary>
        /// Guards the release handler, so a button release without a press in this window does
        /// nothing.
        /// </summary>
        private bool sedangPilih = false;

        public Window_Screenshot(string userIdTujuan)
        {
            InitializeComponent();
            this.userIdTujuan = userIdTujuan;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            awal = e.GetPosition(this);
            sedangPilih = true;
            // With the mouse captured, moves and the release still reach this window when the
            // pointer leaves it.
            CaptureMouse();
            AturKotak(awal);
            rect_pilih.Visibility = Visibility.Visible;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (sedangPilih)
            {
                AturKotak(e.GetPosition(this));
            }
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!sedangPilih)
            {
                return;
            }
            sedangPilih = false;
            ReleaseMouseCapture();

            // PointToScreen converts the window's device-independent units to physical screen
            // pixels, so at 150% scaling a 100×80 selection becomes 150×120 pixels.
            System.Windows.Point kiriAtas = PointToScreen(new System.Windows.Point(Canvas.GetLeft(rect_pilih), Canvas.GetTop(rect_pilih)));
            System.Windows.Point kananBawah = PointToScreen(new System.Windows.Point(Canvas.GetLeft(rect_pilih) + rect_pilih.Width, Canvas.GetTop(rect_pilih) + rect_pilih.Height));
            // A click without a drag gives a width or height of 0, which skips the capture.
            int lebar = (int)(kananBawah.X - kiriAtas.X);
            int tinggi = (int)(kananBawah.Y - kiriAtas.Y);
            Hide();

            if (lebar > 0 && tinggi > 0)
            {
                string folderpath = @"C:\tmp\screenshot";
                Directory.CreateDirectory(folderpath);
                string filepath = Path.Combine(folderpath, Setting_variabel.generate_namascreenshot() + ".png");
                using (Bitmap b = new Bitmap(lebar, tinggi))
                {
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        // Copies from the selection's top-left screen point into the bitmap's
                        // origin.
                        g.CopyFromScreen((int)kiriAtas.X, (int)kiriAtas.Y, 0, 0, new System.Drawing.Size(lebar, tinggi));
                    }
                    b.Save(filepath, System.Drawing.Imaging.ImageFormat.Png);
                }
                SimpanPath(filepath);
            }
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void AturKotak(System.Windows.Point titik)
        {
            // Min and Abs let the drag go in any direction: from awal (200,150) to (120,190) gives
            // left 120, top 150, width 80 and height 40.
            Canvas.SetLeft(rect_pilih, Math.Min(awal.X, titik.X));
            Canvas.SetTop(rect_pilih, Math.Min(awal.Y, titik.Y));
            rect_pilih.Width = Math.Abs(titik.X - awal.X);
            rect_pilih.Height = Math.Abs(titik.Y - awal.Y);
        }

        private void SimpanPath(string filepath)
        {
            // Each chat window of any of the three kinds whose UserIDTujuan matches gets the path;
            // if none matches, the file stays on disk but no window learns of it.
            Setting_variabel.list_window_chat.FindAll(bk => bk.UserIDTujuan == userIdTujuan).ForEach(bk => bk.PathScreenshot = filepath);
            Setting_variabel.list_window_chat_grup.FindAll(bk => bk.UserIDTujuan == userIdTujuan).ForEach(bk => bk.PathScreenshot = filepath);
            Setting_variabel.list_window_chat_publicaccount_V2.FindAll(bk => bk.UserIDTujuan == userIdTujuan).ForEach(bk => bk.PathScreenshot = filepath);
        }
    }
}
