/*
 * Runs one conversation window, keyed by partner id, company code and group code. It loads the
 * conversation's stored history from the local SQLite database into list_chat, which the list view
 * shows, and then appends each sent or received text or file offer through AddPaketCHAT and
 * AddPaketFILE. Outgoing traffic goes through Setting_variabel.KoneksiUtama: text as a SEND
 * packet, files as a P2P request plus a HistoryChat row. A pending attachment lives in the
 * *_ATTACH_FILE fields until the next send clears it, and ModeClickedBtn picks the send branch.
 * WIN_AKTIF decides whether a newly added message sends read receipts or shakes and flashes the
 * window.
 */
namespace ChatClient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using SQLite;
    using System.Collections.ObjectModel;
    using MahApps.Metro;
    using MahApps.Metro.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Controls;
    using Microsoft.Win32;
    using System.IO;
    using WelveTo;
    using System.Security.Cryptography;
    using MahApps.Metro.Controls.Dialogs;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Data;

    public partial class Window_Chat_Grup : MetroWindow , INotifyPropertyChanged
    {
        /// <summary>
        /// Backs MyTitle3, the conversation name that the window's bindings read through
        /// DataContext = this. The setter also raises PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty MyTitleProperty = DependencyProperty.Register("MyTitle3", typeof(string), typeof(MainWindow));
        public string MyTitle3
        {
            get { return (string)GetValue(MyTitleProperty); }
            set { SetValue(MyTitleProperty, value); OnPropertyChanged("MyTitle3"); }
        }
        /// <summary>
        /// Backs MyFoto3, the partner photo path, in the same way as MyTitle3.
        /// </summary>
        public static readonly DependencyProperty MyFotoProperty = DependencyProperty.Register("MyFoto3", typeof(string), typeof(MainWindow));
        public string MyFoto3
        {
            get { return (string)GetValue(MyFotoProperty); }
            set { SetValue(MyFotoProperty, value); OnPropertyChanged("MyFoto3"); }
        }
        
        /// <summary>
        /// Raised by OnPropertyChanged from the MyTitle3 and MyFoto3 setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

		
		/// <summary>
		/// Row shape that the SQLite Query in Ambil_Daftar_Chat fills by column name. IsClickedAksi
		/// and IsFinishedDownload are bool here, and PanggilAmbilDaftarChat turns them into the
		/// Visibility values Model_Chat uses. Nama holds the computed name column.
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
        /// Set once in the constructor, these fields identify the conversation. _UserIDTujuan goes
        /// into the KodeChat LIKE pattern "%id/%", and the company and group codes are compared as
        /// "" when null.
        /// </summary>
        private string _UserIDTujuan;
        private string _NamaIDTujuan;
        private string _StatusProfil;
        private string _KodeCompany;
        private string _KodeGrup;
        private string _Foto;      

        /// <summary>
        /// Copies nothing. It checks the event for subscribers and raises it with the given
        /// property name.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Clears and drops both list_chat and listview_chat. After this, any method that touches
        /// either field, such as the Update*P2P methods or AddPaket*, throws
        /// NullReferenceException, so it must be the last call made on the window.
        /// </summary>
        public void HapusResource()
        {
            list_chat.Clear();
            list_chat = null;

            listview_chat.ItemsSource = null;
            listview_chat.Items.Clear();
            listview_chat = null;

            // Forces a collection, waits for pending finalizers, then collects again, so objects
            // freed by finalizers are reclaimed too.
            GC.Collect(3);
            GC.WaitForPendingFinalizers();
            GC.Collect(3);



        }

        /// <summary>
        /// Pending attachment. An empty path means none. InsertorDeleteAttachFile is the only
        /// method that fills or clears all four fields together.
        /// </summary>
        private string PATH_ATTACH_FILE = "";
        private string CAPTION_ATTACH_FILE = "";
        private string EKSTENSI_ATTACH_FILE = "";
        private long SIZE_ATTACH_FILE = 0;
        /// <summary>
        /// Send branch for the attachment: 0 for any file from btn_insert (indirect request, no
        /// KodeIMG), 1 for an image from btn_img (direct request, KodeIMG = P2P code), 2 for a
        /// screenshot from btn_screenshot.
        /// </summary>
        private int ModeClickedBtn = 0;

        /// <summary>
        /// ItemsSource of listview_chat. Adding happens through the dispatcher so the bound view is
        /// changed on the UI thread.
        /// </summary>
        private ObservableCollection<ChatClient.Model.Model_Chat> list_chat =new ObservableCollection<ChatClient.Model.Model_Chat>();

        /// <summary>
        /// Sender of the last item added. A run of messages from one sender shows the photo only on
        /// its first item: senders A, A, B give photo, none, photo.
        /// </summary>
        private string usertmp = "";
        /// <summary>
        /// Set by the Activated and Deactivated handlers. ScrollListViewOtomatis reads it to choose
        /// between sending read receipts and nudging the window.
        /// </summary>
        bool WIN_AKTIF = true;
        /// <summary>
        /// History rows from Ambil_Daftar_Chat, kept until PanggilAmbilDaftarChat has queued them
        /// all, then cleared and dropped.
        /// </summary>
        private List<IsiDaftarChat> list_tmp;
        /// <summary>
        /// Drives the fade of the grid_flip overlay. start_timer_animasi replaces it each time.
        /// </summary>
        DispatcherTimer timer;

        /// <summary>
        /// Progress dialog opened by showMessageAsyncFromMainWindow and closed by
        /// closeMessageAsyncFromMainWindow.
        /// </summary>
        public MahApps.Metro.Controls.Dialogs.ProgressDialogController dialog;

        /// <summary>
        /// InitializeComponent must run before any control is touched. The history load starts
        /// last, and because it is async void it continues after the constructor returns.
        /// </summary>
        public Window_Chat_Grup(string userid, string namaid, string statusprofil, string foto, string gender,string kodecomp,string kodegrup)
        {
            _UserIDTujuan = userid; _NamaIDTujuan = namaid; _StatusProfil = statusprofil; _Foto = foto;_KodeCompany = kodecomp;_KodeGrup=kodegrup;

            Console.WriteLine("USERID:" + userid);
            Console.WriteLine("KODECOM:" + kodecomp);
            Console.WriteLine("KODEGRUP:" + kodegrup);

            InitializeComponent();
            // Gives this window the Indigo accent on the light base theme.
            ThemeManager.ChangeAppStyle(this, ThemeManager.GetAccent("Indigo"), ThemeManager.GetAppTheme("BaseLight"));

            grid_attachfile.Visibility = Visibility.Collapsed;

            // Makes the window its own binding source, so the MyTitle3 and MyFoto3 bindings
            // resolve here.
            this.DataContext = this;
            MyTitle3 = namaid ?? "";
            MyFoto3 = foto ?? "";
            this.label_status.Content = statusprofil;
            this.label_gender.Content = gender;
 
            // An empty profile status hides its label instead of showing a blank line.
            if (statusprofil.Equals(""))
            {
                this.label_status.Visibility = Visibility.Collapsed;
            }

             // Bound before loading, so each history item appears as soon as it is added.
             listview_chat.ItemsSource = list_chat;



            // The flash overlay starts invisible and collapsed. start_timer_animasi and the
            // mouse-enter handler bring it up.
            grid_flip.Opacity = 0;
            grid_flip.Visibility = Visibility.Collapsed;





            // PanggilAmbilDaftarChat returns at its first await, so Update_Pesan_IsRead runs
            // before the history is displayed.
            PanggilAmbilDaftarChat();
            Update_Pesan_IsRead();
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, and turns null
        /// into "". Example: O'Neil becomes O''Neil.
        /// </summary>
        private static string AmanSQL(string nilai)
        {
            return (nilai ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Clears the selection on every change, so no chat row stays highlighted. Setting null
        /// raises the event once more, and that second pass changes nothing.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            listview_chat.SelectedItem = null;
        }


        /// <summary>
        /// Updates every item carrying this file code, since one code can appear on more than one
        /// row. Below 100 the progress bar shows. At 100 or more the bar hides, the finished state
        /// shows, and the stored row is marked finished so a reload keeps that state.
        /// </summary>
        public void UpdateProgresP2P(string kodefile, int progres)
        {
            var list_item = list_chat.Where(z => z.KodeFILE == kodefile);
            if (list_item != null)
            {
                // ToList takes a snapshot of the matches before the item properties are changed.
                foreach (var item in list_item.ToList())
                {
                    item.Progress = progres;
                    Console.WriteLine(">>> update progres " + kodefile + " = " + progres);

                    if (progres < 100)
                    {
                        item.IsVisibleProgres = Visibility.Visible;
                        item.IsFinishedDownload = Visibility.Collapsed;
                    }
                    else
                    {
                        item.IsVisibleProgres = Visibility.Collapsed;
                        item.IsFinishedDownload = Visibility.Visible;

                       

                        WelveTo.Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("update HistoryChat set IsFinishedDownload=1,Progress=100 where KodeFILE='" + AmanSQL(kodefile) + "'");
                            
                    }


                   
                    
                }
            }
        }

        /// <summary>
        /// Replaces the message text of every item with this file code. Null becomes "".
        /// </summary>
        public void UpdatePesanP2P(string kodefile, string pesan)
        {
            var list_item = list_chat.Where(z => z.KodeFILE == kodefile);
            if (list_item != null)
            {
                foreach (var item in list_item.ToList())
                {
                    item.Pesan = pesan ?? "";
                    Console.WriteLine(">>> update pesan " + kodefile + " = " + pesan);
                }
            }
        }

        /// <summary>
        /// Sets the local path of the received file on every item with this file code.
        /// btn_open_Click and btn_viewimg_Click open that path.
        /// </summary>
        public void UpdatePathFinalP2P(string kodefile, string pesan)
        {
            var list_item = list_chat.Where(z => z.KodeFILE == kodefile);
            if (list_item != null)
            {
                foreach (var item in list_item.ToList())
                {
                    item.PathFinal = pesan ?? "";
                    Console.WriteLine(">>> update pesan " + kodefile + " = " + pesan);
                }
            }
        }

        /// <summary>
        /// Sets the transfer status text of every item with this file code. Null becomes "".
        /// </summary>
        public void UpdateStatusProgresP2P(string kodefile, string status)
        {
            var list_item = list_chat.Where(z => z.KodeFILE == kodefile);
            if (list_item != null)
            {
                foreach (var item in list_item.ToList())
                {
                    item.StatusProgres = status ?? "";
                    Console.WriteLine(">>> update status " + kodefile + " = " + status);
                }
            }
        }

        /// <summary>
        /// Sets the P2P action value of every item with this file code. Null becomes "".
        /// </summary>
        public void UpdateAksiP2P(string kodefile, string status)
        {
            var list_item = list_chat.Where(z => z.KodeFILE == kodefile);
            if (list_item != null)
            {
                foreach (var item in list_item.ToList())
                {
                    item.AksiP2P = status ?? "";
                    Console.WriteLine(">>> update status " + kodefile + " = " + status);
                }
            }
        }

        /// <summary>
        /// Items already at status R keep it, so a later status for the same message code cannot
        /// replace read. Null becomes "".
        /// </summary>
        public void UpdateStatusChat(string kodepesan, string status)
        {
            var list_item = list_chat.Where(z => z.Status.Equals("R") == false && z.KodeChat == kodepesan);
            if (list_item != null)
            {
                foreach (var item in list_item.ToList())
                {
                    item.Status = status ?? "";
                    Console.WriteLine(">>> update status " + kodepesan + " = " + status);
                }
            }
        }

        /// <summary>
        /// Each partner message not yet at R is set to R on screen, and an R packet with its
        /// KodeChat goes to the partner. Messages this user sent are left alone. It runs on
        /// activation and after each message added while the window is active.
        /// </summary>
        public void KirimStatusDiRead()
        {
            var list_item = list_chat.Where(z => z.Status.Equals("R") == false && z.SourceID == _UserIDTujuan);
            if (list_item != null)
            {
                foreach (var item in list_item.ToList())
                {
                    item.Status = "R";
                    Console.WriteLine(">>> kirim status R untuk " + item.KodeChat);
                    string tujuan = _UserIDTujuan ?? "";
                    WelveTo.Setting_variabel.KoneksiUtama.KirimPaketPOST(tujuan, "R", item.KodeChat, _UserIDTujuan, WelveTo.Setting_variabel.UserID,_KodeCompany,_KodeGrup);
                }
            }

        }


        /// <summary>
        /// Sets IsRead=1 on the stored rows of this conversation, using the same LIKE pattern and
        /// codes as Ambil_Daftar_Chat. It then raises AdaUpdateIsRead with the three keys that
        /// MainWindow.AdaHandler_AdaUpdateIsRead looks up a chat list entry by.
        /// </summary>
        private void Update_Pesan_IsRead()
        {
            using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(WelveTo.Setting_variabel.dbPath, false))
            {
                koneksi_sqlite.Execute("update HistoryChat set IsRead=1  where KodeChat like ? and KodeCompany=? and KodeGrup=? and IsRead=0", "%" + _UserIDTujuan + "/%", _KodeCompany ?? "", _KodeGrup ?? "");
                koneksi_sqlite.Close();

                AdaUpdateIsReadArgs e = new AdaUpdateIsReadArgs();
                e.UserID = _UserIDTujuan;
                e.KodeCompany = _KodeCompany;
                e.KodeGrup = _KodeGrup;
                OnAdaUpdateIsRead(e);
            }
        }
		


        /// <summary>
        /// Loads the rows, then on a worker task queues one Background-priority dispatcher action
        /// per row, so input and rendering go first. Each action builds a Model_Chat, applies the
        /// usertmp photo rule, converts the bool flags, adds the item and scrolls. BeginInvoke only
        /// queues, so the task ends before the items are added. Each queued action keeps its own
        /// row s, so clearing list_tmp afterwards loses none of them.
        /// </summary>
        public async void PanggilAmbilDaftarChat()
        {
            list_tmp = await Ambil_Daftar_Chat();

            await Task.Factory.StartNew(() =>
                {
                    foreach (var s in list_tmp)
                    {

                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                          new Action(() =>
                                          {


                                              ChatClient.Model.Model_Chat item = new ChatClient.Model.Model_Chat();
                                              item.KodeChat = s.KodeChat;
                                              item.SourceID = s.SourceID;
                                              item.DestinationID = s.DestinationID;
                                              item.Pesan = s.Pesan;
                                              item.Status = s.Status;
                                              item.DeliveredTime = s.DeliveredTime;
                                              item.ReadTime =s.ReadTime;
											  item.CreateDate=s.CreateDate;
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

                                              if (usertmp.Equals(s.SourceID))
                                              {
                                                  item.Foto = "";
                                                  item.IsVisibleFoto = Visibility.Collapsed;
                                              }
                                              else
                                              {
                                                  usertmp = s.SourceID;
                                                 

                                                  // This runs on the dispatcher thread already, so
                                                  // Invoke runs the action at once, while usertmp
                                                  // still holds this row's sender.
                                                  Application.Current.Dispatcher.Invoke(new Action(() =>
                                                  {
                                                      item.Foto = "http://chatprofile.example/images/profpic/" + usertmp + ".jpg";
                                                  }));

                                              }

                                              // An answered offer hides Accept/Decline; otherwise
                                              // Model_Chat shows them only on a file the other
                                              // side offered.
                                              if (s.IsClickedAksi) { item.IsClickedAksi = Visibility.Collapsed; }

                                              // The stored bool becomes the Visibility the item
                                              // template binds to: finished shows the done state,
                                              // otherwise it stays collapsed.
                                              if (s.IsFinishedDownload)
                                              {
                                                  item.IsFinishedDownload = Visibility.Visible;
                                              }
                                              else
                                              {
                                                  item.IsFinishedDownload = Visibility.Collapsed;
                                              }


                                              list_chat.Add(item);
                                              ScrollListViewOtomatis();
                                          }));
                    }

                });

            // Only the list is emptied. Rows already captured by queued actions stay reachable
            // through them.
            list_tmp.Clear();
            list_tmp = null;

        }

		
		/// <summary>
		/// Has no await, so it runs synchronously on the caller's thread and also stores its result
		/// in list_tmp. The name column takes the other party of each row: the destination when
		/// this user sent it, otherwise the source. It is looked up in MasterTeman, then
		/// MasterDaftarPengguna, then the row's own Nama, and falls back to 'Someone'.
		/// </summary>
		public async Task<List<IsiDaftarChat>> Ambil_Daftar_Chat()
        {

            using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(WelveTo.Setting_variabel.dbPath, false))
            {

                // ?1 is used several times as the current user id. Rows are ordered by
                // CreateDateText, a "yyyy-MM-dd HH:mm:ss.fff" string as written in KirimPesan, so
                // text order is time order: "2020-01-02 09:00:00.000" sorts before "2020-01-10
                // 08:00:00.000".
                string query = "select distinct h.KodeChat,h.SourceID,h.DestinationID,h.Pesan,h.Status,h.DeliveredTime,h.ReadTime,h.CreateDate,h.KodeIMG,h.Caption,h.KodeFILE,h.Ekstensi,h.KodeCompany,h.KodeGrup,h.KodePrivat,h.AksiP2P,h.Path,h.PathFinal,h.Progress,h.StatusProgres,h.IsSenderP2P,h.IsClickedAksi,h.IsFinishedDownload,( case when (select Nama from MasterTeman where UserID=(case when h.SourceID=?1 then h.DestinationID  else  h.SourceID end)) is NULL then (case when (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID=?1 then h.DestinationID  else  h.SourceID end)) is NULL then  (case when h.Nama is NULL then 'Someone' else h.Nama end) else (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID=?1 then h.DestinationID  else  h.SourceID end)) end) else (select Nama from MasterTeman where UserID=(case when h.SourceID=?1 then h.DestinationID  else  h.SourceID end))  end) as Nama from HistoryChat h where KodeChat like ?2 and KodeCompany=?3 and KodeGrup=?4 order by CreateDateText  asc";

                list_tmp = koneksi_sqlite.Query<IsiDaftarChat>(query, WelveTo.Setting_variabel.UserID ?? "", "%" + _UserIDTujuan + "/%", _KodeCompany ?? "", _KodeGrup ?? "");

                koneksi_sqlite.Close();
            }

            return list_tmp;
        }

        /// <summary>
        /// Adds one text message, sent or received, to the view and scrolls. The first item of a
        /// new sender run gets the photo URL and a name from MasterDaftarPengguna when one exists,
        /// else strnama. Adding goes through the dispatcher, so a network thread can call it.
        /// </summary>
        public void AddPaketCHAT(string kodepesan, string idasal, string idtujuan, string pesan, DateTime senttime, DateTime deliveredtime,DateTime createddate,string kodeimg,string strnama)
        {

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

            if (usertmp.Equals(idasal))
            {
                item.Foto = "";
                item.IsVisibleFoto = Visibility.Collapsed;
            }
            else
            {
                usertmp = idasal;
                string namapengirim = strnama;

                using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(WelveTo.Setting_variabel.dbPath, false))
                {
                    // Keeps the last Nama returned. With no match, namapengirim stays strnama.
                    var nama = koneksi_sqlite.Query<Database_Total.MasterDaftarPengguna>("select Nama from MasterDaftarPengguna where UserID=? ", usertmp ?? "");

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

                // The photo and name are set on the UI thread, where the bound item is read.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    item.Foto = "http://chatprofile.example/images/profpic/" + usertmp + ".jpg";
                    item.Nama = namapengirim;
                }));

            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                list_chat.Add(item);
            }));

            ScrollListViewOtomatis();
        }

        /// <summary>
        /// Adds a file offer item with its code, caption, extension, path and status text. Unlike
        /// AddPaketCHAT, the name defaults to "Someone" and is set only on the first item of a
        /// sender run; later items of the run keep Nama unset.
        /// </summary>
        public void AddPaketFILE(string kodepesan, string idasal, string idtujuan, string pesan, DateTime senttime, DateTime deliveredtime, DateTime createddate,string kodefile,string caption,string ekstensi,string path,string statusprogres,string kodeimg)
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

            if (usertmp.Equals(idasal))
            {
                item.Foto = "";
                item.IsVisibleFoto = Visibility.Collapsed;
            }
            else
            {
                usertmp = idasal;
                string namapengirim = "Someone";
                using (SQLiteConnection koneksi_sqlite = new SQLiteConnection(WelveTo.Setting_variabel.dbPath, false))
                {
                    var nama = koneksi_sqlite.Query<Database_Total.MasterDaftarPengguna>("select Nama from MasterDaftarPengguna where UserID=? ", usertmp ?? "");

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

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    item.Foto = "http://chatprofile.example/images/profpic/" + usertmp + ".jpg";
                    item.Nama = namapengirim;
                }));

            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                list_chat.Add(item);
            }));

            ScrollListViewOtomatis();
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found, the
        /// start object included. It returns null when none exists yet, for example before the
        /// template is applied.
        /// </summary>
        private ScrollViewer FindScrollViewer(DependencyObject d)
        {
            if (d is ScrollViewer)
                return d as ScrollViewer;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var sw = FindScrollViewer(VisualTreeHelper.GetChild(d, i));
                if (sw != null) return sw;
            }

            return null;
        }

        /// <summary>
        /// On the UI thread, scrolls the chat list to its newest item. If the window is in the
        /// background it shakes and flashes the window; otherwise it sends read receipts right
        /// away. Every AddPaket* call and TestGenerate ends here.
        /// </summary>
        private void ScrollListViewOtomatis()
        {

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {

                ScrollViewer scrollViewer = FindScrollViewer(listview_chat);

                if (scrollViewer != null)
                    scrollViewer.ScrollToBottom();


                
                  if(WIN_AKTIF==false)
            {             NudgeWindow(window_chat);
            start_timer_animasi();
            }else{
            
            
                  KirimStatusDiRead(); }}));}

        /// <summary>
        /// Four bytes from the cryptographic generator read as an Int32, so the result can be any
        /// int, negative included.
        /// </summary>
        private int randomnumber()
        {
            int randomValue = 0;
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                // Buffer storage.
                byte[] data = new byte[4];

                // Fill buffer.
                rng.GetBytes(data);

                // Convert to int 32.
                randomValue = BitConverter.ToInt32(data, 0);
            }
            return randomValue;
        }

        /// <summary>
        /// Same as randomnumber, except that a result of 0 is replaced by a non-negative value from
        /// Random.Next.
        /// </summary>
        private int randomnumberX()
        {
            int randomValue = 0;
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                // Buffer storage.
                byte[] data = new byte[4];

                // Fill buffer.
                rng.GetBytes(data);

                // Convert to int 32.
                randomValue = BitConverter.ToInt32(data, 0);
            }

            // Only 0 is replaced. Negative draws pass through unchanged.
            if (randomValue == 0)
            {
                randomValue = new Random().Next();
            }

            return randomValue;
        }

        /// <summary>
        /// Fills the view with 20 sample messages. The inner loop condition draws a new
        /// randomnumberX each time, so it stops at the first j not below a fresh draw. For example,
        /// draws 5 then -3 give one line of text.
        /// </summary>
        private void TestGenerate()
        {
            list_chat.Clear();

            for (int i = 0; i < 20; i++)
            {
                ChatClient.Model.Model_Chat item = new ChatClient.Model.Model_Chat();

                for (int j = 0; j < randomnumberX(); j++)
                {
                    item.Pesan = item.Pesan + "Ini adalah pesan contoh yang dikirim bro ";
                }

                // Item 0 and every even i give an even product and go to the partner. For odd i
                // the parity of the draw decides, and a negative odd product leaves remainder -1,
                // so that item goes to the current user.
                if ((i * randomnumber()) % 2 == 0) { item.SourceID = _UserIDTujuan; }
                else { item.SourceID = WelveTo.Setting_variabel.UserID; }

                list_chat.Add(item);
            }

            ScrollListViewOtomatis();

        }

        /// <summary>
        /// Handles text and attachment independently, so one call can send both. Text is trimmed at
        /// the end, and text of only whitespace is not sent. Without KoneksiUtama nothing is sent
        /// and the text box keeps its content.
        /// </summary>
        private void KirimPesan()
        {
            string pesan = textbox_input.Text;
            pesan = pesan.TrimEnd();

            if (!pesan.Trim().Equals(""))
            {


                if (WelveTo.Setting_variabel.KoneksiUtama != null)
                {
                    string tujuan = _UserIDTujuan ?? "";

                    // The same message code is used for the packet and for the on-screen item, so
                    // later status updates with that code find the item.
                    string kodepesan = WelveTo.Setting_variabel.generate_kodepesan(WelveTo.Setting_variabel.UserID, _UserIDTujuan);

                    string kodeimg = "";

                    WelveTo.Setting_variabel.KoneksiUtama.KirimPaketSEND(tujuan,WelveTo.Setting_variabel.UserID, _UserIDTujuan, pesan,kodepesan,kodeimg,_KodeCompany,_KodeGrup,WelveTo.Setting_variabel.NamaPengguna);

                    DateTime dt = DateTime.Now;
                    string format = "yyyy-MM-dd HH:mm:ss.fff";
                    string tanggalstring = dt.ToString(format);


                    // This user's message is shown at once with the local time as sent, delivered
                    // and created time.
                    AddPaketCHAT(kodepesan, WelveTo.Setting_variabel.UserID, _UserIDTujuan, pesan, dt, dt, dt,kodeimg,WelveTo.Setting_variabel.NamaPengguna);

                    textbox_input.Text = "";
                }

                 }

            
            
            if (WelveTo.Setting_variabel.KoneksiUtama != null)
            {
                if (!PATH_ATTACH_FILE.Equals(""))
                {

                    // The P2P code ties the file request, the queue entry, the stored row's
                    // KodeFILE and the on-screen item together.
                    string kodep2p = WelveTo.Setting_variabel.generate_kodeP2P(WelveTo.Setting_variabel.UserID, _UserIDTujuan);
                    
                    string kodepesan = WelveTo.Setting_variabel.generate_kodepesan(WelveTo.Setting_variabel.UserID, _UserIDTujuan);

                    DateTime dt = DateTime.Now;
                    string format = "yyyy-MM-dd HH:mm:ss.fff";
                    string tanggalstring = dt.ToString(format);

                    ChatClient.Model.Model_P2P antrian_data_p2p = new ChatClient.Model.Model_P2P();
                    antrian_data_p2p.Kode = kodep2p;
                    antrian_data_p2p.Path = PATH_ATTACH_FILE;
                    antrian_data_p2p.TujuanID = _UserIDTujuan;

                    // Records path and recipient under the P2P code in the shared list_antrian_P2P
                    // queue.
                    WelveTo.Setting_variabel.list_antrian_P2P.Add(antrian_data_p2p);

                    string strsize = WelveTo.Setting_variabel.KoneksiUtama.SizeSuffix(SIZE_ATTACH_FILE);


                    if (ModeClickedBtn == 0)
                    {
                        // Mode 0: the message text is caption, CRLF, size text, and the status
                        // reads "Waiting for response..." until the partner answers. No KodeIMG is
                        // set and the request is indirect.
                        AddPaketFILE(kodepesan, WelveTo.Setting_variabel.UserID, _UserIDTujuan, String.Format("{0}\r\n{1}", CAPTION_ATTACH_FILE, strsize), dt,dt,dt,kodep2p,CAPTION_ATTACH_FILE,EKSTENSI_ATTACH_FILE,PATH_ATTACH_FILE,"Waiting for response...",null);
                        WelveTo.Setting_variabel.KoneksiUtama.KirimPaketREQP2P(_UserIDTujuan, WelveTo.Setting_variabel.UserID, _UserIDTujuan, kodep2p, WelveTo.Setting_variabel._INDIRECT,_KodeCompany,_KodeGrup);
                        // The row is stored as status P and already read. The "where not exists"
                        // guard inserts nothing when the message code is already stored. Date
                        // columns take dt in its default string form, and CreateDateText takes the
                        // sortable format.
                        WelveTo.Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,Caption,Ekstensi,Path,KodeCompany,KodeGrup,IsRead,Nama) select * from (select '" + AmanSQL(kodepesan) + "','" + AmanSQL(WelveTo.Setting_variabel.UserID) + "','" + AmanSQL(_UserIDTujuan) + "','" + AmanSQL(String.Format("{0}\r\n{1}", CAPTION_ATTACH_FILE, strsize)) + "','P','" + dt + "','" + dt + "','" + dt + "',NULL,'" + tanggalstring + "','" + AmanSQL(kodep2p) + "','" + AmanSQL(CAPTION_ATTACH_FILE) + "','" + AmanSQL(EKSTENSI_ATTACH_FILE) + "','" + AmanSQL(PATH_ATTACH_FILE) + "','" + AmanSQL(_KodeCompany) + "','" + AmanSQL(_KodeGrup) + "',1,'" + AmanSQL(WelveTo.Setting_variabel.NamaPengguna) + "') as tmp  where not exists (select * from HistoryChat where KodeChat='" + AmanSQL(kodepesan) + "' )  ");
                    }
                    else if (ModeClickedBtn == 1)
                    {
                        // Mode 1: like mode 0, but KodeIMG is set to the P2P code and the request
                        // is direct.
                        AddPaketFILE(kodepesan, WelveTo.Setting_variabel.UserID, _UserIDTujuan, String.Format("{0}\r\n{1}", CAPTION_ATTACH_FILE, strsize), dt, dt, dt, kodep2p, CAPTION_ATTACH_FILE, EKSTENSI_ATTACH_FILE, PATH_ATTACH_FILE, "Waiting for response...",kodep2p);
                        WelveTo.Setting_variabel.KoneksiUtama.KirimPaketREQP2P(_UserIDTujuan, WelveTo.Setting_variabel.UserID, _UserIDTujuan, kodep2p, WelveTo.Setting_variabel._DIRECT,_KodeCompany,_KodeGrup);
                        WelveTo.Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,Caption,Ekstensi,Path,KodeCompany,KodeGrup,IsRead,Nama) select * from (select '" + AmanSQL(kodepesan) + "','" + AmanSQL(WelveTo.Setting_variabel.UserID) + "','" + AmanSQL(_UserIDTujuan) + "','" + AmanSQL(String.Format("{0}\r\n{1}", CAPTION_ATTACH_FILE, strsize)) + "','P','" + dt + "','" + dt + "','" + dt + "','" + AmanSQL(kodep2p) + "','" + tanggalstring + "','" + AmanSQL(kodep2p) + "','" + AmanSQL(CAPTION_ATTACH_FILE) + "','" + AmanSQL(EKSTENSI_ATTACH_FILE) + "','" + AmanSQL(PATH_ATTACH_FILE) + "','" + AmanSQL(_KodeCompany) + "','" + AmanSQL(_KodeGrup) + "',1,'" + AmanSQL(WelveTo.Setting_variabel.NamaPengguna) + "') as tmp  where not exists (select * from HistoryChat where KodeChat='" + AmanSQL(kodepesan) + "' )  ");
                         
                    }
                    else if (ModeClickedBtn == 2)
                    {
                        // Mode 2: the screenshot path comes from this conversation's shared window
                        // model, not from PATH_ATTACH_FILE.
                        ChatClient.Model.Model_Window_Chat_Grup model_window_chat_grup = WelveTo.Setting_variabel.list_window_chat_grup.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
                        if (model_window_chat_grup != null)
                        {
                            if (!model_window_chat_grup.PathScreenshot.Equals(""))
                            {
                                string strekstensi = System.IO.Path.GetExtension(model_window_chat_grup.PathScreenshot).Replace(".", "").ToUpper();
                                string filename = System.IO.Path.GetFileName(model_window_chat_grup.PathScreenshot);

                                // CAPTION_ATTACH_FILE equals filename here, because
                                // btn_screenshot_Click passed the file name as the caption and
                                // also set EKSTENSI_ATTACH_FILE.
                                AddPaketFILE(kodepesan, WelveTo.Setting_variabel.UserID, _UserIDTujuan, String.Format("{0}\r\n{1}", filename, strsize), dt, dt, dt, kodep2p, filename, EKSTENSI_ATTACH_FILE, model_window_chat_grup.PathScreenshot, "Waiting for response...",kodep2p);
                                WelveTo.Setting_variabel.KoneksiUtama.KirimPaketREQP2P(_UserIDTujuan, WelveTo.Setting_variabel.UserID, _UserIDTujuan, kodep2p, WelveTo.Setting_variabel._DIRECT,_KodeCompany,_KodeGrup);
                                WelveTo.Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,Caption,Ekstensi,Path,KodeCompany,KodeGrup,IsRead,Nama) select * from (select '" + AmanSQL(kodepesan) + "','" + AmanSQL(WelveTo.Setting_variabel.UserID) + "','" + AmanSQL(_UserIDTujuan) + "','" + AmanSQL(String.Format("{0}\r\n{1}", CAPTION_ATTACH_FILE, strsize)) + "','P','" + dt + "','" + dt + "','" + dt + "','" + AmanSQL(kodep2p) + "','" + tanggalstring + "','" + AmanSQL(kodep2p) + "','" + AmanSQL(filename) + "','" + AmanSQL(EKSTENSI_ATTACH_FILE) + "','" + AmanSQL(model_window_chat_grup.PathScreenshot) + "','" + AmanSQL(_KodeCompany) + "','" + AmanSQL(_KodeGrup) + "',1,'" + AmanSQL(WelveTo.Setting_variabel.NamaPengguna) + "') as tmp  where not exists (select * from HistoryChat where KodeChat='" + AmanSQL(kodepesan) + "' )  ");
                                // Emptying the path ends the screenshot's pending state, so
                                // btn_cancel and the next screenshot do not delete the sent file.
                                model_window_chat_grup.PathScreenshot = "";
                            }
                        }
                    }

                    // Clears the attachment after any branch, so the next send carries none and
                    // the attach panel is hidden.
                    InsertorDeleteAttachFile(false, "", "", "");

                }

            }
        }

        /// <summary>
        /// Sends the typed text and any pending attachment.
        /// </summary>
        private void button_send_Click(object sender, RoutedEventArgs e)
        {
            KirimPesan();
        }

        /// <summary>
        /// An active window gets the purple header and marks its messages read, both in the
        /// database and toward the partner.
        /// </summary>
        private void MetroWindow_Activated_1(object sender, EventArgs e)
        {

            canvas_atas.Background = (Brush)new BrushConverter().ConvertFrom("#FF8833ff");
            btn_insert.Background = (Brush)new BrushConverter().ConvertFrom("#FF8833ff");

            WIN_AKTIF = true;
            Update_Pesan_IsRead();
            KirimStatusDiRead();
        }

        /// <summary>
        /// An inactive window gets the grey header. From now on new messages nudge and flash the
        /// window instead of sending read receipts.
        /// </summary>
        private void MetroWindow_Deactivated_1(object sender, EventArgs e)
        {
            canvas_atas.Background = (Brush)new BrushConverter().ConvertFrom("#FF888888");
            btn_insert.Background = (Brush)new BrushConverter().ConvertFrom("#FF888888");

            WIN_AKTIF = false;
        }

        /// <summary>
        /// Shows the overlay at 0.7 opacity, waits 4 seconds, then fades it to 0 over 2 seconds.
        /// With FillBehavior.Stop the property returns to its base value of 0.7 when the fade ends,
        /// so Completed sets 0 to keep it hidden.
        /// </summary>
        private void grid_flip_MouseEnter(object sender, MouseEventArgs e)
        {

            grid_flip.Opacity = 0.7D;

            DoubleAnimation da_opacity_grid_flip = new DoubleAnimation
            {
                To = 0,
                BeginTime = TimeSpan.FromSeconds(4.0),
                Duration = TimeSpan.FromSeconds(2.0),
                FillBehavior = FillBehavior.Stop
            };
            da_opacity_grid_flip.Completed += (s, a) => grid_flip.Opacity = 0;
            grid_flip.BeginAnimation(Border.OpacityProperty, da_opacity_grid_flip);

        }

        /// <summary>
        /// Shows the overlay at 0.5 and starts a timer with a 1 ms interval. Each tick lowers the
        /// opacity by 0.01, so about fifty ticks fade it out before stop_timer_animasi.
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

        /// <summary>
        /// Collapses the overlay and stops the fade timer, if one was started.
        /// </summary>
        private void stop_timer_animasi()
        {
            grid_flip.Visibility = Visibility.Collapsed;

            if (timer != null)
            {
                timer.Stop();

            }

        }

        /// <summary>
        /// A System.Timers handler runs on a pool thread, so the nudge is sent to the UI thread.
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                NudgeWindow(window_chat);
            }));

        }

        /// <summary>
        /// Fades the overlay by 0.01 per tick. Once it reaches 0 or below, the opacity is reset to
        /// 0.5 and the flash stops.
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
        /// Moves the window 81 times, each time to a random position 1 to 8 pixels right of and
        /// below where it started, since the upper bound of Random.Next is exclusive. It then puts
        /// the window back exactly where it was.
        /// </summary>
        public void NudgeWindow(Window window)
        {
            var magnitude = 9;
            var delta = 1;
            var left = (int)window.Left;
            var top = (int)window.Top;
            var n = 0;
            var r = new Random();
            for (var i = 0; n <= 80; ++n, i = i + 1)
            {
                var posisi = r.Next(left + delta, left + magnitude);
                window.Left = posisi;
                posisi = r.Next(top + delta, top + magnitude);
                window.Top = posisi;
            }
            window.Left = left;
            window.Top = top;
        }

        /// <summary>
        /// Return sends on key release, through the same path as the send button.
        /// </summary>
        private void textbox_input_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                KirimPesan();
            }
        }

        /// <summary>
        /// Opens a progress dialog without a cancel button over this window.
        /// </summary>
        public async Task showMessageAsyncFromMainWindow()
        {
            // This must set dialog before closeMessageAsyncFromMainWindow runs, or CloseAsync is
            // called on null.
            dialog = await this.ShowProgressAsync("Su", "Cak", false);
        }

        /// <summary>
        /// Closes the dialog stored by showMessageAsyncFromMainWindow.
        /// </summary>
        public async Task closeMessageAsyncFromMainWindow()
        {

            await dialog.CloseAsync();
        }

        /// <summary>
        /// Sets or clears the attachment fields together with the visibility of the attach panel.
        /// FileInfo.Length throws FileNotFoundException for a missing path; the file-picker callers
        /// run inside a try that shows a message box.
        /// </summary>
        private void InsertorDeleteAttachFile(bool insert, string path, string caption, string ekstensi)
        {
            if (insert)
            {
                CAPTION_ATTACH_FILE = caption;
                EKSTENSI_ATTACH_FILE = ekstensi;
                PATH_ATTACH_FILE = path;

                System.IO.FileInfo fi = new System.IO.FileInfo(path);
                SIZE_ATTACH_FILE = fi.Length;

                grid_attachfile.Visibility = Visibility.Visible;
            }
            else
            {
                CAPTION_ATTACH_FILE = "";
                EKSTENSI_ATTACH_FILE = "";
                PATH_ATTACH_FILE = "";
                SIZE_ATTACH_FILE = 0;
                grid_attachfile.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Mode 0 is set before the dialog opens. The file is opened only to prove it can be read
        /// and is closed at once. The extension is stored upper-case without its dot: report.pdf
        /// gives PDF.
        /// </summary>
        private void btn_insert_Click(object sender, RoutedEventArgs e)
        {
            ModeClickedBtn = 0;

            Stream myStream = null;
            OpenFileDialog openFileDialog1 = new OpenFileDialog();


            openFileDialog1.Multiselect = false;
            openFileDialog1.Filter = "All files (*.*)|*.*";
            openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (openFileDialog1.ShowDialog().Value)
            {
                try
                {
                    if ((myStream = openFileDialog1.OpenFile()) != null)
                    {

                        using ((myStream))
                        {
                            string strekstensi = System.IO.Path.GetExtension(openFileDialog1.FileName).Replace(".", "").ToUpper();
                            string filenamepath = openFileDialog1.FileName;
                            string filename = System.IO.Path.GetFileName(openFileDialog1.FileName);

                            Console.WriteLine(filenamepath + strekstensi);

                            label_ekstensi.Content = strekstensi ?? "";
                            label_namafile.Content = filename ?? "";
                            InsertorDeleteAttachFile(true, filenamepath, filename, strekstensi);

                        }


                    }


                }
                catch (Exception ex)
                {

                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }



            }

        }

        /// <summary>
        /// Drops the attachment. A screenshot waiting for this conversation is also deleted from
        /// disk and cleared from the shared model.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            InsertorDeleteAttachFile(false, "", "", "");

            ChatClient.Model.Model_Window_Chat_Grup model_window_chat_grup = WelveTo.Setting_variabel.list_window_chat_grup.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (model_window_chat_grup != null)
            {
                if (!model_window_chat_grup.PathScreenshot.Equals(""))
                {
                    if (System.IO.File.Exists(model_window_chat_grup.PathScreenshot))
                    {
                        System.IO.File.Delete(model_window_chat_grup.PathScreenshot);
                    }
                    model_window_chat_grup.PathScreenshot = "";
                }
            }
        }

        /// <summary>
        /// Opens the received file at PathFinal with the program the shell associates with it. It
        /// warns in a dialog when the file is not there.
        /// </summary>
        private async void btn_open_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.DataContext as ChatClient.Model.Model_Chat;


            Console.WriteLine("KLIK OPEN: " + item.Pesan + " - " + item.KodeFILE);

            if (File.Exists(item.PathFinal))
            {
                System.Diagnostics.Process.Start(item.PathFinal);
            }
            else
            {
                await DialogManager.ShowMessageAsync(this, "Warning", "Could not open file. File is not exists");
            }

        }

        /// <summary>
        /// Hides Accept and Decline and stores IsClickedAksi=1 so a reload keeps them hidden. It
        /// then answers the sender with "0" and no port.
        /// </summary>
        private void btn_decline_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.DataContext as ChatClient.Model.Model_Chat;

            Console.WriteLine("KLIK DECLINE: " + item.Pesan + " - " + item.KodeFILE);
            item.IsClickedAksi = Visibility.Collapsed;
            WelveTo.Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("update HistoryChat set IsClickedAksi=1 where KodeFILE='" + AmanSQL(item.KodeFILE) + "'");


            WelveTo.Setting_variabel.KoneksiUtama.KirimPaketRESP2P(item.SourceID, item.KodeFILE, "0", "", item.DestinationID, item.SourceID, WelveTo.Setting_variabel._INDIRECT,_KodeCompany,_KodeGrup);
        }

        /// <summary>
        /// Hides the buttons and stores the choice like decline. The listener starts on a port from
        /// ambil_random_port between 2000 and 60000 before the reply carrying that port is sent, so
        /// the port is open by the time the sender learns it.
        /// </summary>
        private void btn_accept_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.DataContext as ChatClient.Model.Model_Chat;


            Console.WriteLine("KLIK ACCEPT: " + item.Pesan + " - " + item.KodeFILE);

            item.IsClickedAksi = Visibility.Collapsed;
            WelveTo.Setting_variabel.KoneksiUtama.EksekusiCommandSQLite("update HistoryChat set IsClickedAksi=1 where KodeFILE='" + AmanSQL(item.KodeFILE) + "'");

            int port = WelveTo.Setting_variabel.KoneksiUtama.ambil_random_port(2000, 60000);
            WelveTo.Setting_variabel.KoneksiUtama.EksekusiListenP2P(port, item.KodeFILE, item.SourceID, item.KodeCompany, item.KodeGrup);

            WelveTo.Setting_variabel.KoneksiUtama.KirimPaketRESP2P(item.SourceID, item.KodeFILE, "1", port + "", item.DestinationID, item.SourceID, WelveTo.Setting_variabel._INDIRECT,_KodeCompany,_KodeGrup);
        }

        /// <summary>
        /// Same as btn_insert_Click, but mode 1 and the dialog lists only jpg, jpeg and png files.
        /// </summary>
        private void btn_img_Click(object sender, RoutedEventArgs e)
        {
            ModeClickedBtn = 1;

            Stream myStream = null;
            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();

            openFileDialog1.Multiselect = false;
            openFileDialog1.Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg; *.jpeg; *.png";
            openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (openFileDialog1.ShowDialog().Value)
            {
                try
                {
                    if ((myStream = openFileDialog1.OpenFile()) != null)
                    {

                        using ((myStream))
                        {
                            string strekstensi = System.IO.Path.GetExtension(openFileDialog1.FileName).Replace(".", "").ToUpper();
                            string filenamepath = openFileDialog1.FileName;
                            string filename = System.IO.Path.GetFileName(openFileDialog1.FileName);

                            Console.WriteLine(filenamepath + strekstensi);

                            label_ekstensi.Content = strekstensi ?? "";
                            label_namafile.Content = filename ?? "";
                            InsertorDeleteAttachFile(true, filenamepath, filename, strekstensi);

                        }


                    }


                }
                catch (Exception ex)
                {

                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }



            }


        }

        /// <summary>
        /// Minimizes every registered conversation window that has a Window. FindAll returns an
        /// empty list, not null, when none match.
        /// </summary>
        private void MinimizeSemuaWindow()
        {
            List<ChatClient.Model.Model_Window_Chat_Grup> list_window_chat_grup_aktif = WelveTo.Setting_variabel.list_window_chat_grup.FindAll(bk => bk.Window != null);
            if (list_window_chat_grup_aktif != null)
            {
                for (int i = 0; i < list_window_chat_grup_aktif.Count; i++)
                {
                    list_window_chat_grup_aktif[i].Window.WindowState = WindowState.Minimized;
                }
            }

        }

        /// <summary>
        /// Mode 2. Chat windows are minimized so they are out of the way of the capture, and an
        /// earlier unsent screenshot is deleted first. ShowDialog blocks until Window_Screenshot
        /// closes; after that, a non-empty PathScreenshot on the model becomes the pending
        /// attachment.
        /// </summary>
        private void btn_screenshot_Click(object sender, RoutedEventArgs e)
        {
            ModeClickedBtn = 2;

            MinimizeSemuaWindow();

            ChatClient.Model.Model_Window_Chat_Grup model_window_chat_grup = WelveTo.Setting_variabel.list_window_chat_grup.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (model_window_chat_grup != null)
            {
                if (!model_window_chat_grup.PathScreenshot.Equals(""))
                {
                    if (System.IO.File.Exists(model_window_chat_grup.PathScreenshot))
                    {
                        System.IO.File.Delete(model_window_chat_grup.PathScreenshot);
                    }
                    model_window_chat_grup.PathScreenshot = "";
                }
            }

            Window_Screenshot win_screenshot = new Window_Screenshot(_UserIDTujuan);
            win_screenshot.WindowState = WindowState.Maximized;
            win_screenshot.ShowDialog();

            model_window_chat_grup = WelveTo.Setting_variabel.list_window_chat_grup.Find(bk => bk.UserIDTujuan == _UserIDTujuan);
            if (model_window_chat_grup != null)
            {
                if (!model_window_chat_grup.PathScreenshot.Equals(""))
                {
                    PATH_ATTACH_FILE = model_window_chat_grup.PathScreenshot;
                    string strekstensi = System.IO.Path.GetExtension(model_window_chat_grup.PathScreenshot).Replace(".", "").ToUpper();
                    string filename = System.IO.Path.GetFileName(model_window_chat_grup.PathScreenshot);

                    label_ekstensi.Content = strekstensi ?? "";
                    label_namafile.Content = filename ?? "";
                    InsertorDeleteAttachFile(true, PATH_ATTACH_FILE, filename, strekstensi);
                }
            }

        }

        /// <summary>
        /// Same as btn_open_Click: opens PathFinal, or warns when the file is missing.
        /// </summary>
        private async void btn_viewimg_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.DataContext as ChatClient.Model.Model_Chat;

            Console.WriteLine("KLIK VIEW: " + item.Pesan + " - " + item.KodeFILE);

            if (File.Exists(item.PathFinal))
            {
                System.Diagnostics.Process.Start(item.PathFinal);
            }
            else
            {
                await DialogManager.ShowMessageAsync(this, "Warning", "Could not open file. File is not exists");
            }
        }

        /// <summary>
        /// Raised by Update_Pesan_IsRead after the stored messages of this conversation are marked
        /// read.
        /// </summary>
        public event AdaUpdateIsReadEventHandler AdaUpdateIsRead;

        /// <summary>
        /// Raises AdaUpdateIsRead only when something has subscribed.
        /// </summary>
        protected virtual void OnAdaUpdateIsRead(AdaUpdateIsReadArgs e)
        {
            if (AdaUpdateIsRead != null)
                AdaUpdateIsRead(this, e);
        }



        /// <summary>
        /// Logs, suppresses finalization and forces a collection. It releases no field itself.
        /// </summary>
        public void Dispose()
        {
            Console.WriteLine("DISPOSE IKIIII");
            GC.SuppressFinalize(this);
            GC.Collect();
        }

        private void window_chat_Closing(object sender, CancelEventArgs e)
        {

        }

        private void btn_viewimg_kanan_Click(object sender, RoutedEventArgs e)
        {

        }


    }
}
