// Stand-in for the CachedImage library: an Image whose picture comes from FileCache.
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CachedImage
{
    public class Image : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty ImageUrlProperty =
            DependencyProperty.Register("ImageUrl", typeof(string), typeof(Image), new PropertyMetadata(null, OnImageUrlChanged));

        public string ImageUrl
        {
            get { return (string)GetValue(ImageUrlProperty); }
            set { SetValue(ImageUrlProperty, value); }
        }

        /// <summary>
        /// The picture is fetched off the UI thread and shown there; a URL that cannot be fetched
        /// or read leaves the image empty.
        /// </summary>
        private static void OnImageUrlChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            Image image = (Image)element;
            string url = (string)e.NewValue;
            image.Source = null;
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            FileCache.Fetch(url).ContinueWith(task =>
            {
                if (!task.IsFaulted)
                {
                    image.Dispatcher.BeginInvoke(new Action(() => image.Show(url, task.Result)));
                }
            });
        }

        private void Show(string url, string path)
        {
            if (ImageUrl != url)
            {
                return;
            }
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(path);
                bitmap.EndInit();
                Source = bitmap;
            }
            catch (Exception)
            {
            }
        }
    }
}
