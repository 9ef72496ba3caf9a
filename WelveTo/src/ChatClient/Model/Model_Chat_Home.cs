/*
 * Backs one chat-list entry for WPF binding: plain message fields plus properties that turn raw
 * values into display text and visibility (status letter, time or day label, unread badge,
 * placeholder icon) and raise PropertyChanged for the dependent names. Several display getters
 * compute from other fields instead of returning their own backing field, so the setters of the
 * source values are what notify bindings. A profile picture is loaded when FotoDownloadManual or
 * Url is set: SetImage resets state and resolves the URL's service point on a thread-pool thread.
 * It then queues InitializeImage on this object's Dispatcher, whose BitmapImage events update
 * ProgressX and IsDownloading.
 */
using SQLite;
using System;
using System.Windows;
using System.Windows.Media;
using WelveTo;
using System.Windows.Threading;
using System.Net;
using System.Windows.Media.Imaging;
using ChatClient;

namespace ChatClient.Model
{
    /// <summary>
    /// Inherits DispatcherObject so the Dispatcher of the creating thread is captured; SetImage
    /// relies on it to build the bitmap on that thread, so instances that download pictures must be
    /// created on the UI thread.
    /// </summary>
    public class Model_Chat_Home : DispatcherObject, System.ComponentModel.INotifyPropertyChanged
    {
        public string KodeChat { get; set; }
        public DateTime SentTime { get; set; }
        public string UserID { get; set; }
        public string _Nama;
        public string Nama
        {
            get { return _Nama; }
            set
            {
                if (_Nama != value)
                {
                    _Nama = value;
                    OnPropertyChanged("Nama");
                }
            }
        }
        public string SourceID { get; set; }
        public string DestinationID { get; set; }
        public string _Pesan;
        public string Pesan
        {
            get { return _Pesan; }
            set
            {
                if (_Pesan != value)
                {
                    _Pesan = value;
                    OnPropertyChanged("Pesan");
                }
            }

        }

        /// <summary>
        /// Backing field of Status; it is public and starts empty, so writing it directly skips
        /// StatusText and all notifications.
        /// </summary>
        public string Stat = "";
        /// <summary>
        /// Only D, R and S are kept as display text, letter for letter; any other value, including
        /// an empty string, blanks StatusText. StatusText's own setter already raises its name, so
        /// a binding may see StatusText raised twice for one change.
        /// </summary>
        public string Status
        {
            get { return Stat; }
            set
            {
                if (Stat != value)
                {
                    Stat = value;

                    if (Stat == "D")
                    {
                        StatusText = "D";
                    }
                    else if (Stat == "R")
                    {
                        StatusText = "R";
                    }
                    else if (Stat == "S")
                    {
                        StatusText = "S";
                    }
                    else
                    {
                        StatusText = "";
                    }
                    OnPropertyChanged("Status");
                    OnPropertyChanged("StatusText");
                }
            }
        }
        public string StatText = "";
        public string StatusText
        {
            get { return StatText; }
            set
            {
                if (StatText != value)
                {
                    StatText = value;
                    OnPropertyChanged("StatusText");
                }
            }
        }

        public DateTime DeliveredTime { get; set; }
        public DateTime ReadTime { get; set; }
        public DateTime _CreateDate;
        /// <summary>
        /// Setting this stores only the clock part as HH:mm in CreateDateText, e.g. 14:05. No
        /// change is raised for CreateDate itself, and when two dates share a clock time the text,
        /// and so the notification, stays the same.
        /// </summary>
        public DateTime CreateDate
        {
            get { return _CreateDate; }
            set
            {
                if (_CreateDate != value)
                {
                    _CreateDate = value;
                    CreateDateText = _CreateDate.ToString("HH:mm");
                }
            }
        }
        public string _CreateDateText;
        public string CreateDateText
        {
            get {
                // The label is chosen against DateTime.Now each time the getter runs: today
                // returns the stored HH:mm text, the day before returns Yesterday, and any other
                // day returns month and day from _CreateDate. For example, a message from two days
                // back at 14:05 reads as its MM/dd, not 14:05.
                if (CreateDate.Date == DateTime.Now.Date) { 
                    return _CreateDateText; 
                }else if (CreateDate.Date == DateTime.Now.Date.AddDays(-1))
                {    
                    return "Yesterday";
                }else
                {
                    return _CreateDate.ToString("MM/dd");
                }
            }
            set
            {
                if (_CreateDateText != value)
                {
                    _CreateDateText = value;
                    OnPropertyChanged("CreateDateText");
                }
            }
        }
        public string KodeIMG { get; set; }
        public string Caption { get; set; }
        public string KodeFILE { get; set; }
        public string Ekstensi { get; set; }
        public string _KodeCompany = "";
        /// <summary>
        /// Changing this or KodeGrup raises no notification, so a bound FotoBitmap, which is chosen
        /// from both codes, is not refreshed by these setters.
        /// </summary>
        public string KodeCompany
        {
            get { return _KodeCompany; }
            set
            {
                if (_KodeCompany != value)
                {
                    _KodeCompany = value;
                }
            }
        }
        public string _KodeGrup = "";
        public string KodeGrup
        {
            get { return _KodeGrup; }
            set
            {
                if (_KodeGrup != value)
                {
                    _KodeGrup = value;
                }
            }
        }
        public string KodePrivat { get; set; }
        public string AksiP2P { get; set; }

