/*
 * Connects network and local-listener events to actions in the main window, and runs the sign-in
 * flow. Events from the main connection update shared flags in Setting_variabel, or are re-sent as
 * tagged text to locally connected apps through KoneksiListenerUtama. Requests from local apps go
 * the other way: their email lists are turned into user IDs with a SQLite query and sent out over
 * KoneksiUtama. Sign-in can start from the form or from a listener request; both fetch default
 * settings off the UI thread, fall back to a stored root, then check the user, with
 * _IS_PROSES_LOGIN marking a sign-in in progress. The constructor binds the list views, prepares
 * the image cache and local database, and starts a splash timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using MahApps.Metro.Controls.Dialogs;
using System.Net;
using WelveTo;
using WelveTo.Model;
using ChatClient.Model;
using MahApps.Metro.Controls;
using System.IO;
using System.Text.RegularExpressions;

using System.Threading.Tasks;
using SQLite;

using System.Collections.ObjectModel;
using System.Collections.Generic;
using Shared;

namespace ChatClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region variabel

        /// <summary>
        /// Country entries are added once by generateNegara in a fixed order and bound to
        /// combobox_negara in the constructor.
        /// </summary>
        ObservableCollection<Model_Negara> list_negara = new ObservableCollection<Model_Negara>();
        /// <summary>
        /// Public, unlike the other lists, so code outside this class can reach it; it is bound to
        /// list_mywork and emptied by ClearListAwal like the others.
        /// </summary>
        public ObservableCollection<Model_MyWork> list_daftar_mywork = new ObservableCollection<Model_MyWork>();

        //aktif cerpin
        ObservableCollection<Model_Teman> list_daftar_teman = new ObservableCollection<Model_Teman>();
        /// <summary>
        /// The chat-home and friend-request lists are bound to list views in the constructor, so
        /// any Add or Clear on them shows in the UI at once.
        /// </summary>
        ObservableCollection<Model_Chat_Home> list_daftar_chat_home = new ObservableCollection<Model_Chat_Home>();
        ObservableCollection<Model_Friend_Request> list_daftar_friend_request = new ObservableCollection<Model_Friend_Request>();
        //

        //Other ----------------
        bool Enable_Console = false;
        /// <summary>
        /// Combining with an empty string leaves the directory unchanged, so path_exe is just the
        /// folder of the entry assembly; the update check looks for the updater executable there.
        /// </summary>
        string path_exe = System.IO.Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "");   //tmp

        #endregion

        #region Binding_Handler

        /// <summary>
        /// Sets IS_SUKSES_KONEK to the opposite of IsGagal, so a report with IsGagal false counts
        /// as a successful connection. UDA_EKSEK_JALAN_KONEKSI is cleared whatever the outcome.
        /// </summary>
        public void AdaHandler_KoneksiGagal(object sender, KoneksiGagalKonekArgs e)
        {
            if (e.IsGagal)
            {
                IS_SUKSES_KONEK = false;
            }
            else
            {
                IS_SUKSES_KONEK = true;
            }



            UDA_EKSEK_JALAN_KONEKSI = false;
            Console.WriteLine("IS_SUKSES_KONEK:" + IS_SUKSES_KONEK.ToString());
        }
        /// <summary>
        /// A dropped connection restarts the reconnect timer only while _IS_SIGNOUT is false, so a
        /// drop that follows a deliberate sign-out does not start a reconnect.
        /// </summary>
        public void AdaHandler_KoneksiPutus(object sender, KoneksiPutusArgs e)
        {
            if (e.IsPutus)
            {
                if (!Setting_variabel._IS_SIGNOUT)
                {
                    Restart_timerkoneksi();
                }
            }
        }

        /// <summary>
        /// Sign-out pushed by the server runs the same teardown as a local sign-out and then tells
        /// the user. The dialog is shown through Dispatcher.Invoke because MahApps dialogs must be
        /// opened on the UI thread.
        /// </summary>
        public void AdaHandler_PaketSignOut(object sender, AdaPaketSIGNOUTArgs e)
        {
            if (e.IsSignout)
            {
                //eksekusi sign out....
                //remote dan file transfer saat ini
                //tunggu progress dari yg lagi berjalan
                EksekSignoutUdaDiputus();


                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DialogManager.ShowMessageAsync(this, "Information", "Your session has been closed");
                }));
            }
        }

        /// <summary>
        /// Local sign-out runs the same teardown as the server-pushed one but shows no dialog.
        /// </summary>
        public void AdaHandler_PaketSignOutLokal(object sender, AdaPaketSIGNOUTArgs e)
        {
            if (e.IsSignout)
            {
                //eksekusi sign out....
                //remote dan file transfer saat ini
                //tunggu progress dari yg lagi berjalan
                EksekSignoutUdaDiputus();
            }
        }


        /// <summary>
        /// Wraps the ACP payload as
        /// &lt;ACPPAK&gt;&lt;kode&gt;code&lt;/kode&gt;payload&lt;/ACPPAK&gt; and broadcasts it to
        /// local apps; the payload is inserted as is. Nothing is sent while the listener is null.
        /// </summary>
        public void AdaHandler_PaketACP(object sender, AdaPaketACP_Utama_Args e)
        {

            if (Setting_variabel.KoneksiListenerUtama != null)
            {
                Setting_variabel.KoneksiListenerUtama.KirimBroadcast(
                    "<ACPPAK>" +
                    "<kode>" + e.KodeACP + "</kode>" +
                    e.Paket + "</ACPPAK>");
            }

        }

        /// <summary>
        /// Builds the approval reply with transid, id_asal, id_dest and status only.
        /// AdaHandler_PaketApproval builds the same packet with email and nama added before the
        /// closing tag.
        /// </summary>
        public void AdaHandler_PaketApprovalOld(object sender, AdaPaketApproval_Utama_Args e)
        {

            if (Setting_variabel.KoneksiListenerUtama != null)
            {
                Setting_variabel.KoneksiListenerUtama.KirimBroadcast(
                    "<APROVRES><transid>" + e.KodeApproval + "</transid>" +
                            "<id_asal>" + e.SourceID + "</id_asal>" +
                            "<id_dest>" + e.DestinationID + "</id_dest>" +
                            "<status>" + e.Status + "</status>" +
                            "</APROVRES>");
            }
        }

        /// <summary>
        /// Builds the full approval reply, including the approver's email and name, and broadcasts
        /// it to every local app while the listener exists.
        /// </summary>
        public void AdaHandler_PaketApproval(object sender, AdaPaketApproval_Utama_Args e)
        {

            if (Setting_variabel.KoneksiListenerUtama != null)
            {
                Setting_variabel.KoneksiListenerUtama.KirimBroadcast(
                    "<APROVRES><transid>" + e.KodeApproval + "</transid>" +
                            "<id_asal>" + e.SourceID + "</id_asal>" +
                            "<id_dest>" + e.DestinationID + "</id_dest>" +
                            "<status>" + e.Status + "</status>" +
                            "<email>" + e.Email + "</email>" +
                            "<nama>" + e.Nama + "</nama>" +
                            "</APROVRES>");
            }
        }

        /// <summary>
        /// The acknowledgement packet arrives ready-built and is forwarded unchanged. A null packet
        /// becomes an empty string, so KirimBroadcast never receives null.
        /// </summary>
        public void AdaHandler_PaketACKApproval(object sender, AdaPaketACKAPROVREQDR_Utama_Args e)
        {

            if (Setting_variabel.KoneksiListenerUtama != null)
            {
                Setting_variabel.KoneksiListenerUtama.KirimBroadcast(e.Paket ?? "");
            }
        }

        /// <summary>
        /// Same forwarding as the approval-request acknowledgement, but for the status
        /// acknowledgement; a null packet is also sent as an empty string.
        /// </summary>
        public void AdaHandler_PaketACKSTATApproval(object sender, AdaPaketACKAPROVSTATDR_Utama_Args e)
        {

            if (Setting_variabel.KoneksiListenerUtama != null)
            {
                Setting_variabel.KoneksiListenerUtama.KirimBroadcast(e.Paket ?? "");
            }
        }

        #endregion 

        #region Listener_Handler

        /// <summary>
        /// Raised to send a sign-in result back to the local app that asked for it. The
        /// streamWriter in the args tells subscribers which connection gets the reply.
        /// </summary>
        public event AdaLoginLemparan_Listener_FeedbackEventHandler AdaLoginLemparan_Listener_Feedback;
        /// <summary>
        /// Does nothing when no handler is attached, so a feedback with no subscriber is dropped.
        /// </summary>
        protected virtual void OnAdaLoginLemparan_Listener_Feedback(AdaLoginLemparan_Listener_Feedback_Args e)
        {
            if (AdaLoginLemparan_Listener_Feedback != null)
                AdaLoginLemparan_Listener_Feedback(this, e);
        }


        /// <summary>
        /// Entry point for sign-in requests from local apps. The requester's stream writer is
        /// passed along so each later failure or result can be written back to that same app.
        /// </summary>
        public void AdaHandler_LoginLemparan_Listener(object sender, AdaLoginLemparan_Listener_Args e)
        {
            Console.WriteLine("AdaHandler_LoginLemparan_Listener: user:" + e.Username);
            Login(e.Username, e.Password, e.streamWriter);
        }

        /// <summary>
        /// Turns a "~#"-separated email list into one OR query, doubling each single quote so it
        /// stays inside its SQL literal. For example, "a@x~#b'c@y" becomes: email='a@x' or
        /// email='b''c@y'. A fresh ACP code is made from the user's ID, the matching UserIDs are
        /// looked up, and the packet is sent over KoneksiUtama. If KoneksiUtama is null, the code
        /// is still made and the lookup still runs, but nothing is sent.
        /// </summary>
        public void AdaHandler_PaketACP_Listener(object sender, AdaPaketACP_Listener_Args e)
        {
            string query = "select UserID from masterpengguna where ";
            Regex regexObj = new Regex("~#");
            // A null list is treated as empty. Splitting an empty string gives one empty element,
            // so the query becomes email='' rather than failing.
            string[] tujuan = regexObj.Split(e.ListEmailTujuan ?? "");
            if (tujuan != null)
            {
                if (tujuan.Length > 0)
                {
                    for (int i = 0; i < tujuan.Length; i++)
                    {
                        if (i == 0)
                        {
                            query = query + " email='" + tujuan[i].Replace("'", "''") + "' ";
                        }
                        else
                        {
                            query = query + " or email='" + tujuan[i].Replace("'", "''") + "' ";
                        }

                    }

                    // A new ACP code is made for every request, so two requests with the same list
                    // still get different codes as far as generate_kodeACP varies them.
                    string KodeACP = Setting_variabel.generate_kodeACP(Setting_variabel.UserID);
                    List<string> list_tujuan_userid = AmbilUserIDdariListEmailACP(query);

                    if (Setting_variabel.KoneksiUtama != null)
                    {
                        Setting_variabel.KoneksiUtama.KirimPaketACPTT(
                            KodeACP,
                            Setting_variabel.UserID,
                            list_tujuan_userid,
                            e.AppTujuan,
                            e.Tipe,
                            e.Deskripsi,
                            e.Paket);
                    }
                }
                else
                {
                    query = query + " email='" + (e.ListEmailTujuan ?? "").Replace("'", "''") + "' ";
                    string KodeACP = Setting_variabel.generate_kodeACP(Setting_variabel.UserID);
                    List<string> list_tujuan_userid = AmbilUserIDdariListEmailACP(query);

                    if (Setting_variabel.KoneksiUtama != null)
                    {
                        Setting_variabel.KoneksiUtama.KirimPaketACPTT(
                            KodeACP,
                            Setting_variabel.UserID,
                            list_tujuan_userid,
                            e.AppTujuan,
                            e.Tipe,
                            e.Deskripsi,
                            e.Paket);
                    }
                }

            }
            else
            {
                query = query + " email='" + (e.ListEmailTujuan ?? "").Replace("'", "''") + "' ";
                string KodeACP = Setting_variabel.generate_kodeACP(Setting_variabel.UserID);
                List<string> list_tujuan_userid = AmbilUserIDdariListEmailACP(query);

                if (Setting_variabel.KoneksiUtama != null)
                {
                    Setting_variabel.KoneksiUtama.KirimPaketACPTT(
                        KodeACP,
                        Setting_variabel.UserID,
                        list_tujuan_userid,
                        e.AppTujuan,
                        e.Tipe,
                        e.Deskripsi,
                        e.Paket);
                }
            }


        }

        /// <summary>
        /// Turns the requester's email list into UserIDs in the same way as the ACP handler, but
        /// reuses the requester's TransID instead of making a code. Whether Message is empty
        /// decides which approval-request packet is sent.
        /// </summary>
        public void AdaHandler_PaketAPPROVREQ_Listener(object sender, AdaPaketAPPROVREQ_Listener_Args e)
        {
            Console.WriteLine("A");
            string query = "select UserID from masterpengguna where ";
            Regex regexObj = new Regex("~#");
            string[] tujuan = regexObj.Split(e.ListEmailTujuan ?? "");
            if (tujuan != null)
            {
                Console.WriteLine("A1");
                if (tujuan.Length > 0)
                {
                    Console.WriteLine("A2");
                    for (int i = 0; i < tujuan.Length; i++)
                    {
                        if (i == 0)
                        {
                            query = query + " email='" + tujuan[i].Replace("'", "''") + "' ";
                        }
                        else
                        {
                            query = query + " or email='" + tujuan[i].Replace("'", "''") + "' ";
                        }

                    }

                    List<string> list_tujuan_userid = AmbilUserIDdariListEmailACP(query);

                    if (Setting_variabel.KoneksiUtama != null)
                    {
                        // An empty Message sends the plain APROVREQ packet. Any other text sends
                        // APROVREQBARU, which also carries Message and Keterangan.
                        if (e.Message.Equals(""))
                        {
                            Setting_variabel.KoneksiUtama.KirimPaketAPROVREQ(
                            e.TransID,
                            Setting_variabel.UserID,
                            list_tujuan_userid);
                        }
                        else
                        {
                            Setting_variabel.KoneksiUtama.KirimPaketAPROVREQBARU(
                            e.TransID,
                                e.Message,
                                e.Keterangan,
                            Setting_variabel.UserID,
                            list_tujuan_userid);
                        }

                    }
                }
                else
                {
                    Console.WriteLine("A3");
                    query = query + " email='" + (e.ListEmailTujuan ?? "").Replace("'", "''") + "' ";
                    List<string> list_tujuan_userid = AmbilUserIDdariListEmailACP(query);

                    if (Setting_variabel.KoneksiUtama != null)
                    {
                        if (e.Message.Equals(""))
                        {
                            Setting_variabel.KoneksiUtama.KirimPaketAPROVREQ(
                            e.TransID,
                            Setting_variabel.UserID,
                            list_tujuan_userid);
                        }
                        else
                        {
                            Setting_variabel.KoneksiUtama.KirimPaketAPROVREQBARU(
                            e.TransID,
                                e.Message,
                                e.Keterangan,
                            Setting_variabel.UserID,
                            list_tujuan_userid);
                        }

                    }
                }

            }
            else
            {
                Console.WriteLine("A4");
                query = query + " email='" + (e.ListEmailTujuan ?? "").Replace("'", "''") + "' ";
                List<string> list_tujuan_userid = AmbilUserIDdariListEmailACP(query);

                if (Setting_variabel.KoneksiUtama != null)
                {
                    if (!e.Message.Equals(""))
                    {
                        Setting_variabel.KoneksiUtama.KirimPaketAPROVREQ(
                        e.TransID,
                        Setting_variabel.UserID,
                        list_tujuan_userid);
                    }
                    else
                    {
                        Setting_variabel.KoneksiUtama.KirimPaketAPROVREQBARU(
                        e.TransID,
                                e.Message,
                                e.Keterangan,
                        Setting_variabel.UserID,
                        list_tujuan_userid);
                    }
                }
            }
            Console.WriteLine("A5");
        }

        /// <summary>
        /// Sends an approval status to the users matching the email list. The Status and the
        /// approver's email and name are passed straight through, together with the requester's
        /// TransID.
        /// </summary>
        public void AdaHandler_PaketAPPROVSTAT_Listener(object sender, AdaPaketAPPROVSTAT_Listener_Args e)
        {
            Console.WriteLine("A");
            string query = "select UserID from masterpengguna where ";
            Regex regexObj = new Regex("~#");
            string[] tujuan = regexObj.Split(e.ListEmailTujuan ?? "");
            if (tujuan != null)
            {
                Console.WriteLine("A1");
                if (tujuan.Length > 0)
                {
                    Console.WriteLine("A2");
                    for (int i = 0; i < tujuan.Length; i++)
                    {
                        if (i == 0)
                        {
                            query = query + " email='" + tujuan[i].Replace("'", "''") + "' ";
                        }
                        else
                        {
                            query = query + " or email='" + tujuan[i].Replace("'", "''") + "' ";
                        }

                    }

                    // Uses the same lookup helper as the ACP and approval-request handlers, so
                    // every listener request resolves emails against masterpengguna in the same
                    // way.
                    List<string> list_tujuan_userid = AmbilUserIDdariListEmailACP(query);

                    if (Setting_variabel.KoneksiUtama != null)
                    {
                        Setting_variabel.KoneksiUtama.KirimPaketAPROVSTAT(
                            e.TransID,
                            Setting_variabel.UserID,
                            list_tujuan_userid,
                            e.Status,
                            e.EmailApprove,
                            e.NamaApprove);
                    }
                }
                else
                {
                    Console.WriteLine("A3");
                    query = query + " email='" + (e.ListEmailTujuan ?? "").Replace("'", "''") + "' ";
                    List<string> list_tujuan_userid = AmbilUserIDdariListEmailACP(query);

                    if (Setting_variabel.KoneksiUtama != null)
                    {
                        Setting_variabel.KoneksiUtama.KirimPaketAPROVSTAT(
                        e.TransID,
                        Setting_variabel.UserID,
                        list_tujuan_userid,
                        e.Status,
                        e.EmailApprove,
                        e.NamaApprove);
                    }
                }

            }
            else
            {
                Console.WriteLine("A4");
                query = query + " email='" + (e.ListEmailTujuan ?? "").Replace("'", "''") + "' ";
                List<string> list_tujuan_userid = AmbilUserIDdariListEmailACP(query);

                if (Setting_variabel.KoneksiUtama != null)
                {
                    Setting_variabel.KoneksiUtama.KirimPaketAPROVSTAT(
                        e.TransID,
                        Setting_variabel.UserID,
                        list_tujuan_userid,
                        e.Status,
                        e.EmailApprove,
                        e.NamaApprove);
                }
            }
            Console.WriteLine("A5");
        }

        #endregion 

        //------UDP KAMERA DAN REMOTE -----
        List<Message> list_antrian_udp = new List<Message>();
        //---------------------------------

        #region TTOnline_UPDATE_VERSI
        private void CekUPDATEversi()
        {
        }

        #endregion

        #region BUAT REMOTE----------XXXXXXXXX


        #region var

        /// <summary>
        /// Counters and flags for the remote session; they are used only by code outside this file.
        /// </summary>
        int timer_remote_penerima_tick = 0;
        int jam_remote = 60;
        bool IS_SUDAH_STATUS_REMOTE = false;
        bool IS_STATUS_REMOTE_ACCEPT = false;

        #endregion 

        bool toggle = false;
        System.Drawing.Bitmap gambar1 = null;
        System.Drawing.Bitmap gambar2 = null;
        /// <summary>
        /// Screen bounds are read once, when the window is built, so a resolution change made later
        /// is not reflected in width and height.
        /// </summary>
        System.Drawing.Rectangle screenSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
        int width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
        int height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
        bool isModeWide = false;
        bool IsCapture = false;
        bool toggleawal = false;

        #endregion 

        #region Window
        /// <summary>
        /// Keeps track of the open remote-related windows so other code can find or close them
        /// later.
        /// </summary>
        List<Window_HUD_diremote> list_window_hud = new List<Window_HUD_diremote>();
        List<Window_Remote> list_window_remote = new List<Window_Remote>();
        List<Window_Remote_TerimaFileTransfer> list_window_remote_terimafile = new List<Window_Remote_TerimaFileTransfer>();
        #endregion



        /// <summary>
        /// The order matters. InitializeComponent must run first because every named control used
        /// below is created by it. The static window references are set before the listeners are
        /// declared. The cache folder is created before FileCache is pointed at it. The shared
        /// SQLite connection is opened before DeklarListenerLokal and before any
        /// EksekusiCommandSQLite call.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            
            // The version label comes from the same WELVETO_VERSION constant that
            // ASYNC_CekVersiTT_online compares against.
            label_versi.Content = "Version " + Setting_variabel.WELVETO_VERSION;

            //generate combobox_negara            

            generateNegara();

            //
            combobox_negara.ItemsSource = list_negara;

            MyNotifyIcon.Icon = WelveTo.Properties.Resources.logonew_blue;
            MyNotifyIcon.DoubleClickCommand = new Sample.ShowCommand();


            mainWindow = this;
            mainWindowStatic = this;

            // The debug console is only requested when Enable_Console is true; it is initialised
            // to false here.
            if (Enable_Console)
            {
                if (!AllocConsole())
                    MessageBox.Show("failed");
            }

            // Binding the ObservableCollections here means later Add and Clear calls refresh the
            // lists without setting ItemsSource again.
            list_kontak.ItemsSource = list_daftar_teman;
            list_daftar_chat.ItemsSource = list_daftar_chat_home;
            list_notif.ItemsSource = list_daftar_friend_request;
            list_mywork.ItemsSource = list_daftar_mywork;

            //buat cache folder ke c:\tmp\WelveToCache
            string path_cache = @"C:\tmp\WelveToCache";
            // The folder must exist before FileCache is given it as its directory.
            if (!Directory.Exists(path_cache))
            {
                Directory.CreateDirectory(path_cache);
            }
            // Sets the image cache to its Dedicated mode and points it at the folder just checked,
            // so cached images are stored in that fixed folder.
            CachedImage.FileCache.AppCacheMode = CachedImage.FileCache.CacheMode.Dedicated;
            CachedImage.FileCache.AppCacheDirectory = @"C:\tmp\WelveToCache";        //buat folder baru

            ClearListAwal();

            #region mobile

            Database_Total tmp_database_total = new Database_Total();
            // This is the one connection EksekusiCommandSQLite uses. The false argument is
            // sqlite-net's storeDateTimeAsTicks, so DateTime values are not stored as ticks.
            koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false);



            DeklarListenerLokal();
            #endregion 

            //splash
            timer_splash = new System.Timers.Timer(2000);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so its handler cannot
            // touch controls directly. The 2000 ms interval is the splash delay.
            timer_splash.Elapsed += _timer_Splash_Elapsed;
            timer_splash.Enabled = true;
        }


        /// <summary>
        /// Each entry pairs a country name with a code string; the list order is the order shown in
        /// the combobox.
        /// </summary>
        private void generateNegara()
        {
            list_negara.Add(new Model_Negara("Indonesia", "62"));
            list_negara.Add(new Model_Negara("Brunai Darussalam", "673"));
            list_negara.Add(new Model_Negara("Filipina", "63"));
            list_negara.Add(new Model_Negara("Kamboja", "855"));
            list_negara.Add(new Model_Negara("Laos", "856"));
            list_negara.Add(new Model_Negara("Malaysia", "60"));
            list_negara.Add(new Model_Negara("Myanmar", "95"));
            list_negara.Add(new Model_Negara("Papua Nugini", "675"));
            list_negara.Add(new Model_Negara("Singapura", "65"));
            list_negara.Add(new Model_Negara("Thailand", "66"));
            list_negara.Add(new Model_Negara("Timur Leste", "670"));
            list_negara.Add(new Model_Negara("Vietnam", "84"));
        }


        /// <summary>
        /// Makes a blocking GET request to a public IP echo service and returns the response body
        /// as text. It runs on the calling thread and throws if the request fails.
        /// </summary>
        string GetPublicIpAddress()
        {
            HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://ifconfig.me");

            request.UserAgent = "curl"; // this will tell the server to return the information as if the request was made by the linux "curl" command

            request.Method = "GET";

            String IP;
            using (System.Net.WebResponse response = request.GetResponse())
            {
                using (System.IO.StreamReader stream = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    IP = stream.ReadToEnd();//Parse for IP only (Uses httpWebResponse)
                }
            }
            // Only "\n" is removed; any other whitespace in the reply stays in the returned
            // string.
            return IP.Replace("\n", "");
        }


        /// <summary>
        /// Empties the four bound lists, so the contacts, chats, notifications and MyWork views all
        /// show nothing until they are filled again.
        /// </summary>
        private void ClearListAwal()
        {
            list_daftar_chat_home.Clear();
            list_daftar_teman.Clear();
            list_daftar_friend_request.Clear();
            list_daftar_mywork.Clear();
        }




        #region "mobile"

        /// <summary>
        /// Runs raw SQL on the shared connection. Errors are written to the console and not
        /// rethrown, so the caller cannot tell that a statement failed.
        /// </summary>
        public void EksekusiCommandSQLite(string query)
        {
            try
            {
                koneksi_sqlite.Execute(query);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + " " + ex.StackTrace);
            }
        }

        #endregion
        
        /// <summary>
        /// Remembers the list that raised the change. OriginalSource may be a child control, in
        /// which case listview_terpilih becomes null.
        /// </summary>
        private void list_kontak_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            listview_terpilih = e.OriginalSource as ListView;
        }

        /// <summary>
        /// Works like the contact list handler: it stores the list that raised the change, or null
        /// when OriginalSource is not a ListView.
        /// </summary>
        private void list_daftar_chat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            listview_terpilih = e.OriginalSource as ListView;
        }

        /// <summary>
        /// Restores an earlier session. Every MasterPengguna row is read and the last one wins,
        /// with its password decoded by BukaPassword. If email and user ID are both non-empty and
        /// neither is the literal text "null", the form is filled on the UI thread and the normal
        /// Login runs. With no rows, both stay "", so the login page is left as it is.
        /// </summary>
        private void cek_last_login_masih_aktif()
        {
            string tmp_email = "";
            string tmp_password = "";
            string tmp_userid = "";

            using (SQLite.SQLiteConnection conn = new SQLite.SQLiteConnection(Setting_variabel.dbPath, false))
            {
                List<Database_Total.MasterPengguna> daftar_pengguna = conn.Query<Database_Total.MasterPengguna>(
                "select UserID,Email,Password from MasterPengguna");
                foreach (var pengguna in daftar_pengguna)
                {
                    tmp_userid = pengguna.UserID;
                    tmp_email = pengguna.Email;
                    tmp_password = Setting_variabel.BukaPassword(pengguna.Password);

                }

                conn.Close();
            }

            Console.WriteLine("userid:" + tmp_userid);
            Console.WriteLine("email:" + tmp_email);

            if (!tmp_email.Equals("") && !tmp_userid.Equals("") &&
                !tmp_email.Equals(null) && !tmp_userid.Equals(null) &&
                !tmp_email.Equals("null") && !tmp_userid.Equals("null"))
            {
                Console.WriteLine("ada sesi lama");
                //kalo ada, login langsung
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    textbox_email.Text = tmp_email;
                    textbox_password.Password = tmp_password;

                    Login();
                }));
            }
            else
            {
                Console.WriteLine("tidak ada sesi lama");
                //jika tidak ada, tampilkan halaman login
            }

        }



        /// <summary>
        /// Button sign-in uses the same path as a restored session: whatever is in the form is read
        /// by Login.
        /// </summary>
        private void button_signin_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        /// <summary>
        /// Copies the form into Setting_variabel.userlogin and passlogin, which the settings fetch
        /// and CekUser read later. An empty email or password shows a warning and clears
        /// _IS_PROSES_LOGIN, so a sign-in started from a local app can then run.
        /// </summary>
        private void Login()
        {
            Setting_variabel._IS_PROSES_LOGIN = true;
            Setting_variabel.userlogin = textbox_email.Text;
            Setting_variabel.passlogin = textbox_password.Password;

            if (Setting_variabel.userlogin.Equals("") || Setting_variabel.passlogin.Equals(""))
            {
                DialogManager.ShowMessageAsync(this, "Warning", "Please complete login form");
                Setting_variabel._IS_PROSES_LOGIN = false;
            }
            else
            {
                ASYNC_AmbilSettingTT_online();
            }
        }



        /// <summary>
        /// Guards against re-entry: while a settings fetch is running, another call to
        /// ASYNC_AmbilSettingTT_online returns at once.
        /// </summary>
        bool IsSudahAmbilSettingTTOnline = false;
        /// <summary>
        /// Shows an indeterminate progress dialog and runs AmbilSettingTT_online on the thread pool
        /// so the UI stays responsive. If that fails, a non-empty root from BacaRoot is enough to
        /// go on to CekUser. Only when both fail does it warn and clear _IS_PROSES_LOGIN. The guard
        /// flag is reset in every branch after CekUser has been called.
        /// </summary>
        public async void ASYNC_AmbilSettingTT_online()
        {
            if (IsSudahAmbilSettingTTOnline == false)
            {
                IsSudahAmbilSettingTTOnline = true;
                var progress = await this.ShowProgressAsync("Please wait...", "Checking default settings");     //progressbar
                progress.SetIndeterminate();
                var res_masuk = await Task.Run(() => AmbilSettingTT_online());
                await progress.CloseAsync();
                if (res_masuk == true)
                {
                    CekUser(Setting_variabel.userlogin, Setting_variabel.passlogin);
                    IsSudahAmbilSettingTTOnline = false;
                }
                else
                {
                    string root = BacaRoot();
                    if (root.Equals(""))
                    {
                        DialogManager.ShowMessageAsync(this, "Warning", "Could not retrieve default settings");
                        Setting_variabel._IS_PROSES_LOGIN = false;
                    }
                    else
                    {
                        CekUser(Setting_variabel.userlogin, Setting_variabel.passlogin);
                    }
                    IsSudahAmbilSettingTTOnline = false;
                }
            }
        }

        /// <summary>
        /// Serves sign-ins from other apps. _IS_PROSES_LOGIN lets only one sign-in run at a time,
        /// and a second request while it is set gets a warning and a FAILED reply. Dialogs and the async flow are
        /// marshalled to the UI thread because this runs on a listener thread.
        /// </summary>
        private void Login(string userlogin, string passlogin, StreamWriter stream)
        {
            if (!Setting_variabel._IS_PROSES_LOGIN)
            {
                Setting_variabel._IS_PROSES_LOGIN = true;
                Setting_variabel.userlogin = userlogin;
                Setting_variabel.passlogin = passlogin;

                // "NCOR" is the reply sent to the requester when the email or password is empty.
                if (Setting_variabel.userlogin.Equals("") || Setting_variabel.passlogin.Equals(""))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DialogManager.ShowMessageAsync(this, "Warning", "Please complete login form");
                        // The flag is cleared before the feedback is raised, so the requesting app
                        // can retry straight away.
                        Setting_variabel._IS_PROSES_LOGIN = false;
                        OnAdaLoginLemparan_Listener_Feedback(new AdaLoginLemparan_Listener_Feedback_Args { Feedback = "NCOR", streamWriter = stream });
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Dispatcher.Invoke returns once the async method reaches its first await,
                        // so the listener thread does not wait for the whole sign-in to finish.
                        // The stream goes on to CekUserBRLOGIN or the NCOR feedback.
                        ASYNC_AmbilSettingTT_online_BRLOGIN(stream);
                    }));
                }
            }
            else
            {
                // The busy branch leaves _IS_PROSES_LOGIN as it is, so the sign-in already running
                // keeps it.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Login process from another apps still in progress. Press \"OK\" and please wait");
                    OnAdaLoginLemparan_Listener_Feedback(new AdaLoginLemparan_Listener_Feedback_Args { Feedback = "FAILED - Another sign in is still in progress", streamWriter = stream });
                }));
            }
        }

        /// <summary>
        /// A separate guard from IsSudahAmbilSettingTTOnline, so each sign-in path only blocks
        /// re-entry of its own settings fetch.
        /// </summary>
        bool IsSudahAmbilSettingTTBRLOGIN = false;
        bool IsSudahCekUser = false;
        bool IsSudahCekDefaultSetting = false;
        /// <summary>
        /// Follows the same steps as ASYNC_AmbilSettingTT_online, but hands the stream on to
        /// CekUserBRLOGIN. When neither the online settings nor a stored root can be found, it also
        /// reports "NCOR" back to the requester.
        /// </summary>
        public async void ASYNC_AmbilSettingTT_online_BRLOGIN(StreamWriter stream)
        {
            if (IsSudahAmbilSettingTTBRLOGIN == false)
            {
                IsSudahAmbilSettingTTBRLOGIN = true;

                var progress = await this.ShowProgressAsync("Please wait...", "Checking default settings");     //progressbar
                progress.SetIndeterminate();

                var res_masuk = await Task.Run(() => AmbilSettingTT_online());

                await progress.CloseAsync();

                if (res_masuk == true)
                {
                    CekUserBRLOGIN(Setting_variabel.userlogin, Setting_variabel.passlogin, stream);
                    IsSudahAmbilSettingTTBRLOGIN = false;
                }
                else
                {
                    string root = BacaRoot();
                    if (root.Equals(""))
                    {
                        DialogManager.ShowMessageAsync(this, "Warning", "Could not retrieve default settings");
                        Setting_variabel._IS_PROSES_LOGIN = false;
                        OnAdaLoginLemparan_Listener_Feedback(new AdaLoginLemparan_Listener_Feedback_Args { Feedback = "NCOR", streamWriter = stream });
                    }
                    else
                    {
                        CekUserBRLOGIN(Setting_variabel.userlogin, Setting_variabel.passlogin, stream);
                    }

                    IsSudahAmbilSettingTTBRLOGIN = false;
                }
            }

        }

        bool IsCekVersiTT_online = false;
        /// <summary>
        /// Runs the version lookup off the UI thread. It offers the update only when the server
        /// version is strictly greater than WELVETO_VERSION.
        /// </summary>
        public async void ASYNC_CekVersiTT_online()
        {
            var versi_online = await Task.Run(() => AmbilVersiWelveTo_online());
            if (versi_online > Setting_variabel.WELVETO_VERSION)
            {
                //kasih pilihan, untuk update
                Console.WriteLine("UPDATE VERSI>>>");

                // A Yes/No dialog; only Affirmative goes on to the update. The show animation is
                // on and the hide animation is off.
                MetroDialogSettings mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No",
                    AnimateShow = true,
                    AnimateHide = false
                };
                var result = await DialogManager.ShowMessageAsync(this, "WelveTo Update", "Do you want to update this application?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
                // The updater is looked for next to the entry assembly. If the file is missing,
                // the user gets a warning; any error from Process.Start is caught and ignored, so
                // a failed launch gives no message.
                if (result == MessageDialogResult.Affirmative)
                {
                    //update
                    if (File.Exists(path_exe + "\\TTUpdate.exe"))
                    {
                        try
                        {
                            Process.Start(path_exe + "\\TTUpdate.exe");
                        }
                        catch (Exception)
                        { }
                    }
                    else
                    {
                        DialogManager.ShowMessageAsync(this, "Warning", "Could not found TTUpdate executable file");
                    }
                }
            }
        }

    }

}
