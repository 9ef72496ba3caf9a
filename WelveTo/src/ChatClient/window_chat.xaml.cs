/*
 * Runs a single chat window with one partner, scoped to a company and group code. On open it reads
 * that conversation from the local SQLite HistoryChat table and turns each row into a Model_Chat
 * in an ObservableCollection that the list view shows. Other code pushes new packets and P2P
 * transfer updates in through the public Add and Update methods, which find rows by KodeChat or
 * KodeFILE. Text and a staged attachment go out through Setting_variabel.KoneksiUtama. The
 * attachment's kind (0 file, 1 image, 2 screenshot) comes from the button that picked it. Window
 * activation and the usertmp and WIN_AKTIF fields decide when messages are marked read and when a
 * sender photo is hidden.
 */
using ChatClient.Model;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Shared;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using WelveTo;

namespace ChatClient
{
    /// <summary>
    /// Interaction logic for Window_Chat.xaml
    /// </summary>
    public partial class Window_Chat : MahApps.Metro.Controls.MetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Row shape for the history query in Ambil_Daftar_Chat; property names must match the
        /// selected column names. IsClickedAksi and IsFinishedDownload are booleans here but
        /// Visibility values on Model_Chat, and the mapping in PanggilAmbilDaftarChat converts
        /// them.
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

            public Boolean IsSenderP2P { get; set; }

