/*
 * Shows one conversation with a single contact within a company and group scope, backed by a local
 * SQLite HistoryChat table and a shared network connection. On construction it loads matching
 * history rows, turns them into Model_Chat items on the UI thread and appends them to the bound
 * list_chat collection. Outgoing text is sent through Setting_variabel.KoneksiUtama and appended
 * locally; other code pushes incoming messages, files and status changes through AddPaketCHAT,
 * AddPaketFILE and UpdateStatusChat. Every append scrolls to the bottom: while the window is
 * active, unread messages from the contact are marked "R" and a read packet is sent for each,
 * otherwise the window shakes and a fading overlay flashes. Activation also marks stored rows as
 * read and raises AdaUpdateIsRead.
 */
using MahApps.Metro;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ChatClient.Model;
using System.Windows.Threading;
using WelveTo;

namespace ChatClient
{
    /// <summary>
    /// Interaction logic for window_chat_company.xaml
    /// </summary>
    public partial class Window_Chat_Company : MahApps.Metro.Controls.MetroWindow, System.ComponentModel.INotifyPropertyChanged
    {
        private string _UserIDTujuan;
        private string _NamaIDTujuan;
        private string _StatusProfil;
        private string _KodeCompany;
        private string _KodeGrup;
        private string _Foto;

        public static readonly DependencyProperty MyTitleProperty =
           DependencyProperty.Register("MyTitle2", typeof(string), typeof(Window_Chat_Company));

        public static readonly DependencyProperty MyFotoProperty =
          DependencyProperty.Register("MyFoto2", typeof(string), typeof(Window_Chat_Company));

        /// <summary>
        /// The wrapper stores the value in the dependency property and also raises
        /// INotifyPropertyChanged, so both binding paths see a change made through this setter.
        /// </summary>
        public string MyTitle2
        {
            get { return (string)GetValue(MyTitleProperty); }
            set
            {
                SetValue(MyTitleProperty, value);
                OnPropertyChanged("MyTitle2");
            }
        }