        public int _Progress;
        /// <summary>
        /// Separate from ProgressX, which the picture download drives; nothing in this class writes
        /// Progress.
        /// </summary>
        public int Progress
        {
            get { return _Progress; }
            set
            {
                if (_Progress != value)
                {
                    _Progress = value;
                    OnPropertyChanged("Progress"); 
                }
            }
        }
        public bool IsSenderP2P { get; set; }

        public int _JmlPesanBaru=0;
        public int JmlPesanBaru
        {
            get { return _JmlPesanBaru; }
            set
            {
                if (_JmlPesanBaru != value)
                {
                    _JmlPesanBaru = value;
                    // Caps the badge text: 12 shows 9+, 3 shows 3, and 0 or a negative count shows
                    // an empty string with the badge collapsed.
                    if(_JmlPesanBaru >9){
                        JmlPesanBaruText = "9+";
                        IsVisiblePesanBaru = Visibility.Visible;
                    }else if (_JmlPesanBaru <=9 && _JmlPesanBaru > 0)
                    {
                        JmlPesanBaruText = _JmlPesanBaru + "";
                        IsVisiblePesanBaru = Visibility.Visible;
                    }else{
                        JmlPesanBaruText = "";
                        IsVisiblePesanBaru = Visibility.Collapsed;
                    }
                    // All three names are raised because the text and visibility getters both read
                    // from this count.
                    OnPropertyChanged("JmlPesanBaru");
                    OnPropertyChanged("JmlPesanBaruText");
                    OnPropertyChanged("IsVisiblePesanBaru");
                }
            }
        }
        public string _JmlPesanBaruText="";
        public string JmlPesanBaruText
        {
            get { return _JmlPesanBaruText; }
            set
            {
                if (_JmlPesanBaruText != value)
                {
                    _JmlPesanBaruText = value;
                    OnPropertyChanged("JmlPesanBaruText");
                    OnPropertyChanged("IsVisiblePesanBaru");
                }
            }
        }
        public Visibility _IsVisiblePesanBaru;
        public Visibility IsVisiblePesanBaru
        {
            get
            {
                // Computed from _JmlPesanBaru, not from _IsVisiblePesanBaru: any count above zero
                // is Visible. A value written through the setter only decides whether a change is
                // raised and is never read back.
                if (_JmlPesanBaru > 9)
                {
                    return Visibility.Visible;
                }
                else if (_JmlPesanBaru <= 9 && _JmlPesanBaru > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                if (!_IsVisiblePesanBaru.Equals(value))
                {
                    _IsVisiblePesanBaru = value;
                    OnPropertyChanged("IsVisiblePesanBaru");
                }
            }
        }

        public Visibility _IsVisibleIconStatus;
        public Visibility IsVisibleIconStatus
        {
            get
            {
                // Both branches return Collapsed, so the icon is hidden whatever SourceID is; the
                // value stored by the setter is not read back.
                if (SourceID.Equals(Setting_variabel.UserID))
                {
                    return Visibility.Collapsed; 
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                if (!_IsVisibleIconStatus.Equals(value))
                {
                    _IsVisibleIconStatus = value;
                    OnPropertyChanged("IsVisibleIconStatus");
                }
            }
        }
        #region Foto Profile
        /// <summary>
        /// Shares _FotoUrl with FotoDownloadManual but starts no download; setting it only raises
        /// Foto and FotoBitmap.
        /// </summary>
        public string Foto
        {
            get { return _FotoUrl; }
            set
            {
                if (_FotoUrl != value)
                {
                    _FotoUrl = value;
                    OnPropertyChanged("Foto");
                    OnPropertyChanged("FotoBitmap");
                }
            }
        }
        /// <summary>
        /// Setting a new value here is what starts loading the picture through SetImage, which
        /// reads the URL back through Foto.
        /// </summary>
        public string FotoDownloadManual
        {
            get { return _FotoUrl; }
            set
            {
                if (_FotoUrl != value)
                {
                    _FotoUrl = value;
                    SetImage();
                    OnPropertyChanged("FotoDownloadManual");
                    OnPropertyChanged("FotoBitmap");
                }
            }
        }

        public string _FotoUrl;
        public string _FotoBitmap;
        public string FotoBitmap
        {
            get
            {
                // Returns a built-in pack URI chosen only by the two codes: both empty gives the
                // user icon, a company code with no group gives the public-account icon, and any
                // group code gives the group icon. _FotoUrl and _FotoBitmap are not read here.
                if (KodeCompany.Equals("") && KodeGrup.Equals(""))
                {
                    return img_user;
                }
                else if (!KodeCompany.Equals("") && KodeGrup.Equals(""))
                {
                    return img_publicaccount;
                }
                else
                {
                    return img_grup;
                }
            }
            set
            {
                if (_FotoBitmap != value)
                {
                    _FotoBitmap = value;
                    OnPropertyChanged("FotoBitmap");
                }
            }
        }

        #endregion
        public string img_user = "pack://application:,,,/Gambar/user2.png";
        public string img_publicaccount = "pack://application:,,,/Gambar/company2.png";
        public string img_grup = "pack://application:,,,/Gambar/grup.png";


        #region Property Image

        /// <summary>
        /// Setting a different Uri also calls SetImage, but the download itself uses the Foto
        /// string, not this Uri.
        /// </summary>
        public System.Uri Url
        {
            get { return _url; }
            set
            {
                if (_url == value)
                    return;

                _url = value;
                OnPropertyChanged("Url");
                SetImage();
            }
        }

        private ImageSource _image;
        /// <summary>
        /// Private setter: only SetImage, which clears it, and InitializeImage, which assigns the
        /// new bitmap, change it.
        /// </summary>
        public ImageSource Image
        {
            get { return _image; }
            private set
            {
                if (_image == value)
                    return;

                _image = value;
                OnPropertyChanged("Image");
            }
        }

        private bool _downloading;
        public bool IsDownloading
        {
            get { return _downloading; }
            private set
            {
                if (_downloading == value)
                    return;

                _downloading = value;
                OnPropertyChanged("IsDownloading");
            }
        }

        private int _progressX;
        /// <summary>
        /// Percent of the current picture download; SetImage resets it to 0 and OnDownloadProgress
        /// updates it.
        /// </summary>
        public int ProgressX
        {
            get { return _progressX; }
            set
            {
                if (_progressX == value)
                    return;

                _progressX = value;
                OnPropertyChanged("ProgressX");
            }
        }

        #endregion

        #region Property Binding

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises on the calling thread. In SetImage's failure path the thread-pool callback sets
        /// IsDownloading, so handlers can run off the UI thread there.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region PropertyImage Method

        private System.Uri _url;

        /// <summary>
        /// Resets the picture state first so an earlier image and its progress do not linger; an
        /// empty Foto leaves IsDownloading false and ends here.
        /// </summary>
        private void SetImage()
        {
            Image = null;
            ProgressX = 0;
            IsDownloading = !Foto.Equals("");

            if (!Foto.Equals(""))
            {
                var url = this.Foto;

                // To prevent blocking on the UI thread while DNS is being 
                // resolved (i.e. if the URI being used is not loopback) 
                // we need to initialize the ServicePoint first. 
                Action primeServicePoint = () =>
                {
                    ServicePointManager.FindServicePoint(url, WebRequest.DefaultWebProxy);
                };

                // The callback runs on a thread-pool thread. EndInvoke surfaces any exception from
                // the lookup (a Foto that is not an absolute URL), which ends the download there;
                // otherwise the bitmap is created through this object's Dispatcher so it belongs
                // to the UI thread.
                primeServicePoint.BeginInvoke(ar =>
                {
                    try
                    {
                        primeServicePoint.EndInvoke(ar);
                    }
                    catch (Exception)
                    {
                        IsDownloading = false;
                        return;
                    }
                    Dispatcher.BeginInvoke(new Action(InitializeImage));
                }, null);
            }
        }

        /// <summary>
        /// Handlers are attached before BeginInit so no progress, completion or failure event of
        /// this load is missed. UriSource and the cache settings must be set between BeginInit and
        /// EndInit, and EndInit starts the load.
        /// </summary>
        private void InitializeImage()
        {
            var image = new BitmapImage();
            image.DownloadProgress += OnDownloadProgress;
            image.DownloadFailed += OnDownloadOrDecodeFailed;
            image.DownloadCompleted += OnDownloadCompleted;
            image.DecodeFailed += OnDownloadOrDecodeFailed;
            image.BeginInit();
            image.UriSource = new Uri(Foto);
            // No bitmap caching, no in-process image cache and a cache-bypassing request policy
            // force a fresh download every time, so a changed picture at the same URL is picked up.
            image.CacheOption = BitmapCacheOption.None;
            image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            image.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
            image.EndInit();
            // The bitmap is published while it may still be downloading; IsDownloading turns false
            // later, from the completed or failed handler.
            Image = image;
        }

        private void OnDownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            ProgressX = e.Progress;
        }

        /// <summary>
        /// Serves both download and decode failures. Image keeps the bitmap it was given, and its
        /// name is raised again so bindings re-read it.
        /// </summary>
        private void OnDownloadOrDecodeFailed(object sender, ExceptionEventArgs e)
        {
            IsDownloading = false;
            Console.WriteLine(e.ErrorException);
            OnPropertyChanged("Image");
        }

        /// <summary>
        /// Clears IsDownloading only; ProgressX keeps the last value OnDownloadProgress reported.
        /// </summary>
        private void OnDownloadCompleted(object sender, EventArgs e)
        {
            IsDownloading = false;
        }

        #endregion
    }
}