            public Boolean IsClickedAksi { get; set; }
            public Boolean IsFinishedDownload { get; set; }
        }

        /// <summary>
        /// Partner ID. It builds the KodeChat LIKE pattern, is the target of every outgoing packet
        /// and is the key for finding this window's entry in Setting_variabel.list_window_chat.
        /// </summary>
        private string _UserIDTujuan;
        private string _NamaIDTujuan;
        private string _StatusProfil;
        private string _Foto;
        /// <summary>
        /// Company and group scope of the conversation; queries send null as an empty string, so a
        /// null and an empty scope read the same rows.
        /// </summary>
        private string _KodeCompany;
        private string _KodeGrup;

        public static readonly DependencyProperty MyTitleProperty = DependencyProperty.Register("MyTitle",
          typeof(string),
          typeof(MainWindow));

        public static readonly DependencyProperty MyFotoProperty = DependencyProperty.Register("MyFoto",
          typeof(string),
          typeof(MainWindow));

        /// <summary>
        /// The setter writes the dependency property and also raises INotifyPropertyChanged, so
        /// bindings see the change through either route.
        /// </summary>
        public string MyTitle
        {
            get { return (string)GetValue(MyTitleProperty); }
            set
            {
                SetValue(MyTitleProperty, value);
                OnPropertyChanged("MyTitle");
            }
        }

        public string MyFoto
        {
            get { return (string)GetValue(MyFotoProperty); }
            set
            {
                SetValue(MyFotoProperty, value);
                OnPropertyChanged("MyFoto");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The photo is looked up by user ID only when the caller passes none. InitializeComponent
        /// must run before any named control is touched. DataContext = this lets the XAML bind to
        /// MyTitle and MyFoto. Ambil_Daftar_Chat contains no await, so the history query finishes
        /// synchronously inside PanggilAmbilDaftarChat. Update_Pesan_IsRead therefore changes
        /// IsRead only after the rows are read, while the items themselves are added later through
        /// the dispatcher.
        /// </summary>
        public Window_Chat(string userid, string namaid, string statusprofil, string foto, string gender, string kodecomp, string kodegrup)
        {
            if (foto == null || foto.Equals(""))
            {
                foto = Setting_variabel.getFotobyID(userid);
            }

            _UserIDTujuan = userid;
            _NamaIDTujuan = namaid;
            _StatusProfil = statusprofil;
            _Foto = foto;
            _KodeCompany = kodecomp;
            _KodeGrup = kodegrup;

            Console.WriteLine("USERID:" + userid);
            Console.WriteLine("KODECOM:" + kodecomp);
            Console.WriteLine("KODEGRUP:" + kodegrup);

            InitializeComponent();
            grid_attachfile.Visibility = Visibility.Hidden;
            DataContext = this;

            MyTitle = namaid ?? "";
            MyFoto = foto ?? "";

            // An empty status string hides the status label rather than showing a blank line.
            label_status.Content = statusprofil;
            label_gender.Content = gender;
            if (statusprofil.Equals(""))
            {
                label_status.Visibility = Visibility.Hidden;
            }

            // ItemsSource is bound before loading starts, so history rows appear one by one as the
            // dispatcher adds them.
            listview_chat.ItemsSource = list_chat;

            grid_flip.Opacity = 0;
            grid_flip.Visibility = Visibility.Hidden;

            PanggilAmbilDaftarChat();
            Update_Pesan_IsRead();
        }

        /// <summary>
        /// Clears any selection at once, so a clicked bubble never stays highlighted; setting null
        /// when nothing is selected raises no further change, so this does not loop.
        /// </summary>
        void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            listview_chat.SelectedItem = null;
        }

        /// <summary>
        /// Applies to every row whose KodeFILE matches, using a ToList snapshot. Below 100 the
        /// progress bar shows and the finished marker is hidden; at 100 or more they swap and the
        /// database row is stored as finished. Example: 42 only updates the bar; 100 also writes
        /// IsFinishedDownload=1 and Progress=100. Intermediate values are never written, so a
        /// reload shows only the stored Progress.
        /// </summary>
        public void UpdateProgresP2P(string kodefile, int progres)
        {
            IEnumerable<Model_Chat> filteredList = list_chat.Where(z => z.KodeFILE == kodefile);
            if (filteredList != null)
            {
                foreach (var z in filteredList.ToList())
                {
                    z.Progress = progres;
                    Console.WriteLine(">>> update progres " + kodefile + " = " + progres);


                    if (progres < 100)
                    {
                        z.IsVisibleProgres = Visibility.Visible;
                        z.IsFinishedDownload = Visibility.Collapsed;

                    }
                    else
                    {
                        z.IsVisibleProgres = Visibility.Collapsed;
                        z.IsFinishedDownload = Visibility.Visible;

                        Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("update HistoryChat set IsFinishedDownload=1,Progress=100 where KodeFILE='" + EscapeSQL(kodefile) + "'");

                    }

                }
            }
        }

        /// <summary>
        /// Replaces the message text of every row carrying this file code; null becomes an empty
        /// string.
        /// </summary>
        public void UpdatePesanP2P(string kodefile, string pesan)
        {
            IEnumerable<Model_Chat> filteredList = list_chat.Where(z => z.KodeFILE == kodefile);
            if (filteredList != null)
            {
                foreach (var z in filteredList.ToList())
                {
                    z.Pesan = pesan ?? "";
                    Console.WriteLine(">>> update pesan " + kodefile + " = " + pesan);
                }
            }
        }

        /// <summary>
        /// PathFinal is what btn_open_Click opens and what TampilViewImage turns into a larger
        /// image URL; null is stored as an empty string.
        /// </summary>
        public void UpdatePathFinalP2P(string kodefile, string pesan)
        {
            IEnumerable<Model_Chat> filteredList = list_chat.Where(z => z.KodeFILE == kodefile);
            if (filteredList != null)
            {
                foreach (var z in filteredList.ToList())
                {
                    z.PathFinal = pesan ?? "";
                    Console.WriteLine(">>> update pesan " + kodefile + " = " + pesan);
                }
            }
        }

        /// <summary>
        /// Sets the status caption of the transfer rows, which starts as "Waiting for response..."
        /// when KirimPesan shows an attachment.
        /// </summary>
        public void UpdateStatusProgresP2P(string kodefile, string status)
        {
            IEnumerable<Model_Chat> filteredList = list_chat.Where(z => z.KodeFILE == kodefile);
            if (filteredList != null)
            {
                foreach (var z in filteredList.ToList())
                {
                    z.StatusProgres = status ?? "";
                    Console.WriteLine(">>> update status " + kodefile + " = " + status);
                }
            }
        }


        /// <summary>
        /// Stores the P2P action text on every row of this file code; null becomes an empty string.
        /// </summary>
        public void UpdateAksiP2P(string kodefile, string status)
        {
            IEnumerable<Model_Chat> filteredList = list_chat.Where(z => z.KodeFILE == kodefile);
            if (filteredList != null)
            {
                foreach (var z in filteredList.ToList())
                {
                    z.AksiP2P = status ?? "";
                    Console.WriteLine(">>> update status " + kodefile + " = " + status);
                }
            }
        }


        /// <summary>
        /// Rows already at "R" are skipped, so a late status for a message cannot overwrite its
        /// read state. Example: a row at "R" that receives any other status stays "R".
        /// </summary>
        public void UpdateStatusChat(string kodepesan, string status)
        {
            IEnumerable<Model_Chat> filteredList = list_chat.Where(z => z.Status.Equals("R") == false && z.KodeChat == kodepesan);
            if (filteredList != null)
            {
                foreach (var z in filteredList.ToList())
                {
                    z.Status = status ?? "";
                    Console.WriteLine(">>> update status " + kodepesan + " = " + status);
                }
            }
        }

        /// <summary>
        /// For each incoming message (SourceID is the partner) not yet at "R", sets "R" in memory
        /// and sends one POST packet per message to the partner. Because the rows are now "R", a
        /// second call sends nothing for them. The database IsRead flag is handled separately by
        /// Update_Pesan_IsRead.
        /// </summary>
        public void KirimStatusDiRead()
        {
            IEnumerable<Model_Chat> filteredList = list_chat.Where(z => z.Status.Equals("R") == false && z.SourceID == _UserIDTujuan);
            if (filteredList != null)
            {
                foreach (var z in filteredList.ToList())
                {
                    z.Status = "R";
                    Console.WriteLine(">>> kirim status R untuk " + z.KodeChat);
                    string tujuan = _UserIDTujuan ?? "";
                    Setting_variabel.KoneksiUtama.KirimPaketPOST(tujuan, "R", z.KodeChat, _UserIDTujuan, Setting_variabel.UserID, _KodeCompany, _KodeGrup);
                }
            }
        }

        /// <summary>
        /// Marks all unread stored rows of this conversation as read, then raises AdaUpdateIsRead
        /// with the partner, company and group so listeners can refresh their unread counters. The
        /// values are bound through ? placeholders. The pattern "%" + partner + "/%" matches any
        /// KodeChat that contains the partner ID followed by a slash.
        /// </summary>
        private void Update_Pesan_IsRead()
        {
            using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                // UPDATE STATUS CHAT
                koneksi_sqlite.Execute("update HistoryChat set IsRead=1  where KodeChat like ? and KodeCompany=? and KodeGrup=? and IsRead=0", "%" + _UserIDTujuan + "/%", _KodeCompany ?? "", _KodeGrup ?? "");
                koneksi_sqlite.Close();

                // TRIGGER UNTUK UPDATE COUNTER
                AdaUpdateIsReadArgs args = new AdaUpdateIsReadArgs();
                args.UserID = _UserIDTujuan;
                args.KodeCompany = _KodeCompany;
                args.KodeGrup = _KodeGrup;
                OnAdaUpdateIsRead(args);

            }
        }

        /// <summary>
        /// Reads the rows synchronously, then a background task posts one Background-priority
        /// dispatcher callback per row. Rows are added on the UI thread in query order without
        /// holding up input. The clears at the end run once all callbacks are posted, not once they
        /// have run. Each callback captured its own row object, so emptying the list does not
        /// affect them.
        /// </summary>
        public async void PanggilAmbilDaftarChat()
        {
            List<IsiDaftarChat> daftar_chat = await Ambil_Daftar_Chat();
            await Task.Factory.StartNew(
                () =>
                {
                    foreach (IsiDaftarChat s in daftar_chat)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            Model_Chat item = new Model_Chat
                            {
                                KodeChat = s.KodeChat,
                                SourceID = s.SourceID,
                                DestinationID = s.DestinationID,
                                Pesan = s.Pesan,
                                Status = s.Status,
                                DeliveredTime = s.DeliveredTime,
                                ReadTime = s.ReadTime,
                                CreateDate = s.CreateDate,
                                KodeIMG = s.KodeIMG,
                                Caption = s.Caption,
                                KodeFILE = s.KodeFILE,
                                Ekstensi = s.Ekstensi,
                                KodeCompany = s.KodeCompany,
                                KodeGrup = s.KodeGrup,
                                KodePrivat = s.KodePrivat,
                                AksiP2P = s.AksiP2P,
                                Path = s.Path,
                                PathFinal = s.PathFinal,
                                Progress = s.Progress,
                                StatusProgres = s.StatusProgres,
                                IsSenderP2P = s.IsSenderP2P
                            };

                            // CEK APAKAH FOTO PERLU DITAMPILKAN
                            if (usertmp.Equals(s.SourceID))
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {

                                    item.Foto = MyFoto;
                                    item.IsVisibleFoto = Visibility.Collapsed;
                                }));
                            }
                            else
                            {
                                usertmp = s.SourceID;
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    item.Foto = MyFoto;
                                }));

                            }

                            // An answered offer hides Accept/Decline; otherwise Model_Chat shows them
                            // only on a file the other side offered.
                            if (s.IsClickedAksi) { item.IsClickedAksi = Visibility.Collapsed; }
                            // The stored boolean becomes a Visibility for the finished marker; a
                            // row with no finished flag hides it.
                            if(s.IsFinishedDownload)
                            {
                                item.IsFinishedDownload = Visibility.Visible;
                            }
                            else
                            {
                                item.IsFinishedDownload = Visibility.Collapsed;
                            }
                            

                            // Each added row also scrolls to the bottom and, while the window is
                            // active, sends read status for the partner's messages.
                            list_chat.Add(item);
                            ScrollListViewOtomatis();
                        }));
                    }
                }

                );
            // list_tmp and daftar_chat are the same list object returned by Ambil_Daftar_Chat, so
            // both clears empty one list before both references are dropped.
            list_tmp.Clear();
            daftar_chat.Clear();
            daftar_chat = null;
            list_tmp = null;
        }

        /// <summary>
        /// Marked async but has no await, so it runs to completion on the caller's thread and
        /// returns an already finished task. Distinct removes identical duplicate rows. Ordering
        /// uses the CreateDateText column, which KirimPesan writes as yyyy-MM-dd HH:mm:ss.fff, so
        /// text order equals time order. The result is also kept in the list_tmp field.
        /// </summary>
        public async Task<List<IsiDaftarChat>> Ambil_Daftar_Chat()
        {
            using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                // WORKAROUND DATA YANG GANDA
                list_tmp = koneksi_sqlite.Query<IsiDaftarChat>("select distinct KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,Caption,KodeFILE,Ekstensi,KodeCompany,KodeGrup,KodePrivat,AksiP2P,Path,PathFinal,Progress,StatusProgres,IsSenderP2P,IsClickedAksi,IsFinishedDownload from HistoryChat where KodeChat like ? and KodeCompany=? and KodeGrup=? order by CreateDateText  asc", "%" + _UserIDTujuan + "/%", _KodeCompany ?? "", _KodeGrup ?? "");
                foreach (IsiDaftarChat s in list_tmp)
                {
                    try
                    {
                        Model_Chat item = new Model_Chat
                        {
                            KodeChat = s.KodeChat,
                            SourceID = s.SourceID,
                            DestinationID = s.DestinationID,
                            Pesan = s.Pesan,
                            Status = s.Status,
                            DeliveredTime = s.DeliveredTime,
                            ReadTime = s.ReadTime,
                            CreateDate = s.CreateDate,
                            KodeIMG = s.KodeIMG,
                            Caption = s.Caption,
                            KodeFILE = s.KodeFILE,
                            Ekstensi = s.Ekstensi,
                            KodeCompany = s.KodeCompany,
                            KodeGrup = s.KodeGrup,
                            KodePrivat = s.KodePrivat,
                            AksiP2P = s.AksiP2P,
                            Path = s.Path,
                            PathFinal = s.PathFinal,
                            Progress = s.Progress,
                            StatusProgres = s.StatusProgres,
                            IsSenderP2P = s.IsSenderP2P,
                        };

                        if (s.IsClickedAksi) { item.IsClickedAksi = Visibility.Collapsed; }

                        if (s.IsFinishedDownload)
                        {
                            item.IsFinishedDownload = Visibility.Visible;
                        }
                        else
                        {
                            item.IsFinishedDownload = Visibility.Collapsed;
                        }



                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message + " " + ex.StackTrace);
                    }
                }
                koneksi_sqlite.Close();

            }

            // Returns the field itself, which PanggilAmbilDaftarChat later clears and sets to
            // null.
            return list_tmp;
        }

        public void AddPaketCHAT(string kodepesan, string idasal, string idtujuan, string pesan, DateTime senttime, DateTime deliveredtime, DateTime createddate, string kodeimg, string nama)
        {
            Model_Chat item = new Model_Chat
            {
                KodeChat = kodepesan,
                SourceID = idasal,
                DestinationID = idtujuan,
                Nama = nama,
                Pesan = pesan,
                SentTime = senttime,
                DeliveredTime = deliveredtime,
                CreateDate = createddate,
                KodeIMG = kodeimg,
                KodeCompany = _KodeCompany,
                KodeGrup = _KodeGrup,
            };

            // Same sender as the previous row: the photo is hidden so consecutive bubbles from one
            // person show it once. Example senders A, A, B, A show, hide, show, show.
            if (usertmp.Equals(idasal))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                { 
                    item.Foto = MyFoto;
                    item.IsVisibleFoto = Visibility.Collapsed;

                }));
            }
            else
            {
                usertmp = idasal;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    item.Foto = MyFoto;
                }));
                
            }

            if (!kodeimg.Trim().Equals(""))
            {
                item.KodeFILE = kodeimg;
                string urlimage = "http://" + Setting_variabel.SERVER_TT_IP + ":18083/" + kodeimg + ".jpg/800";
                item.PathFinal = urlimage;
            }

            // The add goes through the UI dispatcher because a collection bound to a WPF
            // ItemsControl must only be changed on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {    
                list_chat.Add(item);
            }));

            ScrollListViewOtomatis();
        }

        /// <summary>
        /// Adds a file message. When kodeimg is non-empty it replaces KodeFILE and sets an image
        /// URL, as in AddPaketCHAT. KirimPesan passes the same code for both in image and
        /// screenshot mode, and an empty kodeimg in plain-file mode, so a plain file gets no
        /// PathFinal here.
        /// </summary>
        public void AddPaketFILE(string kodepesan, string idasal, string idtujuan, string pesan, DateTime senttime, DateTime deliveredtime, DateTime createddate, string kodefile, string caption, string ekstensi, string path, string statusprogres, String kodeimg)
        {
            Model_Chat item = new Model_Chat
            {
                KodeChat = kodepesan,
                SourceID = idasal,
                DestinationID = idtujuan,
                Pesan = pesan,
                SentTime = senttime,
                DeliveredTime = deliveredtime,
                CreateDate = createddate,
                KodeFILE = kodefile,
                Caption = caption,
                Ekstensi = ekstensi,
                Path = path,
                StatusProgres = statusprogres,
                KodeIMG = kodeimg,

                KodeCompany = _KodeCompany,
                KodeGrup = _KodeGrup,
            };
            

            if (usertmp.Equals(idasal))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    item.Foto = MyFoto;
                    item.IsVisibleFoto = Visibility.Collapsed;
                }));
            }
            else
            {
                usertmp = idasal;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    item.Foto = MyFoto;
                }));

            }

            if (!kodeimg.Trim().Equals(""))
            {
                item.KodeFILE = kodeimg;
                string urlimage = "http://" + Setting_variabel.SERVER_TT_IP + ":18083/" + kodeimg + ".jpg/800";
                item.PathFinal = urlimage;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                list_chat.Add(item);
            }));

            ScrollListViewOtomatis();
        }



        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found, the
        /// element itself included. It returns null when none exists, for example before the list
        /// view's template has been applied.
        /// </summary>
        private ScrollViewer FindScrollViewer(DependencyObject d)
        {
            if (d is ScrollViewer) return d as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                ScrollViewer sw = FindScrollViewer(child);
                if (sw != null) return sw;
            }

            return null;
        }

        /// <summary>
        /// Runs on the UI thread. After scrolling to the newest row it sends read status while the
        /// window is active, so messages arriving into a focused window are reported read at once.
        /// </summary>
        private void ScrollListViewOtomatis()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ScrollViewer sw = FindScrollViewer(listview_chat);
                if (sw != null) sw.ScrollToBottom();

                Console.WriteLine("WIN_AKTIF=" + WIN_AKTIF.ToString());
                if (WIN_AKTIF)
                {
                    KirimStatusDiRead();
                    Console.WriteLine("KirimStatusDiRead");
                }
            }));
        }

        /// <summary>
        /// Turns four cryptographic random bytes into a signed int, so the result can be any Int32
        /// value, negative ones included.
        /// </summary>
        private int randomnumber()
        {
            int num = 0;
            using (RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider())
            {
                var randomBytes = new byte[4];
                provider.GetBytes(randomBytes);
                num = BitConverter.ToInt32(randomBytes, 0);
            }
            return num;
        }

        /// <summary>
        /// Same as randomnumber, except that a zero result is replaced by Random.Next, which is
        /// non-negative; negative values are kept.
        /// </summary>
        private int randomnumberX()
        {
            int num = 0;
            using (RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider())
            {
                var randomBytes = new byte[4];
                provider.GetBytes(randomBytes);
                num = BitConverter.ToInt32(randomBytes, 0);
            }

            if (num==0)
            {
                num = new Random().Next();
            }

            return num;
        }

        /// <summary>
        /// Fills the list with 20 sample items. The inner loop bound calls randomnumberX on every
        /// test, so each check draws a new number and a negative draw ends the loop. Multiplying by
        /// an even i always gives an even product, so i=0 is always from the partner. For odd i the
        /// parity of the random number decides; in C# a negative odd value gives -1 for % 2, which
        /// also takes the own-ID branch.
        /// </summary>
        private void TestGenerate()
        {
            list_chat.Clear();
            for (int i = 0; i < 20; i++)
            {

                Model_Chat item = new Model_Chat();

                for (int x = 0; x < randomnumberX(); x++)
                {
                    item.Pesan += "Ini adalah pesan contoh yang dikirim bro ";
                }

                // CHAT KIRIM/TERIMA
                if (((i * randomnumber()) % 2) == 0)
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

        /// <summary>
        /// Sends the typed text and any staged attachment in one call; either, both or neither may
        /// go.
        /// </summary>
        private  void KirimPesan()
        {
            string isi = textbox_input.Text;
            // Only trailing whitespace is removed from what is sent; a message made only of
            // whitespace is not sent at all.
            isi = isi.TrimEnd();

            if (!isi.Trim().Equals(""))
            {
                if (Setting_variabel.KoneksiUtama!=null)
                {

                    // KIRIM TEXT PESAN

                    string tujuan = _UserIDTujuan ?? "";
                    string kodepesan = Setting_variabel.generate_kodepesan(Setting_variabel.UserID, _UserIDTujuan);
                    string kodeimg = "";
                    // The packet goes out before the local echo is added, and all three times in
                    // the echo are the same current time.
                    Setting_variabel.KoneksiUtama.KirimPaketSEND(tujuan, Setting_variabel.UserID, _UserIDTujuan, isi, kodepesan, kodeimg, _KodeCompany, _KodeGrup, Setting_variabel.NamaPengguna);

                    DateTime date1 = DateTime.Now;
                    string dateformat = "yyyy-MM-dd HH:mm:ss.fff";
                    string dateasstring = date1.ToString(dateformat);


                    // TAMPILKAN DIRI SENDIRI!
                    AddPaketCHAT(kodepesan, Setting_variabel.UserID, _UserIDTujuan, isi, date1, date1, date1, kodeimg, Setting_variabel.NamaPengguna);

                    // The box is cleared only when a connection exists, so text typed while
                    // offline stays for the next try.
                    textbox_input.Text = "";
                }

            }// TEXT


            if (Setting_variabel.KoneksiUtama != null)
            {
                // KIRIM ATTACHFILE
                if (PATH_ATTACH_FILE.Equals("") == false)
                {
                    // One code names the offer everywhere: the P2P queue entry, the image queue,
                    // the chat row, the request packet and the stored row.
                    string kodep2p = Setting_variabel.generate_kodeImage(Setting_variabel.UserID);
                    // The chat code and the P2P code are separate: kodepesan keys the HistoryChat
                    // row and the not-exists guard, kodep2p names the transfer.
                    string kodepesan = Setting_variabel.generate_kodepesan(Setting_variabel.UserID, _UserIDTujuan);

                   
                   
                    DateTime date1 = DateTime.Now;
                    string dateformat = "yyyy-MM-dd HH:mm:ss.fff";
                    string dateasstring = date1.ToString(dateformat);


                    // MASUKKAN DATA KE ANTRIAN P2P
                    Model_P2P item = new Model_P2P();
                    item.Kode = kodep2p;
                    item.Path = PATH_ATTACH_FILE;
                    item.TujuanID = _UserIDTujuan;
                    Setting_variabel.list_antrian_P2P.Add(item);

                    // KIRIMKAN KOPIAN GAMBAR KE SERVER
                    // Only images (modes 1 and 2) are read; a plain file goes to the peer from disk.
                    byte[] buffer = ModeClickedBtn != 0 ? File.ReadAllBytes(PATH_ATTACH_FILE) : null;
                    var bufferBase64 = buffer != null ? Convert.ToBase64String(buffer, 0, buffer.Length) : null;

                    Model_Antrian_Gambar itemFinal = new Model_Antrian_Gambar();
                    itemFinal.BufferAsli = bufferBase64;
                    itemFinal.BufferByte = buffer;
                    itemFinal.SourceID = Setting_variabel.UserID;
                    itemFinal.TujuanID = _UserIDTujuan;
                    itemFinal.KodeIMG = kodep2p;

                    itemFinal.KodeGrup = _KodeGrup;
                    itemFinal.KodeCompany = _KodeCompany;

                    // Only images (modes 1 and 2) are uploaded; a plain file goes to the peer.
                    if (ModeClickedBtn != 0)
                    {
                        Setting_variabel.list_antrian_gambar.Add(itemFinal);
                    }

                    // The size text goes after a CRLF under the file name to form the bubble text,
                    // in the form KoneksiUtama.SizeSuffix returns.
                    string size_attach_file = Setting_variabel.KoneksiUtama.SizeSuffix(SIZE_ATTACH_FILE);

                    // In plain-file mode nothing is uploaded; the peer is offered the file, and
                    // the row is inserted with status P, a NULL KodeIMG and IsRead 1.
                    if (ModeClickedBtn == 0) //MODE KIRIM BIASA
                    {
                        AddPaketFILE(kodepesan, Setting_variabel.UserID, _UserIDTujuan, CAPTION_ATTACH_FILE + "\r\n" + size_attach_file, date1, date1, date1, kodep2p, CAPTION_ATTACH_FILE, EKSTENSI_ATTACH_FILE, PATH_ATTACH_FILE, "Waiting for response...", "");

                        // KIRIM REQ P2P SETELAH TAMPIL DI WINDOW CHAT
                        Setting_variabel.KoneksiUtama.KirimPaketREQP2P(_UserIDTujuan, Setting_variabel.UserID, _UserIDTujuan, kodep2p, Setting_variabel._INDIRECT, _KodeCompany, _KodeGrup);


                        // The insert selects from a one-row subquery guarded by not exists on
                        // KodeChat, so repeating it with the same kodepesan adds no second row.
                        // DeliveredTime, ReadTime and CreateDate take DateTime's default text
                        // form, while CreateDateText uses the fixed format used for ordering.
                        Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,Caption,Ekstensi,Path,KodeCompany,KodeGrup,IsRead,Nama) " +
                                                   "select * from (select '" + EscapeSQL(kodepesan) + "','" + EscapeSQL(Setting_variabel.UserID) + "','" + EscapeSQL(_UserIDTujuan) + "','" + EscapeSQL(CAPTION_ATTACH_FILE + "\r\n" + size_attach_file) + "','P','" + date1 + "','" + date1 + "','" + date1 + "',NULL,'" + dateasstring + "','" + EscapeSQL(kodep2p) + "','" + EscapeSQL(CAPTION_ATTACH_FILE) + "','" + EscapeSQL(EKSTENSI_ATTACH_FILE) + "','" + EscapeSQL(PATH_ATTACH_FILE) + "','" + EscapeSQL(_KodeCompany) + "','" + EscapeSQL(_KodeGrup) + "',1,'" + EscapeSQL(Setting_variabel.NamaPengguna) + "') as tmp  where not exists (select * from HistoryChat where KodeChat='"+ EscapeSQL(kodepesan) + "' )  ");
                    }
                    else if (ModeClickedBtn == 1) //MODE KIRIM GAMBAR JUGA
                    {
                        // Image mode: KodeIMG is stored as kodep2p so a reload finds the image.
                        // This branch sends no REQP2P packet; KirimPaketIMGP2P is started on the
                        // thread pool to work through the image queue.
                        AddPaketFILE(kodepesan, Setting_variabel.UserID, _UserIDTujuan, CAPTION_ATTACH_FILE + "\r\n" + size_attach_file, date1, date1, date1, kodep2p, CAPTION_ATTACH_FILE, EKSTENSI_ATTACH_FILE, PATH_ATTACH_FILE, "Waiting for response...",kodep2p);


                        Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,Caption,Ekstensi,Path,KodeCompany,KodeGrup,IsRead,Nama) " +
                                                   "select * from (select '" + EscapeSQL(kodepesan) + "','" + EscapeSQL(Setting_variabel.UserID) + "','" + EscapeSQL(_UserIDTujuan) + "','" + EscapeSQL(CAPTION_ATTACH_FILE + "\r\n" + size_attach_file) + "','P','" + date1 + "','" + date1 + "','" + date1 + "','" + EscapeSQL(kodep2p) + "','" + dateasstring +"','" + EscapeSQL(kodep2p) + "','" + EscapeSQL(CAPTION_ATTACH_FILE) + "','" + EscapeSQL(EKSTENSI_ATTACH_FILE) + "','" + EscapeSQL(PATH_ATTACH_FILE) + "','" + EscapeSQL(_KodeCompany) + "','" + EscapeSQL(_KodeGrup) + "',1,'" + EscapeSQL(Setting_variabel.NamaPengguna) + "') as tmp  where not exists (select * from HistoryChat where KodeChat='" + EscapeSQL(kodepesan) + "' )  ");

                        Task.Run(() =>Setting_variabel.KoneksiUtama.KirimPaketIMGP2P());
                        
                    }
                    else if (ModeClickedBtn == 2)
                    {
                        // Screenshot mode reads the path from this partner's window entry, where
                        // CaptureFullScreen or the screenshot window stored it. The name shown in
                        // the bubble comes from that file, and nothing happens when no screenshot
                        // is pending.
                        var wc = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
                        if (wc != null)
                        {
                            if (!wc.PathScreenshot.Equals(""))
                            {
                                string ekstensi = System.IO.Path.GetExtension(wc.PathScreenshot).Replace(".", "").ToUpper();
                                string namafile = System.IO.Path.GetFileName(wc.PathScreenshot);
                                AddPaketFILE(kodepesan, Setting_variabel.UserID, _UserIDTujuan, namafile + "\r\n" + size_attach_file, date1, date1, date1, kodep2p, namafile, EKSTENSI_ATTACH_FILE, wc.PathScreenshot, "Waiting for response...", kodep2p);

                                Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,Caption,Ekstensi,Path,KodeCompany,KodeGrup,IsRead,Nama) " +
                                                   "select * from (select '" + EscapeSQL(kodepesan) + "','" + EscapeSQL(Setting_variabel.UserID) + "','" + EscapeSQL(_UserIDTujuan) + "','" + EscapeSQL(CAPTION_ATTACH_FILE + "\r\n" + size_attach_file) + "','P','" + date1 + "','" + date1 + "','" + date1 + "','" + EscapeSQL(kodep2p) + "','" + dateasstring + "','" + EscapeSQL(kodep2p) + "','" + EscapeSQL(namafile) + "','" + EscapeSQL(EKSTENSI_ATTACH_FILE) + "','" + EscapeSQL(wc.PathScreenshot) + "','" + EscapeSQL(_KodeCompany) + "','" + EscapeSQL(_KodeGrup) + "',1,'" + EscapeSQL(Setting_variabel.NamaPengguna) + "') as tmp  where not exists (select * from HistoryChat where KodeChat='" + EscapeSQL(kodepesan) + "' )  ");


                                Task.Run(() => Setting_variabel.KoneksiUtama.KirimPaketIMGP2P());

                                // Clearing the pending path stops the same screenshot from being
                                // offered again on the next send.
                                wc.PathScreenshot = "";
                            }
                        }



                    }

                    // The staged attachment is cleared in every mode, even when screenshot mode
                    // found no pending file. ModeClickedBtn is left as it is until a picker button
                    // sets it again.
                    InsertorDeleteAttachFile(false, "", "", "");
                    

                }
            }// ATTACH

        }

        /// <summary>
        /// Clicking Send and pressing Return in the input box take the same path.
        /// </summary>
        private void button_send_Click(object sender, RoutedEventArgs e)
        {
            KirimPesan();
        }

        /// <summary>
        /// Activation switches the title bar and insert button to the active colour and marks the
        /// conversation read. IsRead is stored and counters are notified first, then an R packet
        /// goes out for each unread incoming message.
        /// </summary>
        private void MetroWindow_Activated_1(object sender, EventArgs e)
        {
            canvas_atas.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3DACE0");
            btn_insert.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3DACE0");

            WIN_AKTIF = true;
            Update_Pesan_IsRead();
            KirimStatusDiRead();
        }

        /// <summary>
        /// Greys out the header and insert button. With WIN_AKTIF false, messages arriving later
        /// are no longer reported read automatically.
        /// </summary>
        private void MetroWindow_Deactivated_1(object sender, EventArgs e)
        {
            canvas_atas.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF888888");
            btn_insert.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF888888");

            WIN_AKTIF = false;
        }

        /// <summary>
        /// Shows the overlay at 0.7 opacity, waits 4 s, then fades to 0 over 2 s. FillBehavior.Stop
        /// drops the animated value on completion, so the base value would jump back to 0.7. The
        /// Completed handler sets it to 0 so the overlay stays invisible.
        /// </summary>
        private void grid_flip_MouseEnter(object sender, MouseEventArgs e)
        {
            grid_flip.Opacity = 0.7;

            DoubleAnimation animasi_sembunyikan;
            animasi_sembunyikan = new DoubleAnimation()
            {
                To = 0,
                BeginTime = TimeSpan.FromSeconds(4),
                Duration = TimeSpan.FromSeconds(2),
                FillBehavior = FillBehavior.Stop,
            };


            animasi_sembunyikan.Completed += (s, a) => {
                grid_flip.Opacity = 0;
            };


            grid_flip.BeginAnimation(OpacityProperty, animasi_sembunyikan);
        }
 
        /// <summary>
        /// Each call makes a new DispatcherTimer. The 1 ms interval only asks for ticks as fast as
        /// the dispatcher runs them, and fading from 0.5 by 0.01 per tick takes about 50 ticks.
        /// </summary>
        private void start_timer_animasi()
        {

                grid_flip.Opacity = 0.5;
                grid_flip.Visibility = Visibility.Visible;

                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(1);
                timer.Tick += timer_Tick;
                timer.Start();
                

        }

        /// <summary>
        /// Hides the overlay and stops the timer if one exists.
        /// </summary>
        private void stop_timer_animasi()
        {
            grid_flip.Visibility = Visibility.Hidden;

            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// System.Timers callbacks run on a pool thread, so moving the window is sent to the UI
        /// thread.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NudgeWindow(window_chat);
                }));
        }

        /// <summary>
        /// Repeated subtraction of 0.01 need not reach exactly 0; the &gt; 0 test ends on the first
        /// value at or below zero. Opacity is then reset to 0.5 for the next run and the timer is
        /// stopped.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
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
        /// Moves the window 81 times (i from 0 to 80) to random spots, then puts it back.
        /// Random.Next excludes its upper bound, so each offset is 1 to 8 pixels right of and below
        /// the saved position, never left or above. The loop runs synchronously on the caller's
        /// thread.
        /// </summary>
        public void NudgeWindow(Window window)
        {
            int nudgeDistance = 9, singleNudge = 1;

            // Store window position   
            // Making sure to be integers otherwise it is possible to get more that just 4 jiggles at the end         
            int xoriginal = (int)window.Left,
           yoriginal = (int)window.Top;

            // Store each nudge status whether up or down
            int x = 0;

            Random randomiser = new Random();

            // Start nudging
            for (int i = 0; i <= 80; i++)
            {

                // Randomly pick the x and y coordinates of the window
                x = randomiser.Next(xoriginal + singleNudge, xoriginal + nudgeDistance);
                window.Left = x;

                x = randomiser.Next(yoriginal + singleNudge, yoriginal + nudgeDistance);
                window.Top = x;

            }

            //Return window to original position
            window.Left = xoriginal;
            window.Top = yoriginal;
        }

        /// <summary>
        /// Return sends the current input; other keys are ignored.
        /// </summary>
        private void textbox_input_KeyUp(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Return)
            {
                KirimPesan();
            }
        }

        /// <summary>
        /// Keeps the progress dialog controller in dialog so closeMessageAsyncFromMainWindow can
        /// close it later.
        /// </summary>
        public async Task showMessageAsyncFromMainWindow()
        {
            this.dialog = await DialogManager.ShowProgressAsync(this, "Su", "Cak");
        }

        public async Task closeMessageAsyncFromMainWindow()
        {
            // This requires showMessageAsyncFromMainWindow to have run first, or dialog is null.
            await dialog.CloseAsync();
        }
        public MahApps.Metro.Controls.Dialogs.ProgressDialogController dialog;
        /// <summary>
        /// Staging an attachment records caption, extension, path and byte size and shows the
        /// attachment panel; clearing resets all four and hides it. FileInfo.Length throws if the
        /// path names a file that does not exist.
        /// </summary>
        private void InsertorDeleteAttachFile(Boolean insert, string path, string caption, string ekstensi)
        {
            if (insert == true)
            {
                CAPTION_ATTACH_FILE = caption;
                EKSTENSI_ATTACH_FILE = ekstensi;
                PATH_ATTACH_FILE = path;

                FileInfo fileInfo = new FileInfo(path);
                SIZE_ATTACH_FILE = fileInfo.Length;

                grid_attachfile.Visibility = Visibility.Visible;
            }
            else
            {
                CAPTION_ATTACH_FILE = "";
                EKSTENSI_ATTACH_FILE = "";
                PATH_ATTACH_FILE = "";
                SIZE_ATTACH_FILE = 0;
                grid_attachfile.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Mode 0 is set before the dialog opens. Opening and closing the stream checks that the
        /// file can be read; a failure shows a message box and stages nothing. Example:
        /// C:\docs\report.pdf gives extension PDF and caption report.pdf.
        /// </summary>
        private void btn_insert_Click(object sender, RoutedEventArgs e)
        {
            ModeClickedBtn = 0;
            System.IO.Stream myStream = null;
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Multiselect = false;
            openFileDialog1.Filter = "All files (*.*)|*.*";
            openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (openFileDialog1.ShowDialog() == true)
            {
                try
                {
                    if ((myStream = openFileDialog1.OpenFile()) != null)
                    {
                        myStream.Close();
                        string ekstensi = System.IO.Path.GetExtension(openFileDialog1.FileName).Replace(".", "").ToUpper();
                        string path = openFileDialog1.FileName;
                        string caption = System.IO.Path.GetFileName(openFileDialog1.FileName);
                        Console.WriteLine((path ?? "") + ekstensi);

                        label_ekstensi.Content = ekstensi ?? "";
                        label_namafile.Content = caption ?? "";
                        InsertorDeleteAttachFile(true, path, caption, ekstensi);


                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }
            }

        }

        /// <summary>
        /// Clears the staged attachment and also deletes the pending screenshot file of this
        /// partner, so a cancelled capture leaves no file behind.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            InsertorDeleteAttachFile(false, "", "", "");

            //hapus cadangan
            var wc = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (wc != null)
            {
                if (!wc.PathScreenshot.Equals(""))
                {
                    if (File.Exists(wc.PathScreenshot))
                    {
                        File.Delete(wc.PathScreenshot);
                    }
                    wc.PathScreenshot = "";
                }
            }
        }

        /// <summary>
        /// Opens the received file through the shell when PathFinal exists on disk; otherwise,
        /// including a null or empty path, shows a warning.
        /// </summary>
        private async void btn_open_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Model_Chat item = button.DataContext as Model_Chat;
            Console.WriteLine("KLIK OPEN: " + item.Pesan + " - " + item.KodeFILE);
            if (File.Exists(item.PathFinal))
            {
                Process.Start(item.PathFinal);
            }
            else
            {
                await DialogManager.ShowMessageAsync(this, "Warning", "Could not open file. File is not exists");
            }
        }

        /// <summary>
        /// Declining hides the buttons and stores IsClickedAksi=1 for every row with that file
        /// code, so they stay hidden after a reload. The response "0" with an empty port goes to
        /// the offering side, the message's SourceID.
        /// </summary>
        private void btn_decline_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Model_Chat item = button.DataContext as Model_Chat;
            Console.WriteLine("KLIK DECLINE: " + item.Pesan + " - " + item.KodeFILE);

            //update clicked agar button jd invisible
            item.IsClickedAksi = Visibility.Collapsed;

            // update di database
            Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("update HistoryChat set IsClickedAksi=1 where KodeFILE='" + EscapeSQL(item.KodeFILE) + "'");


            Setting_variabel.KoneksiUtama.KirimPaketRESP2P(item.SourceID,item.KodeFILE,"0","",item.DestinationID,item.SourceID,Setting_variabel._INDIRECT,_KodeCompany,_KodeGrup);
        }

        /// <summary>
        /// Accepting hides and stores the answer as Decline does, then prepares to receive. A
        /// random port is requested with bounds 2000 and 60000, BuatUpNP is called for it, and
        /// listening starts, all before the response "1" carries the port to the sender. The
        /// listener therefore already exists when the peer answers.
        /// </summary>
        private void btn_accept_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Model_Chat item = button.DataContext as Model_Chat;
            Console.WriteLine("KLIK ACCEPT: " + item.Pesan + " - " + item.KodeFILE);

            // KIRIM RESP BAHWA ADA SESOORANG YG MENERIMA
            //update clicked agar button jd invisible
            item.IsClickedAksi = Visibility.Collapsed;

            // update di database
            Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("update HistoryChat set IsClickedAksi=1 where KodeFILE='" + EscapeSQL(item.KodeFILE) + "'");

            int localportutama = Setting_variabel.KoneksiUtama.ambil_random_port(2000, 60000);
            Setting_variabel.KoneksiUtama.BuatUpNP(localportutama);
            Setting_variabel.KoneksiUtama.EksekusiListenP2P(localportutama, item.KodeFILE, item.SourceID, item.KodeCompany, item.KodeGrup);
            Setting_variabel.KoneksiUtama.KirimPaketRESP2P(item.SourceID, item.KodeFILE, "1", localportutama.ToString(), item.DestinationID, item.SourceID, Setting_variabel._INDIRECT, _KodeCompany, _KodeGrup);
        }

        /// <summary>
        /// Same as the file picker but sets mode 1 and limits the dialog to jpg, jpeg and png
        /// files.
        /// </summary>
        private void btn_img_Click(object sender, RoutedEventArgs e)
        {
            ModeClickedBtn = 1;
            System.IO.Stream myStream = null;
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Multiselect = false;
            openFileDialog1.Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png";
            openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (openFileDialog1.ShowDialog() == true)
            {
                try
                {
                    if ((myStream = openFileDialog1.OpenFile()) != null)
                    {
                        myStream.Close();
                        string ekstensi = System.IO.Path.GetExtension(openFileDialog1.FileName).Replace(".", "").ToUpper();
                        string path = openFileDialog1.FileName;
                        string caption = System.IO.Path.GetFileName(openFileDialog1.FileName);
                        Console.WriteLine((path ?? "") + ekstensi);

                        label_ekstensi.Content = ekstensi ?? "";
                        label_namafile.Content = caption ?? "";
                        InsertorDeleteAttachFile(true, path, caption, ekstensi);


                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Minimizes every registered chat window that has a Window object, this one included;
        /// FindAll returns an empty list, never null, when none match.
        /// </summary>
        private void MinimizeSemuaWindow()
        {
            var temp_window = Setting_variabel.list_window_chat.FindAll(bk => bk.Window != null);
            if (temp_window != null)
            {
                for (int i = 0; i < temp_window.Count; i++)
                {
                    temp_window[i].Window.WindowState = WindowState.Minimized;
                }
            }
        }

        /// <summary>
        /// Sets screenshot mode, minimizes all chat windows and deletes any earlier pending
        /// screenshot of this partner. It then shows the capture window modally and maximized. When
        /// the entry's PathScreenshot is non-empty after that window closes, the file is staged
        /// like a picked attachment.
        /// </summary>
        private void btn_screenshot_Click(object sender, RoutedEventArgs e)
        {
            ModeClickedBtn = 2;
            MinimizeSemuaWindow();

            var wc = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (wc != null)
            {
                if (!wc.PathScreenshot.Equals(""))
                {
                    if (File.Exists(wc.PathScreenshot))
                    {
                        File.Delete(wc.PathScreenshot);
                    }
                    wc.PathScreenshot = "";
                }
            }

            // TAKE SCREENSHOT
            Window_Screenshot win = new Window_Screenshot(_UserIDTujuan);
            win.WindowState = WindowState.Maximized;
            win.ShowDialog();
            

            wc= Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (wc != null)
            {
                if (!wc.PathScreenshot.Equals(""))
                {
                    PATH_ATTACH_FILE = wc.PathScreenshot;

                    string ekstensi = System.IO.Path.GetExtension(wc.PathScreenshot).Replace(".", "").ToUpper();
                    string caption = System.IO.Path.GetFileName(wc.PathScreenshot);

                    label_ekstensi.Content = ekstensi ?? "";
                    label_namafile.Content = caption ?? "";
                    InsertorDeleteAttachFile(true, PATH_ATTACH_FILE, caption, ekstensi);

                }
            }
        }
        
        /// <summary>
        /// Hotkey version of the screenshot flow. After minimizing, Thread.Sleep blocks the UI
        /// thread for 2 s, then the primary screen is captured. The result is staged, and this
        /// partner's window is restored if minimized or else activated.
        /// </summary>
        private void screenshot_full()
        {
            ModeClickedBtn = 2;
            MinimizeSemuaWindow();

            var wc = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (wc != null)
            {
                if (!wc.PathScreenshot.Equals(""))
                {
                    if (File.Exists(wc.PathScreenshot))
                    {
                        File.Delete(wc.PathScreenshot);
                    }
                    wc.PathScreenshot = "";
                }
            }


            Thread.Sleep(2000);
            CaptureFullScreen(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);

            wc = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (wc != null)
            {
                if (!wc.PathScreenshot.Equals(""))
                {
                    PATH_ATTACH_FILE = wc.PathScreenshot;

                    string ekstensi = System.IO.Path.GetExtension(wc.PathScreenshot).Replace(".", "").ToUpper();
                    string caption = System.IO.Path.GetFileName(wc.PathScreenshot);

                    label_ekstensi.Content = ekstensi ?? "";
                    label_namafile.Content = caption ?? "";
                    InsertorDeleteAttachFile(true, PATH_ATTACH_FILE, caption, ekstensi);

                }
            }

            var wc_dipulihkan = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (wc_dipulihkan != null)
            {
                if (wc_dipulihkan.Window.WindowState == WindowState.Minimized)
                {
                    Win32.UnminimizeMetro(wc_dipulihkan.Window);
                }
                else
                {
                    wc_dipulihkan.Window.Activate();
                }
            }
        }

        /// <summary>
        /// Shows the clicked image in the in-window viewer.
        /// </summary>
        private async void btn_viewimg_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Model_Chat item = button.DataContext as Model_Chat;
            Console.WriteLine("KLIK VIEW: " + item.Pesan + " - " + item.KodeFILE);

            TampilViewImage(item);
        }

        /// <summary>
        /// The item last opened in the viewer; btn_download_viewimg_Click writes nothing while it
        /// is null.
        /// </summary>
        Model_Chat ITEM_VIEW = null;

        private void TampilViewImage(Model_Chat item)
        {
            grid_imageview.Visibility = Visibility.Visible;

            string link = item.PathFinal;
            try
            {
                Regex r = new Regex(@"([\w\W\s]*)800");
                link = r.Match(link).Groups[1].Value + "1500";
            }
            catch (ArgumentException)
            {
                link = item.PathFinal;
            }
            Console.WriteLine(link);

            cached_viewimg.ImageUrl = link;
            ITEM_VIEW = item;

        }

        /// <summary>
        /// Opens the local original at Path, the sender's own copy, rather than the downloaded
        /// PathFinal.
        /// </summary>
        private async void btn_viewimg_kanan_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Model_Chat item = button.DataContext as Model_Chat;
            Console.WriteLine("KLIK VIEW: " + item.Pesan + " - " + item.KodeFILE);
            Console.WriteLine("lokasi gambar:" + item.Path);

            // TAMPILKAN GAMBAR DI FILE

            if (File.Exists(item.Path))
            {
                Process.Start(item.Path);
            }
            else
            {
                await DialogManager.ShowMessageAsync(this, "Warning", "Could not open file. File is not exists");

            }
        }

        public event AdaUpdateIsReadEventHandler AdaUpdateIsRead;
        /// <summary>
        /// Raised by Update_Pesan_IsRead after unread rows of this conversation are marked read in
        /// the database.
        /// </summary>
        protected virtual void OnAdaUpdateIsRead(AdaUpdateIsReadArgs e)
        {
            if (AdaUpdateIsRead != null) AdaUpdateIsRead(this, e);
        }

        /// <summary>
        /// Suppresses finalization and forces a full collection; no resources of this window are
        /// released here.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine("DISPOSE IKIIII");
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        /// <summary>
        /// Unhooks and drops the list and the list view, then forces collections. Afterwards
        /// list_chat and listview_chat are null, so any later Add or Update call on this window
        /// throws a NullReferenceException. It must only run once the window is finished with.
        /// </summary>
        public void HapusResource()
        {
            list_chat.Clear();
            list_chat = null;

            listview_chat.ItemsSource = null;
            listview_chat.Items.Clear();
            listview_chat = null;

            GC.Collect(3);
            GC.WaitForPendingFinalizers();
            GC.Collect(3);
        }

        private void window_chat_Closing(object sender, CancelEventArgs e)
        {
        }
     
        /// <summary>
        /// Path of the staged attachment; empty means nothing is staged and KirimPesan skips the
        /// attachment part.
        /// </summary>
        private string PATH_ATTACH_FILE = "";
        private string CAPTION_ATTACH_FILE = "";
        private string EKSTENSI_ATTACH_FILE = "";
        /// <summary>
        /// Kind of the staged attachment: 0 plain file sent peer to peer, 1 image, 2 screenshot.
        /// The picker buttons set it and KirimPesan reads it.
        /// </summary>
        private int ModeClickedBtn = 0;
        private long SIZE_ATTACH_FILE = 0;
        /// <summary>
        /// Bound to listview_chat and changed only on the UI thread.
        /// </summary>
        private ObservableCollection<Model_Chat> list_chat = new ObservableCollection<Model_Chat>();
        private List<IsiDaftarChat> list_tmp;
        /// <summary>
        /// Sender ID of the last row added. It is shared by the history load and live adds so that
        /// a sender's photo shows only on the first of consecutive rows.
        /// </summary>
        private string usertmp = "";
        /// <summary>
        /// Starts true, so messages added before the first Deactivated event are reported read.
        /// </summary>
        private bool WIN_AKTIF = true;
        private DispatcherTimer timer;

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal and turns null into an empty
        /// string. Example: O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSQL(string nilai)
        {
            return nilai == null ? "" : nilai.Replace("'", "''");
        }

        /// <summary>
        /// Scales by the target width when it is positive, else by the target height, else keeps
        /// the size. The other side follows the same ratio. Example: 1600x1200 with width 800 gives
        /// ratio 0.5 and an 800x600 image on a white background, encoded by file extension.
        /// </summary>
        private byte[] getResizedImage(String path, int width, int height)
        {
            var img = new System.Drawing.Bitmap(path);

            var original_height = img.Height;
            var original_width = img.Width;
            var ratio = 1.0;
            if (width > 0)
            {
                ratio = width / (double)original_width;
            }
            else if (height > 0)
            {
                ratio = height / (double)original_height;
            }
            using (var ms = new System.IO.MemoryStream())
            {
                using (var bitmap = new System.Drawing.Bitmap(
                    (int)(original_width * ratio),
                    (int)(original_height * ratio)))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(System.Drawing.Color.White);
                        graphics.DrawImage(img,
                            new System.Drawing.Rectangle(
                                0,
                                0,
                                (int)(ratio * original_width),
                                (int)(ratio * original_height)),
                            new System.Drawing.Rectangle(
                                0,
                                0,
                                original_width,
                                original_height),
                            System.Drawing.GraphicsUnit.Pixel);

                        bitmap.Save(ms, getImageFormat(path));
                        return ms.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// The match is case-sensitive, so ".JPG" or ".PNG" falls through to the JPEG default, as
        /// does any unlisted extension.
        /// </summary>
        private ImageFormat getImageFormat(string path)
        {
            switch (System.IO.Path.GetExtension(path))
            {
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".gif":
                    return ImageFormat.Gif;
                case ".jpg":
                    return ImageFormat.Jpeg;
                case ".png":
                    return ImageFormat.Png;
                default:
                    return ImageFormat.Jpeg;
            }
        }

        /// <summary>
        /// Rounds the given sizes to whole numbers and copies that area from the screen, starting 7
        /// pixels left of and above the given origin, into a 32-bit bitmap. It saves a PNG under
        /// C:\tmp\screenshot, creating the folder if needed. The path is recorded on this partner's
        /// window entry, where screenshot_full and screenshot-mode sending pick it up.
        /// </summary>
        public void CaptureFullScreen(double x, double y, double width, double height)
        {
            int xPixel = System.Convert.ToInt32(x);
            int yPixel = System.Convert.ToInt32(y);
            int w = System.Convert.ToInt32(width);
            int h = System.Convert.ToInt32(height);
            System.Drawing.Bitmap b = new Bitmap(
                w, h,
            System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Graphics g = Graphics.FromImage(b);
            g.CopyFromScreen(xPixel-7, yPixel-7, 0, 0, new System.Drawing.Size(w, h), CopyPixelOperation.SourceCopy);
            g.Dispose();

            string folderpath = @"C:\tmp\screenshot";

            

            if (!System.IO.Directory.Exists(folderpath))
            {
                System.IO.Directory.CreateDirectory(folderpath);
            }

            string filepath= @"C:\tmp\screenshot\" + Setting_variabel.generate_namascreenshot() + ".png";
            b.Save(filepath);
            b.Dispose();

            var wc = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (wc != null)
            {
                wc.PathScreenshot = filepath;
            }

        }

        /// <summary>
        /// Reads the live keyboard state, so Ctrl+Shift+P with either Ctrl and either Shift key
        /// starts a full-screen capture.
        /// </summary>
        private void window_chat_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && Keyboard.IsKeyDown(Key.P))
            {
                Console.WriteLine("OKEY!!!");
                screenshot_full();
            }

        }

        /// <summary>
        /// Only hides the viewer; ITEM_VIEW keeps the last item.
        /// </summary>
        private void btn_cancel_viewimg_Click(object sender, RoutedEventArgs e)
        {
            grid_imageview.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Uses the Windows Forms save dialog. The encoder follows the chosen extension: .jpg gives
        /// JPEG, .bmp gives BMP, and anything else, .jpeg included, gives PNG. The file is
        /// overwritten when it exists.
        /// </summary>
        private void btn_download_viewimg_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.SaveFileDialog savefile = new System.Windows.Forms.SaveFileDialog();
            // set filters - this can be done in properties as well
            savefile.Filter = "Images|*.png;*.jpg";
            System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Png;
           
            if (savefile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                switch(System.IO.Path.GetExtension(savefile.FileName).ToLower())
                {
                    case ".jpg":
                        format = System.Drawing.Imaging.ImageFormat.Jpeg;
                        break;

                    case ".bmp":
                        format = System.Drawing.Imaging.ImageFormat.Bmp;
                        break;

                }

                if(ITEM_VIEW!=null)
                {
                    Console.WriteLine("nama file:" + savefile.FileName);

                    //write the image
                    // The encoder follows the chosen extension: JPEG, BMP, else PNG.
                    BitmapEncoder encoder = format.Equals(System.Drawing.Imaging.ImageFormat.Jpeg) ? new JpegBitmapEncoder() : format.Equals(System.Drawing.Imaging.ImageFormat.Bmp) ? (BitmapEncoder)new BmpBitmapEncoder() : new PngBitmapEncoder();
                    // The cached image source must be a BitmapImage, or the cast throws.
                    encoder.Frames.Add(BitmapFrame.Create((BitmapImage)cached_viewimg.Source));
                    using (var fileStream = new System.IO.FileStream(savefile.FileName, System.IO.FileMode.Create))
                    {
                        encoder.Save(fileStream);
                    }

                }
                
            }
        }
    }
}