        public string MyFoto2
        {
            get { return (string)GetValue(MyFotoProperty); }
            set
            {
                SetValue(MyFotoProperty, value);
                OnPropertyChanged("MyFoto2");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private long SIZE_ATTACH_FILE = 0;
        private string PATH_ATTACH_FILE = "";
        private string CAPTION_ATTACH_FILE = "";
        private string EKSTENSI_ATTACH_FILE = "";
        private int ModeClickedBtn = 0;

        private DispatcherTimer timer;

        /// <summary>
        /// Row shape for the history query; sqlite-net maps result columns to these properties by
        /// name, so each selected column or alias must match a property here. IsClickedAksi and
        /// IsFinishedDownload are bools here but Visibility on Model_Chat, and
        /// PanggilAmbilDaftarChat converts them.
        /// </summary>
        public class IsiDaftarChat
        {
            public string KodeChat { get; set; }
            public string SourceID { get; set; }
            public string DestinationID { get; set; }
            public string Pesan { get; set; }
            public string Status { get; set; }
            public DateTime DeliveredTime { get; set; }
            public DateTime ReadTime { get; set; }
            public DateTime CreateDate { get; set; }
            public string KodeIMG { get; set; }

            public string Caption { get; set; }
            public string KodeFILE { get; set; }
            public string Ekstensi { get; set; }
            public string KodeCompany { get; set; }
            public string KodeGrup { get; set; }
            public string KodePrivat { get; set; }

            public string AksiP2P { get; set; }
            public string Path { get; set; }
            public string PathFinal { get; set; }
            public int Progress { get; set; }
            public string StatusProgres { get; set; }
            public bool IsSenderP2P { get; set; }
            public bool IsClickedAksi { get; set; }
            public bool IsFinishedDownload { get; set; }
            public string Nama { get; set; }
        }

        ObservableCollection<Model_Chat> list_chat = new ObservableCollection<Model_Chat>();
        /// <summary>
        /// Starts true and is toggled by the Activated and Deactivated handlers;
        /// ScrollListViewOtomatis reads it to choose between sending read receipts and drawing
        /// attention.
        /// </summary>
        bool WIN_AKTIF = true;

        public Window_Chat_Company(string userid, string namaid, string statusprofil, string foto, string gender,string kodecomp, string kodegrup,bool IsStaff)
        {
            _UserIDTujuan = userid;
            _NamaIDTujuan = namaid;
            _StatusProfil = statusprofil;
            _Foto = foto;
            _KodeCompany = kodecomp;
            _KodeGrup = kodegrup;
            Console.WriteLine("KODECOM:" + kodecomp);
            Console.WriteLine("KODEGRUP:" + kodegrup);
            // InitializeComponent must run before any named element such as grid_allow or
            // label_status is touched below.
            InitializeComponent();

            ThemeManager.ChangeAppStyle(this,
                                    ThemeManager.GetAccent("Orange"),
                                    ThemeManager.GetAppTheme("BaseLight"));

            if(IsStaff==true)
            {
                grid_allow.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                grid_allow.Visibility = System.Windows.Visibility.Hidden;
            }

            // With the window as its own DataContext, bindings with no explicit source resolve
            // against properties such as MyTitle2 and MyFoto2.
            this.DataContext = this;
            MyTitle2 = namaid ?? "";
            MyFoto2 = foto ?? "";

            label_status.Content = statusprofil;
            label_gender.Content = gender;
            if (statusprofil.Equals(""))
            {
                label_status.Visibility = Visibility.Hidden;
            }
            // The collection is bound before loading starts, so rows appear as they are added
            // rather than all at once.
            listview_chat.ItemsSource = list_chat;

            grid_flip.Opacity = 0;
            grid_flip.Visibility = Visibility.Hidden;

            // Returns to the constructor at its first real await; rows are queued at Background
            // priority and are added after the constructor has finished.
            PanggilAmbilDaftarChat();
            Update_Pesan_IsRead();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            listview_chat.SelectedItem = null;
        }

        /// <summary>
        /// Skips items already marked "R", so a later delivered-type status never overwrites a read
        /// mark. Every item with the given code is updated, and a null status is stored as an empty
        /// string.
        /// </summary>
        public void UpdateStatusChat(string kodepesan, string status)
        {
            var result = list_chat.Where(z => !z.Status.Equals("R") && z.KodeChat == kodepesan);
            if (result != null)
            {
                foreach (Model_Chat item in result.ToList())
                {
                    item.Status = status ?? "";
                    Console.WriteLine(">>> update status " + kodepesan + " = " + status);
                }
            }
        }

        /// <summary>
        /// Marks each not-yet-read message whose sender is the contact as "R" and sends one packet
        /// per message; three unread incoming messages give three packets. Runs on every append
        /// while the window is active and on each activation.
        /// </summary>
        public void KirimStatusDiRead()
        {
            var result = list_chat.Where(z => !z.Status.Equals("R") && z.SourceID == _UserIDTujuan);
            if (result != null)
            {
                foreach (Model_Chat item in result.ToList())
                {
                    item.Status = "R";
                    Console.WriteLine(">>> kirim status R untuk " + item.KodeChat);

                    Setting_variabel.KoneksiUtama.KirimPaketPOST(_UserIDTujuan ?? "", "R", item.KodeChat, _UserIDTujuan, Setting_variabel.UserID, _KodeCompany, _KodeGrup);
                }
            }
        }

        private void Update_Pesan_IsRead()
        {
            // The false argument tells sqlite-net to store DateTime values as text rather than
            // ticks.
            using (var koneksi_sqlite = new SQLite.SQLiteConnection(
                Setting_variabel.dbPath, false))
            {
                // The LIKE pattern matches any KodeChat containing the contact ID followed by a
                // slash; for contact u42 it is %u42/%. Null company and group codes become empty
                // strings because a parameter bound as NULL would never compare equal.
                koneksi_sqlite.Execute("update HistoryChat set IsRead=1 " +
                    " where KodeChat like ? and KodeCompany=?" +
                    " and KodeGrup=? and IsRead=0",
                    "%" + _UserIDTujuan + "/%", _KodeCompany ?? "", _KodeGrup ?? "");

                koneksi_sqlite.Close();

                // The event is raised after the update whether or not any row changed, carrying
                // the contact, company and group so subscribers know which conversation was read.
                AdaUpdateIsReadArgs eventObject = new AdaUpdateIsReadArgs();
                eventObject.UserID = _UserIDTujuan;
                eventObject.KodeCompany = _KodeCompany;
                eventObject.KodeGrup = _KodeGrup;
                OnAdaUpdateIsRead(eventObject);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it and any exception is not returned to them. Each
        /// row is converted on the UI thread because list_chat is bound to the list view.
        /// </summary>
        public async void PanggilAmbilDaftarChat()
        {
            var data_sementara = await Ambil_Daftar_Chat();
            await Task.Factory.StartNew(() =>
            {
                if (data_sementara != null)
                {

                    foreach (var item_sementara in data_sementara)
                    {
                        IsiDaftarChat s = item_sementara;
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    Model_Chat item = new Model_Chat();
                                    item.KodeChat = s.KodeChat;
                                    item.SourceID = s.SourceID;
                                    item.DestinationID = s.DestinationID;
                                    item.Pesan = s.Pesan;
                                    item.Status = s.Status;
                                    item.DeliveredTime = s.DeliveredTime;
                                    item.ReadTime = s.ReadTime;
                                    item.CreateDate = s.CreateDate;
                                    item.KodeIMG = s.KodeIMG;

                                    item.Caption = s.Caption;
                                    item.KodeFILE = s.KodeFILE;
                                    item.Ekstensi = s.Ekstensi;
                                    item.KodeCompany = s.KodeCompany;
                                    item.KodeGrup = s.KodeGrup;
                                    item.KodePrivat = s.KodePrivat;

                                    item.AksiP2P = s.AksiP2P;
                                    item.Path = s.Path;
                                    item.PathFinal = s.PathFinal;
                                    item.Progress = s.Progress;
                                    item.StatusProgres = s.StatusProgres;
                                    item.IsSenderP2P = s.IsSenderP2P;
                                    item.Nama = s.Nama;
                                    // This already runs on the UI thread, so the inner Invoke runs
                                    // inline; reading MyFoto2 needs that thread because it is a
                                    // dependency property.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                item.Foto = MyFoto2;
                                            }));
                                    item.IsClickedAksi = Visibility.Collapsed;

                                    if (s.IsFinishedDownload == true)
                                    {
                                        item.IsFinishedDownload = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.IsFinishedDownload = Visibility.Collapsed;
                                    }

                                    list_chat.Add(item);
                                    // Called once per loaded row; while the window is active this
                                    // also sends read packets for unread incoming history.
                                    ScrollListViewOtomatis();
                                }));
                    }
                }


            });
        }

        /// <summary>
        /// Has no await inside, so the query runs on the calling thread and the returned task is
        /// already complete.
        /// </summary>
        public async Task<List<IsiDaftarChat>> Ambil_Daftar_Chat()
        {
            List<IsiDaftarChat> list = new List<IsiDaftarChat>();

            using (var koneksi_sqlite = new SQLite.SQLiteConnection(
                Setting_variabel.dbPath, false))
            {
                string uid = Setting_variabel.UserID ?? "";
                // The Nama column resolves the other party, which is DestinationID when the
                // current user sent the row and SourceID otherwise. It looks that ID up first in
                // MasterTeman, then in MasterDaftarPengguna, and falls back to 'Someone'. uid is
                // passed four times because that expression has four positional placeholders,
                // followed by the filter values in order.
                list = koneksi_sqlite.Query<IsiDaftarChat>("select distinct h.KodeChat,h.SourceID,h.DestinationID,h.Pesan,h.Status,h.DeliveredTime,h.ReadTime,h.CreateDate,h.KodeIMG,h.Caption,h.KodeFILE,h.Ekstensi,h.KodeCompany,h.KodeGrup,h.KodePrivat,h.AksiP2P,h.Path,h.PathFinal,h.Progress,h.StatusProgres,h.IsSenderP2P,h.IsClickedAksi,h.IsFinishedDownload" +
                    ",( case when (select Nama from MasterTeman where UserID=(case when h.SourceID=? then h.DestinationID  else  h.SourceID end)) is NULL then (case when (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID=? then h.DestinationID  else  h.SourceID end)) is NULL then  'Someone' else (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID=? then h.DestinationID  else  h.SourceID end)) end) else (select Nama from MasterTeman where UserID=(case when h.SourceID=? then h.DestinationID  else  h.SourceID end))  end) as Nama" +
                    " from HistoryChat h where KodeChat like ? and h.KodeCompany=? and h.KodeGrup=? order by CreateDateText  asc",
                    uid, uid, uid, uid, "%" + _UserIDTujuan + "/%", _KodeCompany ?? "", _KodeGrup ?? "");
                koneksi_sqlite.Close();
            }

            return list;
        }

        /// <summary>
        /// May be called from a non-UI thread: the photo read and the collection add are marshalled
        /// to the dispatcher. Company and group come from this window, not from the caller.
        /// </summary>
        public void AddPaketCHAT(string kodepesan, string idasal, string idtujuan, string pesan, DateTime senttime, DateTime deliveredtime, DateTime createddate, string kodeimg)
        {
            Model_Chat item = new Model_Chat();
            item.KodeChat = kodepesan;
            item.SourceID = idasal;
            item.DestinationID = idtujuan;
            item.Pesan = pesan;
            item.SentTime = senttime;
            item.DeliveredTime = deliveredtime;
            item.CreateDate = createddate;
            item.KodeIMG = kodeimg;
            item.KodeCompany = _KodeCompany;
            item.KodeGrup = _KodeGrup;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                item.Foto = MyFoto2;
            }));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                list_chat.Add(item);
            }));
            ScrollListViewOtomatis();
        }

        /// <summary>
        /// Same flow as AddPaketCHAT, with the file code, caption, extension, local path and
        /// progress state carried on the item.
        /// </summary>
        public void AddPaketFILE(string kodepesan, string idasal, string idtujuan, string pesan, DateTime senttime,
                DateTime deliveredtime, DateTime createddate, string kodefile, string caption, string ekstensi, string path, string statusprogres, string kodeimg)
        {
            Model_Chat item = new Model_Chat();
            item.KodeChat = kodepesan;
            item.SourceID = idasal;
            item.DestinationID = idtujuan;
            item.Pesan = pesan;
            item.SentTime = senttime;
            item.DeliveredTime = deliveredtime;
            item.CreateDate = createddate;
            item.KodeFILE = kodefile;
            item.Caption = caption;
            item.Ekstensi = ekstensi;
            item.Path = path;
            item.StatusProgres = statusprogres;

            item.KodeIMG = kodeimg;
            item.KodeCompany = _KodeCompany;
            item.KodeGrup = _KodeGrup;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                item.Foto = MyFoto2;
            }));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                list_chat.Add(item);
            }));
            ScrollListViewOtomatis();
        }


        #region [Method(s)]

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found,
        /// including d itself. It returns null if the list view's template has not produced one
        /// yet.
        /// </summary>
        private ScrollViewer FindScrollViewer(DependencyObject d)
        {
            if (d is System.Windows.Controls.ScrollViewer)
                return d as ScrollViewer;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var sv = FindScrollViewer(System.Windows.Media.VisualTreeHelper.GetChild(d, i));
                if (sv != null)
                    return sv;
            }

            return null;
        }

        /// <summary>
        /// Runs synchronously on the UI thread so callers on other threads wait until the scroll
        /// and the follow-up action are done.
        /// </summary>
        void ScrollListViewOtomatis()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                System.Windows.Controls.ScrollViewer sv = FindScrollViewer(listview_chat);
                if (sv != null)
                    sv.ScrollToBottom();

                if (WIN_AKTIF == false)
                {
                    NudgeWindow(window_chat_company);
                    start_timer_animasi();
                }
                else
                {
                    KirimStatusDiRead();
                }
            }));


        }
        #endregion

        #region [Test Buat Random]
        /// <summary>
        /// Fills an int from four cryptographic random bytes, so any int value including negatives
        /// can come back.
        /// </summary>
        private int randomnumber()
        {
            int x = 0;
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                byte[] data = new byte[4];
                rng.GetBytes(data);
                x = BitConverter.ToInt32(data, 0);
            }
            return x;
        }

        /// <summary>
        /// Same as randomnumber, but a zero result is replaced with a non-negative value from
        /// Random.
        /// </summary>
        private int randomnumberX()
        {
            int x = 0;
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                byte[] data = new byte[4];
                rng.GetBytes(data);
                x = BitConverter.ToInt32(data, 0);
            }
            if (x == 0)
            {
                x = new Random().Next();
            }
            return x;
        }

        /// <summary>
        /// Replaces the list with 20 sample items. The loop bound calls randomnumberX on every
        /// test, so the repeat count is random and a negative draw ends it at once. i = 0 always
        /// gives an even product, so the first item is from the contact.
        /// </summary>
        private void TestGenerate()
        {
            list_chat.Clear();
            for (int i = 0; i < 20; i++)
            {
                Model_Chat item = new Model_Chat();
                for (int k = 0; k < randomnumberX(); k++)
                {
                    item.Pesan += "Ini adalah pesan contoh yang dikirim bro ";
                }

                if ((i * randomnumber()) % 2 == 0)
                {
                    item.SourceID = _UserIDTujuan;
                }
                else
                {
                    item.SourceID = Setting_variabel.UserID;
                }
                list_chat.Add(item);
            }
            ScrollListViewOtomatis();
        }

        #endregion

        /// <summary>
        /// TrimEnd keeps leading spaces, while the Trim check rejects whitespace-only input. If
        /// KoneksiUtama is null nothing is sent and the text stays in the box.
        /// </summary>
        private void KirimPesan()
        {
            string pesan = textbox_input.Text;
            pesan = pesan.TrimEnd();
            if (!pesan.Trim().Equals(""))
            {
                if (Setting_variabel.KoneksiUtama != null)
                {
                    string idtujuan = _UserIDTujuan ?? "";
                    // The code is generated once and used for both the packet and the local item,
                    // so later status updates find the item through UpdateStatusChat.
                    string kodepesan = Setting_variabel.generate_kodepesan(Setting_variabel.UserID, _UserIDTujuan);
                    string kodeimg = "";

                    Setting_variabel.KoneksiUtama.KirimPaketSEND(idtujuan, Setting_variabel.UserID, _UserIDTujuan, pesan, kodepesan, kodeimg,_KodeCompany,_KodeGrup,Setting_variabel.NamaPengguna);
                    DateTime waktukirim = DateTime.Now;

                    string format_tanggal_normal = "yyyy-MM-dd HH:mm:ss.fff";
                    string tanggal = waktukirim.ToString(format_tanggal_normal);

                    // Sent, delivered and created times are all set to the local send moment.
                    AddPaketCHAT(kodepesan, Setting_variabel.UserID, _UserIDTujuan, pesan, waktukirim, waktukirim, waktukirim, kodeimg);

                    textbox_input.Text = "";
                }
            }
        }

        private void button_send_Click(object sender, RoutedEventArgs e)
        {
            KirimPesan();
        }

        /// <summary>
        /// Besides restoring the header colour, marks stored rows read and sends read packets for
        /// messages that arrived while the window was inactive.
        /// </summary>
        private void MetroWindow_Activated_1(object sender, EventArgs e)
        {
            canvas_atas.Background = (Brush)new BrushConverter().ConvertFrom("#ffFB8633");
            WIN_AKTIF = true;

            Update_Pesan_IsRead();
            KirimStatusDiRead();
        }

        private void MetroWindow_Deactivated_1(object sender, EventArgs e)
        {
            canvas_atas.Background = (Brush)new BrushConverter().ConvertFrom("#FF888888");
            WIN_AKTIF = false;
        }
        #region [Menggetarkan Layar]

        /// <summary>
        /// FillBehavior.Stop returns the property to its base value 0.7 when the animation ends, so
        /// Completed sets the base value to 0 to keep the overlay invisible. The fade waits 4
        /// seconds and then takes 2.
        /// </summary>
        private void grid_flip_MouseEnter(object sender, MouseEventArgs e)
        {
            grid_flip.Opacity = 0.7;

            var fadeOutAnimation = new DoubleAnimation
            {
                To = 0,
                BeginTime = TimeSpan.FromSeconds(4),
                Duration = TimeSpan.FromSeconds(2),
                FillBehavior = FillBehavior.Stop
            };
            fadeOutAnimation.Completed += (s, a) => grid_flip.Opacity = 0;

            grid_flip.BeginAnimation(OpacityProperty, fadeOutAnimation);
        }

        /// <summary>
        /// Shows the overlay at half opacity and starts a timer whose ticks lower it.
        /// </summary>
        private void start_timer_animasi()
        {
            grid_flip.Opacity = 0.5;
            grid_flip.Visibility = Visibility.Visible;
            // A flash still running is stopped first, so only one timer ever runs.
            if (timer != null) { timer.Stop(); }
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1);
            timer.Tick += timer_Tick;
            timer.Start();
        }

        private void stop_timer_animasi()
        {
            grid_flip.Visibility = Visibility.Hidden;
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// System.Timers events are raised on a worker thread, so the nudge is marshalled to the UI
        /// thread.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                NudgeWindow(window_chat_company);
            }
            ));
        }

        /// <summary>
        /// From 0.5, lowering by 0.01 per tick takes about 50 ticks to reach zero. The overlay is
        /// then hidden and its opacity reset for the next flash.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (grid_flip.Opacity > 0)
            {
                grid_flip.Opacity -= 0.01;
            }
            else
            {
                grid_flip.Opacity = 0.5;
                stop_timer_animasi();
            }

        }

        /// <summary>
        /// Jumps the window to 81 random offsets near its starting point, then puts it back.
        /// Random.Next excludes the upper bound, so with Left = 100 each jump lands on 101 to 108.
        /// </summary>
        public void NudgeWindow(Window window)
        {
            int intTimes = 9;
            int intBorder = 1;

            //Cache current window position
            int XPos = (int)window.Left;
            int YPos = (int)window.Top;

            int xtemp = 0;

            Random RandNum = new Random();
            for (int i = 0; !(i > 80); i++)
            {
                //New pixel plot
                xtemp = RandNum.Next(XPos + intBorder, XPos + intTimes);
                window.Left = xtemp;

                xtemp = RandNum.Next(YPos + intBorder, YPos + intTimes);
                window.Top = xtemp;
            }

            //original position
            window.Left = XPos;
            window.Top = YPos;
        }
        #endregion

        /// <summary>
        /// Acts on the Return key when it is released.
        /// </summary>
        private void textbox_input_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                KirimPesan();
            }
        }

        public MahApps.Metro.Controls.Dialogs.ProgressDialogController dialog;
        /// <summary>
        /// Shows a progress dialog that cannot be cancelled and keeps its controller in dialog for
        /// closeMessageAsyncFromMainWindow.
        /// </summary>
        public async Task showMessageAsyncFromMainWindow()
        {
            dialog = await this.ShowProgressAsync("Su", "Cak", false, null);
        }

        /// <summary>
        /// Call only after showMessageAsyncFromMainWindow has completed, otherwise dialog is still
        /// null.
        /// </summary>
        public async Task closeMessageAsyncFromMainWindow()
        {
            await dialog.CloseAsync();
        }

        public event AdaUpdateIsReadEventHandler AdaUpdateIsRead;
        /// <summary>
        /// The null check skips the call when nothing has subscribed.
        /// </summary>
        protected virtual void OnAdaUpdateIsRead(AdaUpdateIsReadArgs e)
        {
            if (AdaUpdateIsRead != null)
                AdaUpdateIsRead(this, e);
        }
    }
}
