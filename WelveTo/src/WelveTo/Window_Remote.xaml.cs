using System.IO;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls;

namespace WelveTo
{
    /// <summary>
    /// Shows the screen frames of a remote session as they arrive.
    /// </summary>
    public partial class Window_Remote : MetroWindow
    {
        public Window_Remote()
        {
            InitializeComponent();
        }

        /// <summary>
        /// frame holds the bytes of one image file (PNG, JPEG, BMP); bytes that are no image make
        /// the decoder throw.
        /// </summary>
        public void TampilkanFrame(byte[] frame)
        {
            BitmapImage gambar = new BitmapImage();
            using (MemoryStream stream = new MemoryStream(frame))
            {
                gambar.BeginInit();
                gambar.CacheOption = BitmapCacheOption.OnLoad;
                gambar.StreamSource = stream;
                gambar.EndInit();
            }
            image_layar.Source = gambar;
        }
    }
}
