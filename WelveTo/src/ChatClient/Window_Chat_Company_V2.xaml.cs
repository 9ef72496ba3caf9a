/*
 * Runs one chat window for a conversation in a company or group context. The constructor fixes
 * this side's identity and the partner's, builds the header title from the local SQLite tables and
 * loads the stored history into list_chat, which is bound to the list view. Live messages and file
 * offers come in later through the public Add and Update methods, and outgoing traffic goes
 * through Setting_variabel.KoneksiUtama. An attachment is staged by one of three buttons, which
 * set ModeClickedBtn and the attach fields; it is sent on the next send and the staging is then
 * cleared. The usertmp field spans history rows and live additions, so a run of messages from one
 * sender shows the avatar only on its first row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SQLite;
using ChatClient.Model;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using static ChatClient.Database_Total;
using System.Net.NetworkInformation;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Text.RegularExpressions;
using WelveTo;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Automation.Peers;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using System.IO.Compression;
using System.Windows.Documents;
using Newtonsoft.Json;

namespace ChatClient
{
    /// <summary>
    /// Interaction logic for Window_Chat_Company_V2.xaml
    /// </summary>
    public partial class Window_Chat_Company_V2 : MetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The partner ID as passed in. It may be a plain ID, the company code itself (which
        /// selects private mode) or a compound ID containing _split_. History reads and read marks
        /// match it as a substring of KodeChat followed by a slash.
        /// </summary>
        string _UserIDTujuan;
        String _NamaIDTujuan;
        String _StatusProfil;
        /// <summary>
        /// The company and group codes scope every HistoryChat query and every packet. The queries
        /// pass an empty string in place of null.
        /// </summary>
        String _KodeCompany;
        String _KodeGrup;
        String _Foto;
        /// <summary>
        /// This window's own identity in the conversation, set in the constructor before the
        /// history is read.
        /// </summary>
        private string _USERID = "";
        /// <summary>
        /// Empty in private mode. Otherwise it holds the logged-in UserID plus an underscore and is
        /// put in front of _USERID only when a message code is generated. For example, user U7 in
        /// company C1 generates codes from U7_C1.
        /// </summary>
        private string _USERIDSTAFF = "";
        /// <summary>
        /// The byte length of the staged attachment. It is read from FileInfo when a file is staged
        /// and reset to 0 when staging is cleared, and it becomes the size text under the file
        /// caption.
        /// </summary>
        long SIZE_ATTACH_FILE = 0;
        /// <summary>
        /// The row shape for the history query. SQLite fills each property from the selected column
        /// of the same name, including the computed Nama column, so a property keeps its value only
        /// while its name matches a column.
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

        /// <summary>
        /// Holds the result of the last history query. Ambil_Daftar_Chat returns this same list
        /// object, and PanggilAmbilDaftarChat clears it and sets it to null after all rows have
        /// been queued.
        /// </summary>
        List<IsiDaftarChat> list_tmp;
        System.Windows.Threading.DispatcherTimer timer = null;
        public ProgressDialogController dialog;
        /// <summary>
        /// The message currently shown in the image viewer. The download button saves only when
        /// this is set.
        /// </summary>
        private ChatClient.Model.Model_Chat ITEM_VIEW = null;
        /// <summary>
        /// Registered under the name MyTitle2 with MainWindow as the owner type. The window is its
        /// own DataContext, so XAML bindings to MyTitle2 read this value.
        /// </summary>
        public static readonly DependencyProperty MyTitleProperty = DependencyProperty.Register("MyTitle2", typeof(string), typeof(MainWindow));
        /// <summary>
        /// The setter stores the value through the dependency property and then raises
        /// PropertyChanged under the same name, so bindings are notified both ways.
        /// </summary>
        public string MyTitle2
        {
            get { return (string)GetValue(MyTitleProperty); }
            set { SetValue(MyTitleProperty, value); OnPropertyChanged("MyTitle2"); }
        }
        /// <summary>
        /// The avatar source for the header, registered the same way as MyTitle2 and also set from
        /// the constructor's foto argument.
        /// </summary>
        public static readonly DependencyProperty MyFotoProperty = DependencyProperty.Register("MyFoto2", typeof(string), typeof(MainWindow));

        public string MyFoto2
        {
            get { return (string)GetValue(MyFotoProperty); }
            set { SetValue(MyFotoProperty, value); OnPropertyChanged("MyFoto2"); }
        }
        

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Empties the message list and detaches it from the list view, then sets both fields to
        /// null and forces full collections around a wait for finalizers. After this call, no
        /// method that reads list_chat or listview_chat may run, including the Add, Update and
        /// scroll methods.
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
        /// <summary>
        /// The staged attachment is held in three fields: the full path, the file name shown as
        /// caption, and the upper-case extension without the dot. An empty PATH_ATTACH_FILE means
        /// nothing is staged, and KirimPesan tests exactly that.
        /// </summary>
        private string PATH_ATTACH_FILE = "";
        private string CAPTION_ATTACH_FILE = "";
        private string EKSTENSI_ATTACH_FILE = "";
        /// <summary>
        /// Records which button staged the attachment: 0 for any file, offered peer to peer; 1 for
        /// an image picked from disk; 2 for a screenshot. It is not reset after sending, so the
        /// next staging button always sets it again.
        /// </summary>
        private int ModeClickedBtn = 0;
        private ObservableCollection<ChatClient.Model.Model_Chat> list_chat = new ObservableCollection<ChatClient.Model.Model_Chat>();
        /// <summary>
        /// The sender of the most recently added row. If the next row resolves to the same sender,
        /// its avatar is collapsed. For example, three consecutive rows from ACM_5 give one avatar
        /// followed by two hidden ones.
        /// </summary>
        string usertmp = "";

        /// <summary>
        /// Toggled by the Activated and Deactivated handlers to track whether this window has
        /// focus.
        /// </summary>
        private bool WIN_AKTIF = true;
        /// <summary>
        /// Constructor Window_Chat_Company_V2
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="namaid"></param>
        /// <param name="statusprofil"></param>
        /// <param name="foto"></param>
        /// <param name="gender"></param>
        /// <param name="kodecomp"></param>
        /// <param name="kodegrup"></param>
        /// <param name="IsStaff"></param>
        public Window_Chat_Company_V2(string userid, String namaid, String statusprofil, String foto, String gender, String kodecomp, String kodegrup, Boolean IsStaff)
        {
            // The arguments are stored first because the lookups, the subscriptions and the
            // history query below all read these fields.
            _UserIDTujuan = userid;
            _NamaIDTujuan = namaid;
            _StatusProfil = statusprofil;
            _Foto = foto;
            _KodeCompany = kodecomp;
            _KodeGrup = kodegrup;

            Console.WriteLine("USERID:"+userid);
            Console.WriteLine("KODECOM:" + kodecomp);
            Console.WriteLine("KODEGRUP:" + kodegrup);
            // InitializeComponent must run before any named control such as grid_attachfile or
            // label_status is touched.
            InitializeComponent();
            MahApps.Metro.ThemeManager.ChangeAppStyle(this, MahApps.Metro.ThemeManager.GetAccent("Orange"), MahApps.Metro.ThemeManager.GetAppTheme("BaseLight"));
            grid_attachfile.Visibility = System.Windows.Visibility.Hidden;
            // With the window as its own DataContext, XAML bindings resolve MyTitle2 and MyFoto2
            // on this instance.
            this.DataContext = this;
            MyTitle2 = namaid ?? "";
            MyFoto2 = (foto) ?? "";
            label_status.Content = statusprofil;
            label_gender.Content = gender;
            // An empty status text hides the status label instead of showing a blank line.
            if (statusprofil.Equals(""))
            {
                label_status.Visibility = System.Windows.Visibility.Hidden;
            }
            listview_chat.ItemsSource = list_chat;
            grid_flip.Opacity = 0;
            grid_flip.Visibility = System.Windows.Visibility.Hidden;

            // By default the header lookup uses the whole target ID. For a compound ID, it uses
            // the ACM_ part after split_ instead; for example, C1_split_ACM_42 yields ACM_42.
            string useridsource = _UserIDTujuan;
            try
            {
                // The leading part of the pattern is greedy, so with several split_ACM_ segments
                // the last one is captured.
                Regex pattern = new Regex(@"[\w\W\s]*split_(ACM_[0-9]*)[\w\W\s]*");
                Match match = pattern.Match(_UserIDTujuan);
                if (match.Success)
                {
                    useridsource = match.Groups[1].Value;
                }
            }
            catch (Exception)
            {

            }

            
            // Someone stays as the name when MasterDaftarPengguna has no row for the ID. When
            // several rows match, the last one read wins.
            string namarecv = "Someone";

            using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                List<MasterDaftarPengguna> nama = koneksi_sqlite.Query<MasterDaftarPengguna>("select Nama from MasterDaftarPengguna where UserID=?", useridsource);
                foreach (var pengguna in nama)
                {
                    try
                    {
                        namarecv = pengguna.Nama;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message + " " + ex.StackTrace);
                    }
                }
                koneksi_sqlite.Close();
            }

            // Company stays as the name when PublicAccount has no row for the company code. When
            // several rows match, the last one wins.
            string namacomp = "Company";
            using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                List<PublicAccount> nama = koneksi_sqlite.Query<PublicAccount>("select NamaAccount,Foto from PublicAccount where KodeCompany=?", _KodeCompany ?? "");
                foreach (var akun in nama)
                {
                    try
                    {
                        namacomp = akun.NamaAccount;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message + " " + ex.StackTrace);
                    }
                }
                koneksi_sqlite.Close();
            }

            // A display name that contains a pipe is replaced by the company name and the sender
            // name joined by a pipe; for example, company X and user Y give X | Y. Any other name
            // is shown as given.
            if (_NamaIDTujuan.Contains("|"))// jika ternyata merupakan user asli (bkn acm, bkn grup
            {
                MyTitle2 = namacomp + " | " + namarecv;
            }
            else
            {
                MyTitle2 = _NamaIDTujuan;
            }

            //untuk PRIVAT
            if (_UserIDTujuan.Equals(_KodeCompany))
            {


                // Private mode: the target is the company code itself, so this side's identity
                // becomes company_split_userID, for example C1_split_U7, and the _RZ topic for
                // that identity is subscribed when a connection exists.
                _USERID = _KodeCompany + "_split_" + Setting_variabel.UserID;//pembedaan papasan utk set private di company
                _USERIDSTAFF = "";

                if (Setting_variabel.KoneksiUtama != null)
                {
                    Setting_variabel.KoneksiUtama.TambahSubscription(_KodeCompany + "_split_" + Setting_variabel.UserID + "_RZ");
                }
            }
            else //jika user === chat dengan member ataupun akun public, bukan private
            {
                // Otherwise this side speaks as the company code, and the logged-in user moves
                // into _USERIDSTAFF. A target ID that contains _split_ also gets its own _RZ topic
                // subscribed.
                _USERID = _KodeCompany;
                _USERIDSTAFF = Setting_variabel.UserID + "_";

                bool IsPattern1 = false;

                try
                {
                    IsPattern1 = Regex.IsMatch(_UserIDTujuan, @"[\w\W]*_split_[\w\W]*");
                    if (IsPattern1)
                    {
                        if (Setting_variabel.KoneksiUtama != null)
                        {
                            Setting_variabel.KoneksiUtama.TambahSubscription(_UserIDTujuan + "_RZ");
                        }
                    }

                }
                catch (ArgumentException)
                {

                }
            }

            // PanggilAmbilDaftarChat returns to this constructor at its first pending await.
            // Update_Pesan_IsRead therefore runs while history rows are still queued on the
            // dispatcher, not after they are shown.
            PanggilAmbilDaftarChat();
            Update_Pesan_IsRead();
        }

        #region Event Atur Settingan Pesan,ScreenShootan
        /// <summary>
        /// Every selection is cleared as soon as it is made, so rows never stay highlighted.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            listview_chat.SelectedItem = null;
        }
        #endregion

        #region Public Method Wrapper
        /// <summary>
        /// Applies transfer progress to every row whose KodeFILE matches. Below 100, the progress
        /// bar shows and the finished icon hides. At 100 or more they swap, and HistoryChat is
        /// marked finished with Progress 100, so a reopened window shows the finished state. For
        /// example, 45 only moves the bar, while 100 also writes the database.
        /// </summary>
        public void UpdateProgresP2P(string kodefile, int progres)
        {
            IEnumerable<ChatClient.Model.Model_Chat> KodeFile = from z in list_chat
                                                                where z.KodeFILE == kodefile
                                                                select z;
            if (KodeFile != null)
            {
                // The matches are copied to a list first, so the rows are changed after the query
                // over list_chat has finished.
                foreach (var m in KodeFile.ToList())
                {
                    m.Progress = progres;
                    Console.WriteLine(">>> update progres " + kodefile + " = " + progres);

                    //jika update progres ternyata 100 percent, maka visibilitanya akan berubah
                    //dari yg sebelumnya icon DOWNLOAD menjadi POP-UP
                    if (progres < 100)
                    {
                        m.IsVisibleProgres = System.Windows.Visibility.Visible;
                        m.IsFinishedDownload = System.Windows.Visibility.Collapsed;

                    }
                    else
                    {
                        m.IsVisibleProgres = System.Windows.Visibility.Collapsed;
                        m.IsFinishedDownload = System.Windows.Visibility.Visible;
                        // Only the finished state is stored, and the update runs once per matching
                        // row, so it runs only when this window holds a row for the code.
                        // Intermediate percentages live only in the list row.
                        Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("update HistoryChat set IsFinishedDownload=1,Progress=100 where KodeFILE='" + EscapeSql(kodefile) + "'");
                    }

                }
            }
        }
        /// <summary>
        /// Replaces the shown text of rows with this KodeFILE, turning null into an empty string.
        /// Nothing is written to HistoryChat here.
        /// </summary>
        public void UpdatePesanP2P(string kodefile, string pesan)
        {
            IEnumerable<ChatClient.Model.Model_Chat> KodeFile = from z in list_chat
                                                                where z.KodeFILE == kodefile
                                                                select z;
            if (KodeFile != null)
            {
                foreach (var m in KodeFile.ToList())
                {
                    m.Pesan = (pesan) ?? "";

                    Console.WriteLine(">>> update pesan " + kodefile + " = " + pesan);
                }
            }
        }
        /// <summary>
        /// Sets the local path of a received file on matching rows. btn_open_Click opens PathFinal,
        /// so the Open button only finds the file after this has been called with a path that
        /// exists.
        /// </summary>
        public void UpdatePathFinalP2P(string kodefile, string pesan)
        {
            IEnumerable<ChatClient.Model.Model_Chat> KodeFile = from z in list_chat
                                                                where z.KodeFILE == kodefile
                                                                select z;
            if (KodeFile != null)
            {
                foreach (var m in KodeFile.ToList())
                {
                    m.PathFinal = (pesan) ?? "";

                    Console.WriteLine(">>> update pesan " + kodefile + " = " + pesan);
                }
            }
        }
        /// <summary>
        /// Replaces the status line under a transfer, such as the Waiting for response... text that
        /// KirimPesan sets when an offer is made. A null status becomes an empty string.
        /// </summary>
        public void UpdateStatusProgresP2P(string kodefile, string status)
        {
            IEnumerable<ChatClient.Model.Model_Chat> KodeFile = from z in list_chat
                                                                where z.KodeFILE == kodefile
                                                                select z;
            if (KodeFile != null)
            {
                foreach (var m in KodeFile.ToList())
                {
                    m.StatusProgres = (status) ?? "";

                    Console.WriteLine(">>> update status " + kodefile + " = " + status);
                }
            }
        }
        /// <summary>
        /// Stores the P2P action value on every row with this KodeFILE. A null value becomes an
        /// empty string.
        /// </summary>
        public void UpdateAksiP2P(string kodefile, string status)
        {
            IEnumerable<ChatClient.Model.Model_Chat> KodeFile = from z in list_chat
                                                                where z.KodeFILE == kodefile
                                                                select z;
            if (KodeFile != null)
            {
                foreach (var m in KodeFile.ToList())
                {
                    m.AksiP2P = (status) ?? "";

                    Console.WriteLine(">>> update status " + kodefile + " = " + status);
                }
            }
        }
        /// <summary>
        /// Moves the delivery status of the row with this KodeChat, but skips rows already at R. A
        /// late delivery acknowledgement therefore cannot move a read message back to S or D. The
        /// status codes are listed in Ambil_Daftar_Chat.
        /// </summary>
        public void UpdateStatusChat(string kodepesan, string status)
        {
            IEnumerable<ChatClient.Model.Model_Chat> KodePesan = from z in list_chat
                                                                 where !z.Status.Equals("R") && z.KodeChat == kodepesan
                                                                 select z;
            if (KodePesan != null)
            {
                foreach (var m in KodePesan.ToList())
                {
                    m.Status = (status) ?? "";

                    Console.WriteLine(">>> update status " + kodepesan + " = " + status);
                }
            }
        }
        /// <summary>
        /// Marks every partner-sent row that is not yet read as R locally, and sends one R packet
        /// per row with this side's _USERID and the company and group codes. Rows sent by this side
        /// carry _USERID as SourceID and are never selected.
        /// </summary>
        public void KirimStatusDiRead()
        {
            IEnumerable<ChatClient.Model.Model_Chat> KodePesan = from z in list_chat
                                                                 where !z.Status.Equals("R") && z.SourceID == _UserIDTujuan
                                                                 select z;
            if (KodePesan != null)
            {
                foreach (var m in KodePesan.ToList())
                {
                    m.Status = "R";

                    Console.WriteLine(">>> kirim status R untuk " + m.KodeChat);
                    String _iduser = (_UserIDTujuan) ?? "";
                    Setting_variabel.KoneksiUtama.KirimPaketPOST(_iduser, "R", m.KodeChat, _UserIDTujuan, _USERID, _KodeCompany, _KodeGrup);
                }
            }
        }
        #endregion

        #region Update Pesan Terbaru untuk IsRead
        /// <summary>
        /// Sets IsRead to 1 on stored rows of this conversation that are unread and were not sent
        /// by the logged-in user. It then raises AdaUpdateIsRead with the conversation keys, even
        /// when no row changed.
        /// </summary>
        private void Update_Pesan_IsRead()
        {
            using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                string query = "update HistoryChat set IsRead=1  where KodeChat like ? and KodeCompany=? and KodeGrup=? and SourceID not like ? and IsRead=0";
                // The first pattern matches codes that contain the target ID followed by a slash.
                // The last one excludes any SourceID ending in the logged-in UserID, which covers
                // both U7 and C1_split_U7. Null company and group codes are sent as empty strings.
                koneksi_sqlite.Execute(query, "%" + _UserIDTujuan + "/%", _KodeCompany ?? "", _KodeGrup ?? "", "%" + Setting_variabel.UserID);
                koneksi_sqlite.Close();

                AdaUpdateIsReadArgs args = new AdaUpdateIsReadArgs();
                args.UserID = _UserIDTujuan;
                args.KodeCompany = _KodeCompany;
                args.KodeGrup = _KodeGrup;
                OnAdaUpdateIsRead(args);
            }
        }
        #endregion

        #region Panggil Ambil Daftar Chat
        /// <summary>
        /// Loads the stored history into list_chat. The query runs synchronously on the caller's
        /// thread. A worker task then queues one action per row on the dispatcher at Background
        /// priority, so rows appear in query order without blocking input. Each action builds a
        /// Model_Chat, resolves the sender and avatar, sets the button visibilities, adds the row
        /// and scrolls to the bottom.
        /// </summary>
        public async void PanggilAmbilDaftarChat()
        {
            List<IsiDaftarChat> isi_daftar_chat = null;

            isi_daftar_chat = await Ambil_Daftar_Chat();

            // BeginInvoke returns at once, so this task finishes as soon as every row is queued,
            // not when the rows have been added.
            Task t = Task.Factory.StartNew(() =>
            {
                foreach (var s in isi_daftar_chat)
                {
                    // Each queued action captures its own row s, so clearing the lists after await
                    // t does not empty rows still waiting in the dispatcher queue.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {

                        ChatClient.Model.Model_Chat item = new ChatClient.Model.Model_Chat();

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
                        //Ambil Nama User
                        string idasal = item.SourceID;
                        // The sender shown comes from KodeChat rather than SourceID. The code
                        // first looks for an ACM_ id followed by an underscore, and failing that,
                        // split_ACM_ followed by a slash; a code containing ACM_42_ gives ACM_42.
                        // When a pattern matches and MasterDaftarPengguna has the ID, that name
                        // replaces the one the query computed. With no match, idasal stays
                        // SourceID and the query's name is kept.
                        try
                        {
                            Regex pattern = new Regex(@"[\w\W]*(ACM_[0-9]*)_[\w\W\s]*");
                            Match match = pattern.Match(item.KodeChat);
                            if (match.Success)
                            {
                                idasal = match.Groups[1].Value;
                                string namaacm = "Someone";
                                using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
                                {
                                    List<MasterDaftarPengguna> nama = koneksi_sqlite.Query<MasterDaftarPengguna>("select Nama from MasterDaftarPengguna where UserID=?", idasal);
                                    foreach (var pengguna in nama)
                                    {
                                        try
                                        {
                                            namaacm = pengguna.Nama;
                                            item.Nama = namaacm;
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine(ex.Message + " " + ex.StackTrace);
                                        }
                                    }
                                    koneksi_sqlite.Close();
                                }
                            }
                            else
                            {
                                // This second pattern only runs when the first finds nothing. It
                                // catches codes where the ACM_ id sits right after split_ and
                                // before a slash.
                                Regex pattern1 = new Regex(@"[\w\W\s]*split_(ACM_[0-9]*)[\/][\w\W\s]*");
                                Match match1 = pattern1.Match(item.KodeChat);
                                if (match1.Success)
                                {
                                    idasal = match1.Groups[1].Value;
                                    //Ambil Nama User
                                    string namaacm = "Someone";
                                    using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
                                    {
                                        List<MasterDaftarPengguna> nama = koneksi_sqlite.Query<MasterDaftarPengguna>("select Nama from MasterDaftarPengguna where UserID=?", idasal);
                                        foreach (var pengguna in nama)
                                        {
                                            try
                                            {
                                                namaacm = pengguna.Nama;
                                                item.Nama = namaacm;
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(ex.Message + " " + ex.StackTrace);
                                            }
                                        }
                                        koneksi_sqlite.Close();
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }


                        // The comparison with usertmp continues across rows and across later live
                        // additions. The first row of a run from one sender shows the avatar, and
                        // the rest collapse theirs.
                        if (usertmp.Equals(idasal))
                        {
                            item.Foto = "";
                            item.IsVisibleFoto = Visibility.Collapsed;
                        }
                        else
                        {
                            usertmp = idasal;

                            // This action already runs on the dispatcher thread, so this Invoke
                            // performs the assignment at once. The avatar address is built from
                            // idasal and a .jpg suffix.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                item.Foto = "http://profiles.example/images/profpic/" + idasal + ".jpg";
                            });

                        }
                        // An answered offer, or one this side sent (SourceID is _USERID, not the
                        // UserID Model_Chat compares with), hides Accept/Decline; an unanswered
                        // offer from the other side keeps them.
                        if (s.IsClickedAksi || s.SourceID == _USERID) { item.IsClickedAksi = System.Windows.Visibility.Collapsed; }

                        // The stored download flag decides whether the finished icon shows, so
                        // completed downloads keep it after the window is reopened.
                        if (s.IsFinishedDownload)
                        {
                            item.IsFinishedDownload = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            item.IsFinishedDownload = System.Windows.Visibility.Collapsed;
                        }


                        // Scrolling after every added row keeps the newest message visible while
                        // the history streams in.
                        list_chat.Add(item);
                        ScrollListViewOtomatis();

                    }));
                }
            });

            // Both list variables refer to the same list returned by Ambil_Daftar_Chat, so it is
            // cleared and both references are dropped once all rows are queued.
            await t;
            list_tmp.Clear();
            isi_daftar_chat.Clear();
            isi_daftar_chat = null;
            list_tmp = null;
        }
        #endregion

        #region Ambil Daftar Chat
        /// <summary>
        /// Reads every HistoryChat row of this conversation, ordered by CreateDateText ascending,
        /// into list_tmp and returns that same list. Although it is declared async, it contains no
        /// await and runs entirely on the caller's thread. Nama is resolved in order: the other
        /// party's name in MasterTeman, then in MasterDaftarPengguna, then the stored h.Nama, then
        /// Someone.
        /// </summary>
        public async Task<List<IsiDaftarChat>> Ambil_Daftar_Chat()
        {
            using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                /**
                  * P=PENDING
                  * S=SUCCESS_SENT SERVER
                  * D=SUCCESS_SENT CLIENT
                  * R=SUCCESS_READ
                 */
   
                string query = "select distinct h.KodeChat,h.SourceID,h.DestinationID,h.Pesan,h.Status,h.DeliveredTime,h.ReadTime,h.CreateDate,h.KodeIMG,h.Caption,h.KodeFILE,h.Ekstensi,h.KodeCompany,h.KodeGrup,h.KodePrivat,h.AksiP2P,h.Path,h.PathFinal,h.Progress,h.StatusProgres,h.IsSenderP2P,h.IsClickedAksi,h.IsFinishedDownload,( case when (select Nama from MasterTeman where UserID=(case when h.SourceID=? then h.DestinationID  else  h.SourceID end)) is NULL then (case when (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID=? then h.DestinationID  else  h.SourceID end)) is NULL then  (case when h.Nama is NULL then 'Someone' else h.Nama end) else (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID=? then h.DestinationID  else  h.SourceID end)) end) else (select Nama from MasterTeman where UserID=(case when h.SourceID=? then h.DestinationID  else  h.SourceID end))  end) as Nama from HistoryChat h where KodeChat like ? and KodeCompany=? and KodeGrup=? order by CreateDateText  asc";

                Console.WriteLine("query= " + query);
                // The other party is DestinationID when SourceID equals _USERID and SourceID
                // otherwise, so _USERID fills the four CASE parameters. The conversation pattern
                // and the company and group codes follow. CreateDateText holds the yyyy-MM-dd
                // HH:mm:ss.fff text that KirimPesan writes, so sorting it as text gives time
                // order.
                list_tmp = koneksi_sqlite.Query<IsiDaftarChat>(query, _USERID, _USERID, _USERID, _USERID, "%" + _UserIDTujuan + "/%", _KodeCompany ?? "", _KodeGrup ?? "");

                koneksi_sqlite.Close();
            }
            return list_tmp;
        }
        #endregion

        #region Add Paket Chat dan File (HANYA UNTUK MENAMPILKAN DALAM LAYAR SAJA)
        /// <summary>
        /// Tambah PAKET CHAT ke DATAGRID TABLE di INTERFACE
        /// </summary>
        /// <param name="kodepesan"></param>
        /// <param name="idasal"></param>
        /// <param name="idtujuan"></param>
        /// <param name="pesan"></param>
        /// <param name="senttime"></param>
        /// <param name="deliveredtime"></param>
        /// <param name="createddate"></param>
        /// <param name="kodeimg"></param>
        /// <param name="strnama"></param>
        public void AddPaketCHAT(String kodepesan, String idasal, String idtujuan, String pesan, DateTime senttime, DateTime deliveredtime, DateTime createddate, String kodeimg, String strnama)
        {
            // Builds a display row for a text or image message that has already been sent or
            // received. It never writes to HistoryChat. Sender parsing and avatar grouping follow
            // the same KodeChat patterns and the same usertmp rule as the history loader.
            ChatClient.Model.Model_Chat item = new ChatClient.Model.Model_Chat();


            item.KodeChat = kodepesan;
            item.SourceID = idasal;
            item.DestinationID = idtujuan;
            item.Nama = strnama;
            item.Pesan = pesan;
            item.SentTime = senttime;
            item.DeliveredTime = deliveredtime;
            item.CreateDate = createddate;
            item.KodeIMG = kodeimg;
            item.KodeCompany = _KodeCompany;
            item.KodeGrup = _KodeGrup;
            try
            {
                // idasal is overwritten with the ACM_ id parsed from the message code, while
                // SourceID keeps the passed value; only the avatar and name lookup use the parsed
                // id.
                Regex pattern = new Regex(@"[\w\W]*(ACM_[0-9]*)_[\w\W\s]*");
                Match match = pattern.Match(kodepesan);
                if (match.Success)
                {
                    idasal = match.Groups[1].Value;
                }
                else
                {
                    Regex pattern1 = new Regex(@"[\w\W\s]*split_(ACM_[0-9]*)[\/][\w\W\s]*");
                    Match match1 = pattern1.Match(kodepesan);
                    if (match1.Success)
                    {
                        idasal = match1.Groups[1].Value;
                    }
                }
            }
            catch (Exception)
            {

            }

            // Only the first message of a sender run looks up a name. When MasterDaftarPengguna
            // has a row it replaces strnama; otherwise strnama stays. Later messages in the run
            // keep strnama as passed and show no avatar.
            if (usertmp.Equals(idasal))
            {
                item.Foto = "";
                item.IsVisibleFoto = Visibility.Collapsed;
            }
            else
            {
                usertmp = idasal;
                string namapengirim = strnama;

                using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
                {
                    List<MasterDaftarPengguna> nama = koneksi_sqlite.Query<MasterDaftarPengguna>("select Nama from MasterDaftarPengguna where UserID=? ", usertmp);
                    foreach (var pengguna in nama)
                    {
                        try
                        {
                            namapengirim = pengguna.Nama;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message + " " + ex.StackTrace);
                        }
                    }
                    koneksi_sqlite.Close();
                }

                // The Foto and Nama assignments are marshalled to the dispatcher because this
                // method is also called from threads other than the window's.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    item.Foto = "http://profiles.example/images/profpic/" + idasal + ".jpg";
                    item.Nama = namapengirim;
                });


            }

            // A non-blank image code makes this an image row. KodeFILE takes the code, and
            // PathFinal points at the server's port 18083 with a /800 suffix, which
            // TampilViewImage later swaps for /1500.
            if (!kodeimg.Trim().Equals(""))
            {
                item.KodeFILE = kodeimg;
                item.PathFinal = "http://" + Setting_variabel.SERVER_TT_IP + ":18083/" + kodeimg + ".jpg/800";
            }

            // WPF requires a bound ObservableCollection to be changed on the dispatcher thread, so
            // the add is marshalled there.
            Application.Current.Dispatcher.Invoke(() =>
            {
                list_chat.Add(item);
            });
            ScrollListViewOtomatis();
        }
        /// <summary>
        /// Adds a display row for a file or image offer. Unlike AddPaketCHAT it takes no name, so a
        /// new sender run that has no MasterDaftarPengguna row shows Someone. KirimPesan passes a
        /// null kodeimg for a plain file and the offer code for images, and Path keeps the local
        /// source file for btn_viewimg_kanan_Click.
        /// </summary>
        public void AddPaketFILE(String kodepesan, String idasal, String idtujuan, String pesan, DateTime senttime, DateTime deliveredtime, DateTime createddate, String kodefile, String caption, String ekstensi, String path, String statusprogres, String kodeimg)
        {
            ChatClient.Model.Model_Chat item = new ChatClient.Model.Model_Chat();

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
            // This side's own offer carries _USERID, which Model_Chat does not take for the user.
            if (idasal == _USERID) { item.IsClickedAksi = Visibility.Collapsed; }
            try
            {
                // As in AddPaketCHAT, the parsed ACM_ id only drives the avatar and name lookup;
                // SourceID keeps the passed sender.
                Regex pattern = new Regex(@"[\w\W]*(ACM_[0-9]*)_[\w\W\s]*");
                Match match = pattern.Match(kodepesan);
                if (match.Success)
                {
                    idasal = match.Groups[1].Value;
                }
                else
                {
                    Regex pattern1 = new Regex(@"[\w\W\s]*split_(ACM_[0-9]*)[\/][\w\W\s]*");
                    Match match1 = pattern1.Match(kodepesan);
                    if (match1.Success)
                    {
                        idasal = match1.Groups[1].Value;
                    }
                }
            }
            catch (Exception)
            {

            }


            // The avatar grouping shares usertmp with text messages, so a file that follows a text
            // from the same sender shows no avatar.
            if (usertmp.Equals(idasal))
            {
                item.Foto = "";
                item.IsVisibleFoto = Visibility.Collapsed;
            }
            else
            {
                usertmp = idasal;
                string namapengirim = "Someone";
                using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false))
                {
                    List<MasterDaftarPengguna> nama = koneksi_sqlite.Query<MasterDaftarPengguna>("select Nama from MasterDaftarPengguna where UserID=? ", usertmp);
                    foreach (var pengguna in nama)
                    {
                        try
                        {
                            namapengirim = pengguna.Nama;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message + " " + ex.StackTrace);
                        }
                    }
                    koneksi_sqlite.Close();
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    item.Foto = "http://profiles.example/images/profpic/" + idasal + ".jpg";
                    item.Nama = namapengirim;
                });

            }

            // Adds the row on the dispatcher and then scrolls to the newest message.
            Application.Current.Dispatcher.Invoke(() =>
            {
                list_chat.Add(item);
            });
            ScrollListViewOtomatis();
        }
        #endregion

        #region Scroll ke Paling Bawah saat ada chat masuk
        /// <summary>
        /// Searches the visual tree depth first and returns the first ScrollViewer found, counting
        /// the element itself. It returns null when there is none, for example before the list
        /// view's template has been applied.
        /// </summary>
        private ScrollViewer FindScrollViewer(DependencyObject d)
        {
            if (d is ScrollViewer) return d as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var sv = FindScrollViewer(VisualTreeHelper.GetChild(d, i));
                if (sv != null) return sv;
            }
            return null;
        }

        /// <summary>
        /// Runs on the dispatcher so callers on other threads can use it, and does nothing when no
        /// ScrollViewer exists yet.
        /// </summary>
        private void ScrollListViewOtomatis()
        {

            Application.Current.Dispatcher.Invoke(() =>
            {


                var sv = FindScrollViewer(listview_chat);
                if (sv != null) sv.ScrollToBottom();

            });
        }
        #endregion

        #region Generator Random Number
        /// <summary>
        /// Reads four random bytes as a signed Int32, so the result can be any int, including
        /// negatives and zero.
        /// </summary>
        private int randomnumber()
        {
            Int32 someInt32 = 0;
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] bytes = new byte[4];
                rng.GetBytes(bytes);
                someInt32 = BitConverter.ToInt32(bytes, 0);
            }
            return someInt32;
        }
        /// <summary>
        /// Works like randomnumber, except that a zero result is replaced by Random.Next, which is
        /// never negative.
        /// </summary>
        private int randomnumberX()
        {
            int r = 0;
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] bytes = new byte[4];
                rng.GetBytes(bytes);
                r = BitConverter.ToInt32(bytes, 0);
            }
            if (r == 0)
            {
                r = new Random().Next();
            }
            return r;
        }
        #endregion


        #region Testing Macam Masuk chat
        /// <summary>
        /// Replaces the list with 20 sample rows of repeated text. The loop bound calls
        /// randomnumberX again on every pass, so a negative draw ends the loop at once and leaves
        /// Pesan null.
        /// </summary>
        private void TestGenerate()
        {
            list_chat.Clear();


            for (int i = 0; i < 20; i++)
            {
                ChatClient.Model.Model_Chat item = new ChatClient.Model.Model_Chat();
                for (int k = 0; k < randomnumberX(); k++)
                {
                    item.Pesan += "Ini adalah pesan contoh yang dikirim bro ";
                }

                // When i is 0 the product is always 0, so the partner is the sender. An odd
                // product leaves a remainder of 1 or -1, and both choose this side; parity
                // survives any overflow in the multiplication.
                if (i * randomnumber() % 2 == 0)
                    item.SourceID = _UserIDTujuan;
                else
                    item.SourceID = _USERID;

                list_chat.Add(item);
            }
            ScrollListViewOtomatis();

        }
        #endregion

        #region Kirim Pesan
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example, it's
        /// becomes it''s. A null value stays null and then joins the SQL text as an empty string.
        /// </summary>
        private static string EscapeSql(string nilai)
        {
            return nilai == null ? null : nilai.Replace("'", "''");
        }

        /// <summary>
        /// Sends the typed text and then any staged attachment, each on its own terms. Text is sent
        /// only when it is not blank and a connection exists; the attachment is sent whenever a
        /// path is staged and a connection exists. Trailing whitespace is trimmed from the text,
        /// but leading whitespace is kept.
        /// </summary>
        private void KirimPesan()
        {
            String pesan = textbox_input.Text;
            pesan = pesan.TrimEnd();


            if (!pesan.Trim().Equals(""))
            {
                //Kirim ke server untuk disimpan
                if (Setting_variabel.KoneksiUtama != null)
                {
                    String _iduser = (_UserIDTujuan) ?? "";
                    // Message codes are generated from _USERIDSTAFF plus _USERID and the target,
                    // so a staff member and the company account produce different codes in one
                    // conversation.
                    String kodepesan = Setting_variabel.generate_kodepesan(_USERIDSTAFF + _USERID, _UserIDTujuan);
                    String kodeimg = "";

                    Setting_variabel.KoneksiUtama.KirimPaketSEND(_iduser, _USERID, _UserIDTujuan, pesan, kodepesan, kodeimg, _KodeCompany, _KodeGrup, Setting_variabel.NamaPengguna);

                    DateTime dt = DateTime.Now;

                    // The local echo uses the same moment for sent, delivered and created times,
                    // and the logged-in user's name.
                    AddPaketCHAT(kodepesan, _USERID, _UserIDTujuan, pesan, dt, dt, dt, kodeimg, Setting_variabel.NamaPengguna);


                    // The input is cleared only after sending, so with no connection the typed
                    // text stays in the box.
                    textbox_input.Text = "";
                }
            }

            if (Setting_variabel.KoneksiUtama != null)
            {
                if (!PATH_ATTACH_FILE.Equals(""))
                {
                    // One code names the offer everywhere: the P2P queue entry, the image queue,
                    // the chat row and the HistoryChat insert.
                    String kodeP2P = Setting_variabel.generate_kodeImage(Setting_variabel.UserID);
                    // The message code names the chat row, while kodeP2P names the file or image
                    // being offered.
                    String kodepesan = Setting_variabel.generate_kodepesan(_USERIDSTAFF + _USERID, _UserIDTujuan);
                    DateTime dt = DateTime.Now;
                    // This format sorts correctly as text, which the history query relies on when
                    // it orders by CreateDateText.
                    String format = "yyyy-MM-dd HH:mm:ss.fff";
                    String senttime = dt.ToString(format);
                    
                    // A P2P queue entry is added in every mode, including images, and it carries
                    // the offer code, the path and the target.
                    Model_P2P model_p2p = new Model_P2P();
                    model_p2p.Kode = kodeP2P;
                    model_p2p.Path = PATH_ATTACH_FILE;
                    model_p2p.TujuanID = _UserIDTujuan;
                    Setting_variabel.list_antrian_P2P.Add(model_p2p);

                    // An image (modes 1 and 2) is read whole into memory, and the Base64 copy adds
                    // about a third: a 3 MB image becomes 4 MB of text, and the queue entry keeps
                    // both. A plain file goes to the peer from disk and is not read here.
                    byte[] attachbuffer = ModeClickedBtn != 0 ? File.ReadAllBytes(PATH_ATTACH_FILE) : null;
                    String strbyte64 = attachbuffer != null ? Convert.ToBase64String(attachbuffer, 0, attachbuffer.Length) : null;
                    Model_Antrian_Gambar ant = new Model_Antrian_Gambar();
                    ant.BufferAsli = strbyte64;
                    ant.BufferByte = attachbuffer;
                    ant.SourceID = Setting_variabel.UserID;
                    ant.TujuanID = _UserIDTujuan;
                    ant.KodeIMG = kodeP2P;
                    ant.KodeGrup = _KodeGrup;
                    ant.KodeCompany = _KodeCompany;
                    // Only images (modes 1 and 2) are uploaded; a plain file goes to the peer.
                    if (ModeClickedBtn != 0)
                    {
                        Setting_variabel.list_antrian_gambar.Add(ant);
                    }

                    // The byte count becomes size text that is appended to the caption after a
                    // line break in both the row and the stored Pesan.
                    String strsize = Setting_variabel.KoneksiUtama.SizeSuffix(SIZE_ATTACH_FILE);
                    if (ModeClickedBtn == 0)
                    {
                        // Mode 0, a plain file: the row shows with no image code, a request packet
                        // offers kodeP2P to the partner, and HistoryChat gets a pending (P) row
                        // already marked read. The insert runs only when no row with this KodeChat
                        // exists, so a repeated code adds nothing. The three date columns get dt's
                        // default string form, and CreateDateText gets the sortable senttime.
                        AddPaketFILE(kodepesan, _USERID, _UserIDTujuan, CAPTION_ATTACH_FILE + "\r\n" + strsize, dt, dt, dt, kodeP2P, CAPTION_ATTACH_FILE, EKSTENSI_ATTACH_FILE, PATH_ATTACH_FILE, "Waiting for response...", null);
                        Setting_variabel.KoneksiUtama.KirimPaketREQP2P(_UserIDTujuan, _USERID, _UserIDTujuan, kodeP2P, Setting_variabel._INDIRECT, _KodeCompany, _KodeGrup);

                        Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,Caption,Ekstensi,Path,KodeCompany,KodeGrup,IsRead,Nama) select * from (select '" + EscapeSql(kodepesan) + "','" + EscapeSql(_USERID) + "','" + EscapeSql(_UserIDTujuan) + "','" + EscapeSql(CAPTION_ATTACH_FILE + "\r\n" + strsize) + "','P','" + dt + "','" + dt + "','" + dt + "',NULL,'" + senttime + "','" + EscapeSql(kodeP2P) + "','" + EscapeSql(CAPTION_ATTACH_FILE) + "','" + EscapeSql(EKSTENSI_ATTACH_FILE) + "','" + EscapeSql(PATH_ATTACH_FILE) + "','" + EscapeSql(_KodeCompany) + "','" + EscapeSql(_KodeGrup) + "',1,'" + EscapeSql(Setting_variabel.NamaPengguna) + "') as tmp  where not exists (select * from HistoryChat where KodeChat='" + EscapeSql(kodepesan) + "' )  ");
                    }
                    else if (ModeClickedBtn == 1)
                    {
                        // Mode 1, an image from disk: KodeIMG and KodeFILE both take the offer
                        // code, no request packet is sent, and KirimPaketIMGP2P is started on the
                        // thread pool so this handler does not wait for the upload.
                        AddPaketFILE(kodepesan, _USERID, _UserIDTujuan, CAPTION_ATTACH_FILE + "\r\n" + strsize, dt, dt, dt, kodeP2P, CAPTION_ATTACH_FILE, EKSTENSI_ATTACH_FILE, PATH_ATTACH_FILE, "Waiting for response...", kodeP2P);

                        Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,Caption,Ekstensi,Path,KodeCompany,KodeGrup,IsRead,Nama) select * from (select '" + EscapeSql(kodepesan) + "','" + EscapeSql(_USERID) + "','" + EscapeSql(_UserIDTujuan) + "','" + EscapeSql(CAPTION_ATTACH_FILE + "\r\n" + strsize) + "','P','" + dt + "','" + dt + "','" + dt + "','" + EscapeSql(kodeP2P) + "','" + senttime + "','" + EscapeSql(kodeP2P) + "','" + EscapeSql(CAPTION_ATTACH_FILE) + "','" + EscapeSql(EKSTENSI_ATTACH_FILE) + "','" + EscapeSql(PATH_ATTACH_FILE) + "','" + EscapeSql(_KodeCompany) + "','" + EscapeSql(_KodeGrup) + "',1,'" + EscapeSql(Setting_variabel.NamaPengguna) + "') as tmp  where not exists (select * from HistoryChat where KodeChat='" + EscapeSql(kodepesan) + "' )  ");
                        Task.Run(() => Setting_variabel.KoneksiUtama.KirimPaketIMGP2P());
                    }
                    else if (ModeClickedBtn == 2)
                    {
                        // Mode 2, a screenshot: the path comes from this target's entry in
                        // list_window_chat_publicaccount_V2. The caption is the screenshot's file
                        // name, and the entry's PathScreenshot is cleared after queuing, so the
                        // next screenshot starts empty. Nothing is sent when the entry is missing
                        // or its path is empty.
                        var item = Setting_variabel.list_window_chat_publicaccount_V2.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
                        if (item != null)
                        {
                            if (!item.PathScreenshot.Equals(""))
                            {
                                String caption = Path.GetFileName(item.PathScreenshot);
                                AddPaketFILE(kodepesan, _USERID, _UserIDTujuan, caption + "\r\n" + strsize, dt, dt, dt, kodeP2P, caption, EKSTENSI_ATTACH_FILE, item.PathScreenshot, "Waiting for response...", kodeP2P);
                                Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,Caption,Ekstensi,Path,KodeCompany,KodeGrup,IsRead,Nama) select * from (select '" + EscapeSql(kodepesan) + "','" + EscapeSql(_USERID) + "','" + EscapeSql(_UserIDTujuan) + "','" + EscapeSql(CAPTION_ATTACH_FILE + "\r\n" + strsize) + "','P','" + dt + "','" + dt + "','" + dt + "','" + EscapeSql(kodeP2P) + "','" + senttime + "','" + EscapeSql(kodeP2P) + "','" + EscapeSql(caption) + "','" + EscapeSql(EKSTENSI_ATTACH_FILE) + "','" + EscapeSql(item.PathScreenshot) + "','" + EscapeSql(_KodeCompany) + "','" + EscapeSql(_KodeGrup) + "',1,'" + EscapeSql(Setting_variabel.NamaPengguna) + "') as tmp  where not exists (select * from HistoryChat where KodeChat='" + EscapeSql(kodepesan) + "' )  ");
                                Task.Run(() => Setting_variabel.KoneksiUtama.KirimPaketIMGP2P());
                                item.PathScreenshot = "";
                            }
                        }

                    }

                    // Staging is cleared after every attachment attempt, which also hides the
                    // attachment bar.
                    InsertorDeleteAttachFile(false, "",  "",  "");
                }
            }
        }

        private void button_send_Click(object sender, RoutedEventArgs e)
        {
            KirimPesan();
        }
        #endregion

        #region Metro Window Animasi (Background,Glow,Shake)
        /// <summary>
        /// Activation switches the header and insert button to the orange accent and marks this
        /// conversation's messages read again, so messages that arrive while the window is in the
        /// background become read when it is focused.
        /// </summary>
        private void MetroWindow_Activated_1(object sender, EventArgs e)
        {
            canvas_atas.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#ffFB8633") as SolidColorBrush;
            btn_insert.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#ffFB8633") as SolidColorBrush;
            WIN_AKTIF = true;
            Update_Pesan_IsRead();
        }

        /// <summary>
        /// Deactivation greys the header and insert button; read marks are no longer written until
        /// the window is activated again.
        /// </summary>
        private void MetroWindow_Deactivated_1(object sender, EventArgs e)
        {
            canvas_atas.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FF888888") as SolidColorBrush;
            btn_insert.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#FF888888") as SolidColorBrush;
            WIN_AKTIF = false;
        }

        #endregion

        #region Animasi Efek Glitch Kedip2 Transparant Warna
        /// <summary>
        /// Hovering shows the overlay at 0.7 and fades it out after 4 seconds over 2. With
        /// FillBehavior.Stop, the opacity returns to its local value of 0.7 when the animation
        /// ends, so Completed sets it to 0 explicitly.
        /// </summary>
        private void grid_flip_MouseEnter(object sender, MouseEventArgs e)
        {
            grid_flip.Opacity = 0.7;
            DoubleAnimation da_opacity_grid_flip = new DoubleAnimation
            {
                To = 0,
                BeginTime = TimeSpan.FromSeconds(4),
                Duration = TimeSpan.FromSeconds(2),
                FillBehavior = FillBehavior.Stop

            };

            da_opacity_grid_flip.Completed += (s, a) =>
            {
                grid_flip.Opacity = 0;
            };

            grid_flip.BeginAnimation(OpacityProperty, da_opacity_grid_flip);

        }

        /// <summary>
        /// Shows the overlay at 0.5 and starts a dispatcher timer whose tick lowers opacity by
        /// 0.01. That takes about 50 ticks before timer_Tick resets it and stops the timer.
        /// </summary>
        private void start_timer_animasi()
        {
            grid_flip.Opacity = 0.5;
            grid_flip.Visibility = System.Windows.Visibility.Visible;

            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1);
            timer.Tick += timer_Tick;

            timer.Start();
        }

        private void stop_timer_animasi()
        {
            grid_flip.Visibility = System.Windows.Visibility.Hidden;

            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// A System.Timers handler runs on a pool thread, so the shake is marshalled to the
        /// dispatcher.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                NudgeWindow(window_chat);

            });

        }

        /// <summary>
        /// Once opacity has fallen to 0 or below, it is reset to 0.5 for the next run and the
        /// overlay is hidden.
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
        #endregion

        #region Animasi Jitter Besar Kecil
        /// <summary>
        /// Moves the window 81 times to random offsets of 1 to 8 pixels right and down from its
        /// start, because Random.Next excludes its upper bound, and then restores the start
        /// position. It all runs synchronously on the UI thread, so the window does not repaint
        /// between moves.
        /// </summary>
        public void NudgeWindow(Window window)
        {
            int SensitivityMin = 9;
            int SensitivityModulus = 1;

            int StartLeft = (int)window.Left;
            int StartTop = (int)window.Top;
            int PositionModulus;

            Random RandomNumberGenerator = new Random();

            for (int i = 0; i <= 80; i++)
            {
                PositionModulus = RandomNumberGenerator.Next(StartLeft + SensitivityModulus, StartLeft + SensitivityMin);
                window.Left = PositionModulus;
                PositionModulus = RandomNumberGenerator.Next(StartTop + SensitivityModulus, StartTop + SensitivityMin);
                window.Top = PositionModulus;
            }
            window.Left = StartLeft;
            window.Top = StartTop;
        }
        #endregion

        /// <summary>
        /// Pressing Return sends just as the send button does.
        /// </summary>
        private void textbox_input_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                KirimPesan();
            }
        }

        /// <summary>
        /// Shows a MahApps progress dialog without a cancel button and keeps its controller in
        /// dialog for closeMessageAsyncFromMainWindow.
        /// </summary>
        public async Task showMessageAsyncFromMainWindow()
        {
            dialog = await this.ShowProgressAsync("Su", "Cak", false);
        }
        /// <summary>
        /// dialog is only set by showMessageAsyncFromMainWindow, so that must have completed
        /// first.
        /// </summary>
        public async Task closeMessageAsyncFromMainWindow()
        {
            await dialog.CloseAsync();
        }

        #region KLIK BUTTON BROWSE ATTACHFILE

        /// <summary>
        /// When insert is true it stores the caption, extension and path, reads the size through
        /// FileInfo and shows the attachment bar; reading Length throws FileNotFoundException for a
        /// missing file. When insert is false it clears all four fields and hides the bar. The file
        /// name and extension labels are set by the callers, not here.
        /// </summary>
        private void InsertorDeleteAttachFile(bool insert, String path, String caption, String ekstensi)
        {
            if (insert)
            {
                CAPTION_ATTACH_FILE = caption;
                EKSTENSI_ATTACH_FILE = ekstensi;
                PATH_ATTACH_FILE = path;
                FileInfo fi = new FileInfo(path);
                SIZE_ATTACH_FILE = fi.Length;
                grid_attachfile.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                CAPTION_ATTACH_FILE = "";
                EKSTENSI_ATTACH_FILE = "";
                PATH_ATTACH_FILE = "";
                SIZE_ATTACH_FILE = 0;
                grid_attachfile.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stages any file as mode 0. The file is opened and closed once to prove it can be read;
        /// on failure a message box shows and nothing is staged. The extension is shown upper case
        /// without the dot, so report.pdf shows PDF.
        /// </summary>
        private void btn_insert_Click(object sender, RoutedEventArgs e)
        {
            ModeClickedBtn = 0;
            Stream myStream = null;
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
                        String strekstensi = System.IO.Path.GetExtension(openFileDialog1.FileName).Replace(".", "").ToUpper();
                        String filenamepath = openFileDialog1.FileName;
                        String filename = System.IO.Path.GetFileName(openFileDialog1.FileName);

                        Console.WriteLine(filenamepath + strekstensi);

                        label_ekstensi.Content = strekstensi ?? "";
                        label_namafile.Content = filename ?? "";

                        InsertorDeleteAttachFile(true, filenamepath, filename, strekstensi);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }
            }
            else
            {

            }
        }

        /// <summary>
        /// Clears the staging, and if this target has a pending screenshot, deletes the file and
        /// empties its PathScreenshot so it cannot be sent later.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            InsertorDeleteAttachFile(false, "", "", "");
            var item = Setting_variabel.list_window_chat_publicaccount_V2.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (item != null)
            {
                if (!item.PathScreenshot.Equals(""))
                {
                    if (File.Exists(item.PathScreenshot))
                    {
                        File.Delete(item.PathScreenshot);
                    }
                    item.PathScreenshot = "";
                }
            }
        }

        #endregion

        #region KLIK BUTTON OPEN ATTACH FILE YG SUDAH DIDOWNLOAD
        /// <summary>
        /// Opens the received file with the shell's default handler, or shows a warning when
        /// PathFinal does not exist yet.
        /// </summary>
        private async void btn_open_Click(object sender, RoutedEventArgs e)
        {
            //description: klik button open

            ChatClient.Model.Model_Chat item = ((Button)sender).DataContext as ChatClient.Model.Model_Chat;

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
        #endregion

        #region KLIK BUTTON DECLINE ATTACH FILE
        /// <summary>
        /// Declining hides Accept and Decline and stores IsClickedAksi=1 for the file code, so a
        /// reload keeps them hidden. It then answers the offer's sender with 0 and no port. The
        /// offer's destination and source are passed in reverse order to the response.
        /// </summary>
        private void btn_decline_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            ChatClient.Model.Model_Chat item = button.DataContext as ChatClient.Model.Model_Chat;
            Console.WriteLine("KLIK DECLINE: " + item.Pesan + " - " + item.KodeFILE);

            item.IsClickedAksi = System.Windows.Visibility.Collapsed;
            Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("update HistoryChat set IsClickedAksi=1 where KodeFILE='" + EscapeSql(item.KodeFILE) + "'");

            Setting_variabel.KoneksiUtama.KirimPaketRESP2P(item.SourceID, item.KodeFILE, "0", "", item.DestinationID, item.SourceID, Setting_variabel._INDIRECT, _KodeCompany, _KodeGrup);
        }
        #endregion

        #region KLIK BUTTON ACCEPT ATTACH FILE
        /// <summary>
        /// Accepting hides the buttons and stores the choice like Decline. It then opens a listener
        /// on a random port before replying 1 with that port, so the sender connects to a port that
        /// is already listening. The listener takes the row's own company and group codes, while
        /// the reply uses the window's codes.
        /// </summary>
        private void btn_accept_Click(object sender, RoutedEventArgs e)
        {
            //description: jika mau download file
            Button button = sender as Button;
            ChatClient.Model.Model_Chat item = button.DataContext as ChatClient.Model.Model_Chat;
            Console.WriteLine("KLIK ACCEPT: " + item.Pesan + " - " + item.KodeFILE);

            item.IsClickedAksi = System.Windows.Visibility.Collapsed;
            Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("update HistoryChat set IsClickedAksi=1 where KodeFILE='" + EscapeSql(item.KodeFILE) + "'");

            int port = Setting_variabel.KoneksiUtama.ambil_random_port(2000, 60000);
            Setting_variabel.KoneksiUtama.EksekusiListenP2P(port, item.KodeFILE, item.SourceID,item.KodeCompany, item.KodeGrup);
            Setting_variabel.KoneksiUtama.KirimPaketRESP2P(item.SourceID, item.KodeFILE, "1", port + "", item.DestinationID, item.SourceID, Setting_variabel._INDIRECT, _KodeCompany, _KodeGrup);
        }
        #endregion

        #region Browse Image
        /// <summary>
        /// Stages an image as mode 1. The dialog offers only jpg, jpeg and png files, and the
        /// readability check and labels work the same way as for plain files.
        /// </summary>
        private void btn_img_Click(object sender, RoutedEventArgs e)
        {
            ModeClickedBtn = 1;
            Stream myStream = null;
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
                        String strekstensi = System.IO.Path.GetExtension(openFileDialog1.FileName).Replace(".", "").ToUpper();
                        String filenamepath = openFileDialog1.FileName;
                        String filename = System.IO.Path.GetFileName(openFileDialog1.FileName);

                        Console.WriteLine(filenamepath + strekstensi);

                        label_ekstensi.Content = strekstensi ?? "";
                        label_namafile.Content = filename ?? "";

                        InsertorDeleteAttachFile(true, filenamepath, filename, strekstensi);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }
            }
            else
            {

            }
        }
        #endregion

        #region Resize Image sebelum di Kirim
        /// <summary>
        /// Scales an image by width when width is positive, otherwise by height when height is
        /// positive, otherwise keeps its size, always keeping the aspect ratio. For example,
        /// 1600x1200 with width 800 gives a factor of 0.5 and an output of 800x600. The image is
        /// drawn on white, so transparent areas become white, and it is encoded in the format
        /// chosen from the path's extension.
        /// </summary>
        private byte[] getResizedImage(String path, int width, int height)
        {
            Bitmap imgIn = new Bitmap(path);
            double y = imgIn.Height;
            double x = imgIn.Width;

            double factor = 1;
            if (width > 0)
            {
                factor = width / x;
            }
            else if (height > 0)
            {
                factor = height / y;
            }

            MemoryStream outStream = new MemoryStream();

            Bitmap imgOut = new Bitmap((int)(x * factor), (int)(y * factor));

            Graphics g = Graphics.FromImage(imgOut);
            g.Clear(System.Drawing.Color.White);
            g.DrawImage(imgIn, new Rectangle(0, 0, (int)(factor * x), (int)(factor * y)), new Rectangle(0, 0, (int)x, (int)y), GraphicsUnit.Pixel);

            imgOut.Save(outStream, getImageFormat(path));
            return outStream.ToArray();
        }

        /// <summary>
        /// Extension matching is case sensitive, and anything unlisted falls back to JPEG, so
        /// photo.PNG is encoded as JPEG.
        /// </summary>
        private System.Drawing.Imaging.ImageFormat getImageFormat(string path)
        {
            string ext = System.IO.Path.GetExtension(path);
            switch (ext)
            {
                case ".bmp":
                    return System.Drawing.Imaging.ImageFormat.Bmp;
                case ".gif":
                    return System.Drawing.Imaging.ImageFormat.Gif;
                case ".jpg":
                    return System.Drawing.Imaging.ImageFormat.Jpeg;
                case ".png":
                    return System.Drawing.Imaging.ImageFormat.Png;
            }
            return System.Drawing.Imaging.ImageFormat.Jpeg;
        }
        #endregion

        #region Method Paksa Minimize Semua Window PAKSA!
        /// <summary>
        /// Minimizes every registered chat window that has a Window, this one included, before the
        /// screenshot tool opens.
        /// </summary>
        private void MinimizeSemuaWindow()
        {
            var list_item = Setting_variabel.list_window_chat_publicaccount_V2.FindAll(bk => bk.Window != null);
            if (list_item != null)
            {
                for (int i = 0; i < list_item.Count; i++)
                {
                    list_item[i].Window.WindowState = System.Windows.WindowState.Minimized;
                }
            }
        }
        #endregion

        #region BROWSE SCREEN SHOT KL+
        /// <summary>
        /// Stages a screenshot as mode 2. It deletes any earlier screenshot for this target and
        /// then opens Window_Screenshot maximized and modal; ShowDialog blocks until it closes.
        /// Afterwards the target's entry is looked up again, and a non-empty PathScreenshot is
        /// staged with its file name and upper-case extension.
        /// </summary>
        private void btn_screenshot_Click(object sender, RoutedEventArgs e)
        {
            ModeClickedBtn = 2;
            MinimizeSemuaWindow();
            var item = Setting_variabel.list_window_chat_publicaccount_V2.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (item != null)
            {
                if (!item.PathScreenshot.Equals(""))
                {
                    if (File.Exists(item.PathScreenshot))
                    {
                        File.Delete(item.PathScreenshot);
                    }
                    item.PathScreenshot = "";
                }
            }

            Console.WriteLine("_UserIDTujuan="+ _UserIDTujuan);

            Window_Screenshot window = new Window_Screenshot(_UserIDTujuan);
            window.WindowState = System.Windows.WindowState.Maximized;
            window.ShowDialog();

            for (int i = 0; i < Setting_variabel.list_window_chat_publicaccount_V2.Count; i++)
            {
                Console.WriteLine("bk.UserIDTujuan=" + Setting_variabel.list_window_chat_publicaccount_V2[i].UserIDTujuan);
            }
            
            item = Setting_variabel.list_window_chat_publicaccount_V2.Find(bk => bk.UserIDTujuan == _UserIDTujuan);

            if (item != null)
            {
                Console.WriteLine("Ada ="+_UserIDTujuan);
                if (!item.PathScreenshot.Equals(""))
                {
                    Console.WriteLine("Masuk");
                    PATH_ATTACH_FILE = item.PathScreenshot;

                    String ekstensi = Path.GetExtension(item.PathScreenshot).Replace(".", "").ToUpper();
                    String caption = Path.GetFileName(item.PathScreenshot);

                    label_ekstensi.Content = ekstensi ?? "";
                    label_namafile.Content = caption ?? "";



                    InsertorDeleteAttachFile(true, PATH_ATTACH_FILE, caption, ekstensi);
                }
                else
                {
                    Console.WriteLine("Else");
                }

            }
        }
        #endregion

        /// <summary>
        /// Passes the clicked row to the image viewer.
        /// </summary>
        private async void btn_viewimg_Click(object sender, RoutedEventArgs e)
        {
            //description: klik button view image untuk PREVIEW IMAGE

            Button button = sender as Button;
            ChatClient.Model.Model_Chat item = button.DataContext as ChatClient.Model.Model_Chat;

            Console.WriteLine("KLIK VIEW: " + item.Pesan + " - " + item.KodeFILE + " - " + item.PathFinal);

            TampilViewImage(item);
        }

        /// <summary>
        /// Shows the viewer overlay with a larger rendition. The greedy group keeps everything
        /// before the last 800 and appends 1500, so an address ending in .jpg/800 becomes
        /// .jpg/1500. A null PathFinal makes Match throw ArgumentNullException, which the
        /// ArgumentException handler catches.
        /// </summary>
        private void TampilViewImage(Model_Chat item)
        {
            grid_imageview.Visibility = System.Windows.Visibility.Visible;
            String path = item.PathFinal;
            try
            {
                Regex pattern = new Regex(@"([\w\W\s]*)800");
                path = pattern.Match(path).Groups[1].Value + "1500";
            }
            catch (ArgumentException)
            {
                path = item.PathFinal;
            }
            Console.WriteLine(path);
            cached_viewimg.ImageUrl = path;

            // The row is kept so the download button knows an image is showing.
            ITEM_VIEW = item;
        }


        #region Event

        /// <summary>
        /// Raised by Update_Pesan_IsRead with the partner ID and the company and group codes of the
        /// conversation whose rows were marked read.
        /// </summary>
        public event AdaUpdateIsReadEventHandler AdaUpdateIsRead;
        protected virtual void OnAdaUpdateIsRead(AdaUpdateIsReadArgs e)
        {
            if (AdaUpdateIsRead != null)
                AdaUpdateIsRead(this, e);
        }

        #endregion
        #region Dispose Window (reset Control)
        /// <summary>
        /// Suppresses finalization for this window and forces a collection. Unlike HapusResource,
        /// it releases no list or control.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine("DISPOSE IKIIII");
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        #endregion

        private void window_chat_Closing(object sender, CancelEventArgs e)
        {
            
        }

        /// <summary>
        /// Hides the viewer but keeps ITEM_VIEW, so the download button still refers to the last
        /// image shown.
        /// </summary>
        private void btn_cancel_viewimg_Click(object sender, RoutedEventArgs e)
        {
            grid_imageview.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Opens Path, the local source file of an offer this side made, whereas btn_open_Click
        /// opens PathFinal, the received copy. A missing file shows a warning.
        /// </summary>
        private async void btn_viewimg_kanan_Click(object sender, RoutedEventArgs e)
        {
            //description: klik button open

            Button button = sender as Button;
            ChatClient.Model.Model_Chat item = button.DataContext as ChatClient.Model.Model_Chat;

            Console.WriteLine("KLIK VIEW: " + item.Pesan + " - " + item.KodeFILE);
            Console.WriteLine("lokasi gambar:"+item.Path);
            if (File.Exists(item.Path))
            {
                Process.Start(item.Path);
            }
            else
            {
                await DialogManager.ShowMessageAsync(this, "Warning", "Could not open file. File is not exists");
            }
        }



        /// <summary>
        /// Saves the image currently in the viewer. The encoder comes from the chosen extension:
        /// .jpg gives JPEG, .bmp gives BMP, and anything else, .jpeg included, gives PNG. Nothing
        /// is saved unless an image has been shown since the window opened.
        /// </summary>
        private void btn_download_viewimg_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.Filter = "Images|*.png;*.jpg";
            System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Png;

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                switch (System.IO.Path.GetExtension(saveFileDialog1.FileName).ToLower())
                {
                    case ".jpg":
                        format = System.Drawing.Imaging.ImageFormat.Jpeg;
                        break;

                    case ".bmp":
                        format = System.Drawing.Imaging.ImageFormat.Bmp;
                        break;
                }
                if (ITEM_VIEW != null)
                {
                    Console.WriteLine("nama file:" + saveFileDialog1.FileName);

                    BitmapEncoder encoder = format.Equals(System.Drawing.Imaging.ImageFormat.Jpeg) ? new JpegBitmapEncoder() : format.Equals(System.Drawing.Imaging.ImageFormat.Bmp) ? (BitmapEncoder)new BmpBitmapEncoder() : new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create((BitmapImage)((System.Windows.Controls.Image)cached_viewimg).Source));

                    using (var fileStream = new FileStream(saveFileDialog1.FileName, FileMode.Create))
                    {
                        encoder.Save(fileStream);
                    }
                }
            }
        }
    }
}
