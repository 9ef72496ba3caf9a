/*
 * Runs the sign-in check and, once it succeeds, sets up this window's connections and fills its
 * lists. CekUser calls DeklarSuksesLogin, which creates the main server connection and a 4-second
 * timer that keeps calling JalankanKoneksi until IS_SUKSES_KONEK turns true; the timer then
 * subscribes to topics through SetLangganan and stops. The remote peer client is wired after that.
 * The remaining helpers post SQL text to an HTTP endpoint and deserialize the JSON reply into
 * model lists. One of them also records public account codes in a local SQLite table that
 * SetLangganan later reads for subscriptions.
 */
using System;
using System.Net;
using System.Windows;
using System.Threading.Tasks;
using System.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using WelveTo;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ChatClient.Model;
using static ChatClient.Database_Total;
using System.IO;
using System.Text;
using System.Net.NetworkInformation;
using SQLite;
using System.Windows.Controls;
using System.Net.Sockets;
using System.Windows.Threading;
using System.Timers;
using Newtonsoft.Json;
using System.Windows.Markup;
using WelveTo.p2p;
using WelveTo.Kolom;
using System.Drawing.Imaging;
using System.Windows.Controls.Primitives;

namespace ChatClient {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow {

        /// <summary>
        /// Lets the local listener run the same sign-in as the form and return the result to the
        /// sender. The "OK" or "NCOR" result and the caller's StreamWriter go back through
        /// OnAdaLoginLemparan_Listener_Feedback. Being async void, the caller gets no task to
        /// await, and the feedback is raised only after the whole check finishes.
        /// </summary>
        public async void CekUserBRLOGIN(String usr, String pass, StreamWriter stream) {
            String hasil = await CekUser(usr, pass);

            AdaLoginLemparan_Listener_Feedback_Args args = new AdaLoginLemparan_Listener_Feedback_Args();
            args.Feedback = hasil;
            args.streamWriter = stream;
            OnAdaLoginLemparan_Listener_Feedback(args);

        }
        /// <summary>
        /// The sign-in check shared by the form and by CekUserBRLOGIN: "OK" signs in and loads the
        /// lists, "NCOR" tells the user why it failed.
        /// </summary>
        public async Task<String> CekUser(String usr, String pass) {
            // Starts as "NCOR" so that every path that is not a confirmed success reports failure.
            String hasil = "NCOR";
            ProgressDialogController controller = await DialogManager.ShowProgressAsync(this, "Please wait...", "Checking information", false, null);
            controller.SetIndeterminate();
            // cek_user runs on the thread pool so the blocking check does not freeze the UI. The
            // progress dialog is closed before branching, so both outcomes show their result
            // without it.
            bool cek_user_b = await Task.Run(() => cek_user(usr, pass));

            await controller.CloseAsync();
            if (cek_user_b) {
                hasil = "OK";
                Setting_variabel._IS_SIGNOUT = false;
                Setting_variabel._IS_PROSES_LOGIN = false;

                // Concatenating with "" on the label lines turns a null name or status into an
                // empty string.
                tabcontrol_utama.SelectedIndex = 1;
                textbox_email.Text = "";
                textbox_password.Password = "";
                label_nama.Content = Setting_variabel.NamaPengguna + "" ?? "";
                label_status.Content = Setting_variabel.StatusProfil + "" ?? "";

                // Must run before the two list loaders, because it sets up the connection and
                // timers that the signed-in session relies on.
                DeklarSuksesLogin();

                // Both loaders are async void and are not awaited, so "OK" is returned while they
                // are still fetching.
                ASYNCDownloadKontak();
                ASYNCTampilDaftarMYPublicAccount();
            }
            else {
                Setting_variabel._IS_PROSES_LOGIN = false;
                hasil = "NCOR";

                // suksesEksek picks the message. When it is true, the request went through and the
                // credentials were rejected; otherwise the request itself failed.
                if (Setting_variabel.suksesEksek) {
                    this.ShowMessageAsync("Login failed", "Please check your username and password");
                }
                else {
                    this.ShowMessageAsync("Login failed", "Please check your internet connection");
                }
            }
            return hasil;
        }
        private void DeklarListenerLokal() {
            // All handlers are attached before StartListener runs on the thread pool, so events
            // raised as soon as the listener starts already have a handler.
            Setting_variabel.KoneksiListenerUtama = new Koneksi_client_listener_utama(10000, this);
            Setting_variabel.KoneksiListenerUtama.AdaLoginLemparan_Listener += new AdaLoginLemparan_ListenerEventHandler(AdaHandler_LoginLemparan_Listener);
            Setting_variabel.KoneksiListenerUtama.AdaPaketACP_Listener += new AdaPaketACP_ListenerEventHandler(AdaHandler_PaketACP_Listener);

            Setting_variabel.KoneksiListenerUtama.AdaPaketAPPROVREQ_Listener += new AdaPaketAPPROVREQ_ListenerEventHandler(AdaHandler_PaketAPPROVREQ_Listener);
            Setting_variabel.KoneksiListenerUtama.AdaPaketAPPROVSTAT_Listener += new AdaPaketAPPROVSTAT_ListenerEventHandler(AdaHandler_PaketAPPROVSTAT_Listener);
            Setting_variabel.KoneksiListenerUtama.AdaPaketSIGNOUT += new AdaPaketSIGNOUTEventHandler(AdaHandler_PaketSignOutLokal);
            Task.Run(() => JalankanListenerLokal());
        }
        private void DeklarListenerREMOTE() {
            Setting_variabel.ClientRemote = new WelveTo.p2p.Client();
            // IPAddress.Parse throws FormatException on a malformed SERVER_TT_IP. When this is
            // called from DeklarSuksesLogin, the catch there absorbs it and the remote client is
            // left unstarted.
            Setting_variabel.ClientRemote.ServerEndpoint = new IPEndPoint(IPAddress.Parse(Setting_variabel.SERVER_TT_IP), 10505);
            Setting_variabel.ClientRemote.OnServerConnect += Client_OnServerConnect;
            Setting_variabel.ClientRemote.OnServerDisconnect += Client_OnServerDisconnect;
            Setting_variabel.ClientRemote.OnResultsUpdate += Client_OnResultsUpdate;
            Setting_variabel.ClientRemote.OnClientAdded += Client_OnClientAdded;
            Setting_variabel.ClientRemote.OnClientUpdated += Client_OnClientUpdated;
            Setting_variabel.ClientRemote.OnClientRemoved += Client_OnClientRemoved;
            Setting_variabel.ClientRemote.OnClientConnection += Client_OnClientConnection;
            Setting_variabel.ClientRemote.OnMessageReceived += Client_OnMessageReceived;
            Setting_variabel.ClientRemote.OnClientConnectionGagal += Client_OnClientConnectionGagal;
            Setting_variabel.ClientRemote.OnClientConnectionSukses += Client_OnClientConnectionSukses;
            Setting_variabel.ClientRemote.PackageReceived += Client_OnPackageReceived;
            Setting_variabel.ClientRemote.OnPesanTCPbaruReceived += Client_OnPesanTCPbaruReceived;

            Setting_variabel.ClientRemote.OnReqHourREQ += Client_OnReqHourREQ;
            Setting_variabel.ClientRemote.OnReqHourRES += Client_OnReqHourRES;

            Setting_variabel.ClientRemote.OnPenerimaP2PPutus += Client_OnPenerimaP2PPutus;
            Setting_variabel.ClientRemote.OnPengirimP2PPutus += Client_OnPengirimP2PPutus;
            Setting_variabel.ClientRemote.OnProgressKirimReceived += Client_OnProgressKirimReceived;
            Setting_variabel.ClientRemote.OnProgressTerimaReceived += Client_OnProgressTerimaReceived;
            Setting_variabel.ClientRemote.OnClearProgressTerimaReceive += Client_OnClearProgressTerimaReceive;
            Setting_variabel.ClientRemote.OnTambahLogTerimaReceived += Client_OnTambahLogTerimaReceived;
            Setting_variabel.ClientRemote.OnClearLogTerimaReceived += Client_OnClearLogTerimaReceived;
            Setting_variabel.ClientRemote.OnSetSudahOrBelumTransferSemuaReceived += Client_OnSetSudahOrBelumTransferSemuaReceived;
            Setting_variabel.ClientRemote.OnAdaFileTerimaReceived += Client_OnAdaFileTerimaReceived;
            // The first connect attempt runs off the UI thread, after every event above has its
            // handler.
            Task.Run(() => JalankanListenerREMOTEAWAL());
        }
        private void DeklarSuksesLogin() {
            DateTime myDate = DateTime.Now;

            // Gives millisecond precision in local time, with a zero-padded, fixed-width layout
            // that sorts correctly as text.
            string format = "yyyy-MM-dd HH:mm:ss.fff";

            Setting_variabel.TGL_LOGIN = myDate.ToString(format);

            try {


                // If anything in this try block throws, the rest is skipped without notice.
                // Neither the connect timer nor the remote client is created, and later calls to
                // Restart_timerkoneksi do nothing because the timer is still null.
                Setting_variabel.KoneksiUtama = new Koneksi_client_utama(Setting_variabel.SERVER_TT_IP);

                Setting_variabel.KoneksiUtama.AdaUpdateChatBaru += new AdaUpdateChatBaruEventHandler(AdaHandler_AdaUpdateChatBaru);
                Setting_variabel.KoneksiUtama.AdaUpdateFriendRequest += new AdaUpdateFriendRequestEventHandler(AdaHandler_AdaUpdateFriendRequest);
                Setting_variabel.KoneksiUtama.AdaUpdateStatusChat += new AdaUpdateStatusChatEventHandler(AdaHandler_AdaUpdateStatusChat);
                Setting_variabel.KoneksiUtama.AdaKoneksiGagalKonek += new KoneksiGagalKonekEventHandler(AdaHandler_KoneksiGagal);
                Setting_variabel.KoneksiUtama.AdaKoneksiPutus += new KoneksiPutusEventHandler(AdaHandler_KoneksiPutus);
                Setting_variabel.KoneksiUtama.AdaPaketSIGNOUT += new AdaPaketSIGNOUTEventHandler(AdaHandler_PaketSignOut);
                Setting_variabel.KoneksiUtama.AdaPaketACP += new AdaPaketACP_UtamaEventHandler(AdaHandler_PaketACP);
                Setting_variabel.KoneksiUtama.AdaPaketApproval += new AdaPaketApproval_UtamaEventHandler(AdaHandler_PaketApproval);
                Setting_variabel.KoneksiUtama.AdaPaketACKApproval += new AdaPaketACKApproval_UtamaEventHandler(AdaHandler_PaketACKApproval);
                Setting_variabel.KoneksiUtama.AdaPaketACKSTATApproval += new AdaPaketACKSTATApproval_UtamaEventHandler(AdaHandler_PaketACKSTATApproval);

                // Fires every 4000 ms on a thread-pool thread, so _timer_Elapsed must not touch UI
                // elements directly.
                timer_jalankankoneksi = new System.Timers.Timer(4000);
                timer_jalankankoneksi.Elapsed += _timer_Elapsed;
                timer_jalankankoneksi.Enabled = true;

                DeklarListenerREMOTE();

            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Re-arms the connect cycle after the timer has stopped itself. Clearing
        /// UDA_EKSEK_JALAN_KONEKSI makes the next tick call JalankanKoneksi again instead of only
        /// logging.
        /// </summary>
        private void Restart_timerkoneksi() {
            if (timer_jalankankoneksi != null) {
                timer_jalankankoneksi.Enabled = true;
                Console.WriteLine("Restart koneksi");
                UDA_EKSEK_JALAN_KONEKSI = false;
            }
        }
        private static void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // UDA_EKSEK_JALAN_KONEKSI allows one connect attempt per cycle. Example: the tick at 4
            // s resets IS_SUKSES_KONEK and starts a connect. The tick at 8 s only logs. The first
            // tick that finds IS_SUKSES_KONEK true subscribes and disables the timer.
            if (!UDA_EKSEK_JALAN_KONEKSI)
            {
                IS_SUKSES_KONEK = false;
                UDA_EKSEK_JALAN_KONEKSI = true;

                JalankanKoneksi();
            }
            else {
                Console.WriteLine("gak jalankan koneksi masih nunggu status konek");
            }

            // This check runs on every tick, including the one that just started a connect, so
            // subscriptions happen on the first tick that sees the flag set.
            if (IS_SUKSES_KONEK) {
                SetLangganan();
                timer_jalankankoneksi.Enabled = false;
            }
        }
        private void _timer_Splash_Elapsed(object sender, ElapsedEventArgs e)
        {
            cek_last_login_masih_aktif();

            // Turning the timer off after the check keeps it from repeating on later intervals
            // until it is re-enabled.
            timer_splash.Enabled = false;

        }
        /// <summary>
        /// There is no await inside, so despite async void the StartKoneksi call runs synchronously
        /// on the timer thread that called it.
        /// </summary>
        private static async void JalankanKoneksi() {
            Console.WriteLine("Mulai run koneksi>>>");
            Setting_variabel.KoneksiUtama.StartKoneksi(Setting_variabel.UserID + "" ?? "", Setting_variabel.NamaPengguna + "" ?? "");

        }
        private static void SetLangganan() {
            // Topic names are code plus "_RZ". For example, UserID 42 gives "42_RZ", and every
            // stored company or group code gets the same suffix.
            Setting_variabel.KoneksiUtama.TambahSubscription(Setting_variabel.UserID + "_RZ");

            using (SQLiteConnection conn = new SQLiteConnection(Setting_variabel.dbPath, false)) {
                // Reads the codes that Ambil_TampilDaftarMYPublicAccount inserts. A public account
                // fetched after this runs is not subscribed until SetLangganan runs again.
                List<PublicAccountCustService> daftar_akun = conn.Query<PublicAccountCustService>("select KodeCompany from PublicAccountCustService");
                foreach (PublicAccountCustService akun in daftar_akun) {
                    // Each subscription has its own try, so one failing code is logged and the
                    // loop continues with the rest.
                    try {
                        Setting_variabel.KoneksiUtama.TambahSubscription(akun.KodeCompany + "_RZ");
                    }
                    catch (Exception x) {
                        Console.WriteLine(x.Message + " " + x.StackTrace);
                    }
                }
                conn.Close();
            }

            using (SQLiteConnection conn = new SQLiteConnection(Setting_variabel.dbPath, false)) {
                List<MasterGrup> daftar_grup = conn.Query<MasterGrup>("select KodeGrup from MasterGrup");
                foreach (MasterGrup gr in daftar_grup) {
                    try {
                        Setting_variabel.KoneksiUtama.TambahSubscription(gr.KodeGrup + "_RZ");
                    }
                    catch (Exception x) {
                        Console.WriteLine(x.Message + " " + x.StackTrace);
                    }
                }
                conn.Close();
            }
        }
        public static void JalankanListenerLokal() {
            Setting_variabel.KoneksiListenerUtama.StartListener();
        }
        public static void JalankanListenerREMOTE() {
            try {
                // Label updates must go through the UI dispatcher because this runs on a
                // background thread. Any failure there, such as no window yet, is ignored so the
                // connect call below still runs.
                mainWindowStatic.Dispatcher.Invoke(() => {
                    mainWindowStatic.label_status_koneksi.Content = "Connecting";

                });
            }
            catch (Exception) {
            }
            Setting_variabel.ClientRemote.ConnectOrDisconnect();
        }
        public static void JalankanListenerREMOTEAWAL() {
            try {
                mainWindowStatic.Dispatcher.Invoke(() => {
                    mainWindowStatic.label_status_koneksi.Content = "Connecting";

                });
            }
            catch (Exception) {
            }
            Console.WriteLine("##################JalankanListenerREMOTEAWAL()####################");
            // The null check makes sure only one 10-second restart timer is ever created and given
            // its handler, however many times this method runs.
            if (timer_restart_konek_remote_awal == null) {
                timer_restart_konek_remote_awal = new System.Timers.Timer(10000);
                timer_restart_konek_remote_awal.Elapsed += _timer_restart_konek_remote_awal_Elapsed;
                timer_restart_konek_remote_awal.Enabled = true;
            }
            Setting_variabel.ClientRemote.ConnectOrDisconnect();
        }

        /// <summary>
        /// Sends the SQL text to the server, and returns each distinct UserID in the reply in the
        /// order first seen. For example, rows a, b, a give [a, b]. Any network or parse error is
        /// logged and yields the list built so far, usually empty.
        /// </summary>
        private List<String> AmbilUserIDdariListEmailACP(String query) {
            Console.WriteLine(query);
            List<String> daftar_userid = new List<string>();
            try {
                string BODY = WelveTo.Setting_variabel.getFormatSELECTPOST(query) + "" ?? "";
                byte[] b_arr = UTF8Encoding.UTF8.GetBytes(BODY);

                HttpWebRequest request;
                // IsTestLokal picks the local endpoint over the online one. Every request in this
                // file uses the same switch.
                if (!Setting_variabel.IsTestLokal) {
                    request = WebRequest.CreateHttp("http://" + Setting_variabel.url_online);

                }
                else {
                    request = WebRequest.CreateHttp("http://" + Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + Setting_variabel.url_lokal);
                }

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // Must be the byte count of the UTF-8 body, not its character count. For example,
                // "é" is one character but two bytes.
                request.ContentLength = b_arr.Length;

                //Get the stream from the request.
                using (Stream requestStream = request.GetRequestStream()) {
                    // Write the data into request stream
                    requestStream.Write(b_arr, 0, b_arr.Length);
                    requestStream.Close();
                }

                //Get the response
                using (WebResponse response = request.GetResponse()) {
                    //Get the stream from response that contain the result
                    Stream stream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(stream);

                    string pesan = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + pesan);

                    //Deserialize the hasil query json string to object
                    List<Kolom_Tujuan_ACP_APPROVAL> hasil = JsonConvert.DeserializeObject<List<Kolom_Tujuan_ACP_APPROVAL>>(pesan);

                    foreach (var item in hasil) {
                        String userID = item.UserID ;
                        if (!daftar_userid.Contains(userID)) {
                            daftar_userid.Add(userID + "" ?? "");

                        }
                    }

                    stream.Close();
                    response.Close();
                }
            }
            catch (Exception x) {
                Console.WriteLine(x.Message + " " + x.StackTrace);

            }
            return daftar_userid;
        }
        private void TampilDaftarNotif() {

            // Cleared before the request, so if the fetch fails, the list stays empty instead of
            // keeping stale requests.
            list_daftar_friend_request.Clear();
            try {

                // Selects senders of pending "REQ" requests addressed to the current user. The
                // correlated subquery drops senders already in DetailTeman for this user, because
                // only rows where tmpcak is null survive.
                string query = "select a.UserID as UserID,a.Email as Email,a.NamaLengkap as Nama from(select mp.UserID,mp.Email,mp.NamaLengkap,(select dt.TemanID from DetailTeman dt where dt.userid='" + EscapeSqlLiteral(Setting_variabel.UserID) + "' and dt.TemanID=pr.SourceID) tmpcak from PendingRequest pr, MasterPengguna mp where mp.UserID=pr.SourceID and pr.DestinationID='" + EscapeSqlLiteral(Setting_variabel.UserID) + "' and pr.StatusRequest='REQ') as a where a.tmpcak is null";
                string BODY = WelveTo.Setting_variabel.getFormatSELECTPOST(query) + "" ?? "";
                byte[] b_arr = UTF8Encoding.UTF8.GetBytes(BODY);

                HttpWebRequest request;
                if (!Setting_variabel.IsTestLokal) {
                    request = WebRequest.CreateHttp("http://" + Setting_variabel.url_online);

                }
                else {
                    request = WebRequest.CreateHttp("http://" + Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + Setting_variabel.url_lokal);
                }

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = b_arr.Length;

                //Get the stream from the request.
                using (Stream requestStream = request.GetRequestStream()) {
                    // Write the data into request stream
                    requestStream.Write(b_arr, 0, b_arr.Length);
                    requestStream.Close();
                }

                //Get the response
                using (WebResponse response = request.GetResponse()) {
                    //Get the stream from response that contain the result
                    Stream stream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(stream);

                    string pesan = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + pesan);

                    //Deserialize the hasil query json string to object
                    List<Kolom_Friend_Request> hasil = JsonConvert.DeserializeObject<List<Kolom_Friend_Request>>(pesan);

                    foreach (var item in hasil) {
                        Model_Friend_Request m = new Model_Friend_Request();
                        m.UserID = item.UserID;
                        m.Email = item.Email;

                        m.Nama = item.Nama;
                        // Every row from this query is a pending request, so the status is fixed
                        // to "REQ" instead of being read from the reply.
                        m.StatusRequest = "REQ";
                        list_daftar_friend_request.Add(m);
                    }

                    stream.Close();
                    response.Close();
                }

            }
            catch (Exception x) {
                Console.WriteLine(x.Message + " " + x.StackTrace);
            }
        }
        public List<Model_MyWork> Ambil_TampilDaftarMYPublicAccount() {
            List<Model_MyWork> list_my_work = new List<Model_MyWork>();
            try {

                // Finds every channel the current user is a member of, by joining
                // TalkCenterChannel to DetailTalkCenterMember on KodeCompany.
                string query = "select t.KodeCompany as KodeCompany,t.NamaCompany as NamaCompany from TalkCenterChannel t, DetailTalkCenterMember d where d.MemberID='" + EscapeSqlLiteral(Setting_variabel.UserID) + "' and t.KodeCompany=d.KodeCompany";
                string BODY = WelveTo.Setting_variabel.getFormatSELECTPOST(query) + "" ?? "";
                byte[] b_arr = UTF8Encoding.UTF8.GetBytes(BODY);

                HttpWebRequest request;
                if (!Setting_variabel.IsTestLokal) {
                    request = WebRequest.CreateHttp("http://" + Setting_variabel.url_online);

                }
                else {
                    request = WebRequest.CreateHttp("http://" + Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + Setting_variabel.url_lokal);
                }

                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = b_arr.Length;

                //Get the stream from the request.
                using (Stream requestStream = request.GetRequestStream()) {
                    // Write the data into request stream
                    requestStream.Write(b_arr, 0, b_arr.Length);
                    requestStream.Close();
                }

                //Get the response
                using (WebResponse response = request.GetResponse()) {
                    //Get the stream from response that contain the result
                    Stream stream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(stream);

                    string pesan = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + pesan);

                    //Deserialize the hasil query json string to object
                    List<Kolom_MyWork> hasil = JsonConvert.DeserializeObject<List<Kolom_MyWork>>(pesan);

                    foreach (var item in hasil) {
                        Model_MyWork m = new Model_MyWork();
                        m.KodeCompany = item.KodeCompany;
                        m.NamaCompany = item.NamaCompany;
                        list_my_work.Add(m);

                        // INSERT … SELECT … WHERE NOT EXISTS adds the code only when it is absent,
                        // so repeated fetches keep one local row per KodeCompany.
                        EksekusiCommandSQLite("insert into PublicAccountCustService (KodeCompany) " +
                                              " select * from (select '" + EscapeSqlLiteral(m.KodeCompany) + "') as tmp" +
                                              " where not exists (select * from PublicAccountCustService where KodeCompany='" + EscapeSqlLiteral(m.KodeCompany) + "' ) ");
                    }
                    stream.Close();
                    response.Close();
                }

            }
            catch (Exception x) {
                // Because the insert happens inside the loop, a failure partway through returns
                // the items added before it, and their local rows remain.
                Console.WriteLine(x.Message + " " + x.StackTrace);

            }
            return list_my_work;
        }
        public async Task<List<Model_MyWork>> AmbilTask_TampilDaftarMYPublicAccount() {
            // Moves the blocking HTTP and SQLite work to the thread pool so the awaiting UI code
            // stays responsive.
            List<Model_MyWork> list_my_work = await Task.Run(() => Ambil_TampilDaftarMYPublicAccount());
            return list_my_work;
        }
        public async void ASYNCTampilDaftarMYPublicAccount() {
            List<Model_MyWork> daftar_mywork = await AmbilTask_TampilDaftarMYPublicAccount();

            // An empty list, including one caused by a failed fetch, hides the panel.
            if (daftar_mywork.Count > 0) {
                panel_mywork.Visibility = System.Windows.Visibility.Visible;

                Application.Current.Dispatcher.Invoke(() => {
                    // Both the panel and list_daftar_mywork are cleared first, so running this
                    // again rebuilds the cards instead of appending duplicates.
                    panel_mywork.Children.Clear();
                    list_daftar_mywork.Clear();
                    foreach (var item in daftar_mywork) {
                        mywork kartu = new mywork();
                        kartu.NamaCust = item.NamaCompany;
                        kartu.KodeCompany = item.KodeCompany;
                        panel_mywork.Children.Add(kartu);
                        list_daftar_mywork.Add(item);

                    }
                });

            }
            else {
                panel_mywork.Visibility = System.Windows.Visibility.Collapsed;

            }

        }
        public async void ASYNCDownloadKontak() {
            ProgressDialogController controller = await DialogManager.ShowProgressAsync(this, "Please wait...", "Retrieving information", false, null);
            controller.SetIndeterminate();

            // Friends, groups, public accounts and chat home are fetched one after another. Each
            // fetch is awaited before its list is filled on the thread pool, so every list fills
            // only after its data has arrived.
            List<Model_Teman> list_teman = await AmbilTask_TampilDaftarTeman();
            await Task.Factory.StartNew(() => updateListTemanTeman(list_teman));

            List<Model_Grup> daftar_grup = await AmbilTask_TampilDaftarGrup();
            await Task.Factory.StartNew(() => updateListTemanGrup(daftar_grup));

            List<Model_Public_Account> daftar_public_account = await AmbilTask_TampilDaftarPublicAccount();
            await Task.Factory.StartNew(() => new ListFiller { window = this, daftar_public_account = daftar_public_account }.isiDaftarPublicAccount());

            Application.Current.Dispatcher.Invoke(() => {
                try {
                    // Cleared on the UI thread just before the chat home fetch, so the fill below
                    // starts from an empty list.
                    list_daftar_chat_home.Clear();


                }
                catch (Exception) { }
            });
            List<Model_Chat_Home> daftar_chat_home = await AmbilTask_Ambil_Daftar_Chat_Home();
            await Task.Factory.StartNew(() => new ListFiller { window = this, daftar_chat_home = daftar_chat_home }.isiDaftarChatHome());


            // The dialog closes only after all four lists are filled, which keeps the user waiting
            // until the contacts are complete.
            await controller.CloseAsync();



            img_foto.ImageUrl = WelveTo.Setting_variabel.getFotobyID(Setting_variabel.UserID);
            SetImageProfil();


            Application.Current.Dispatcher.Invoke(() => {
                // Sorting happens after every list fill above has finished, so it orders the
                // complete friend list by FlagSorting.
                ObservableCollection.Sort<Model_Teman, string>(list_daftar_teman, teman => teman.FlagSorting, true);
            });
            // Not awaited. It starts after the lists are loaded and continues on its own.
            ASYNC_CekVersiTT_online();


        }
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal. For example,
        /// it's becomes it''s. Null comes back as null, which string concatenation inserts as empty
        /// text between the quotes.
        /// </summary>
        private static string EscapeSqlLiteral(string value) {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
