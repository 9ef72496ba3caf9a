/*
 * Runs a TCP service on loopback through which local programs pass tag-framed text packets to the
 * chat client. StartListener binds the port and starts two tasks that loop over Service, so each
 * task serves one connection at a time. Service reads whatever bytes have arrived and tests the
 * text against every packet pattern. It answers on the same connection with an ACK tag and raises
 * an event for the host window. The writers of open connections sit in a locked shared list for
 * KirimBroadcast, and the WelveTo.Setting_variabel flags decide whether a request is accepted or
 * refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace ChatClient
{
    /// <summary>
    /// CLass jalur Service untuk pembagian data dan manajemen tiap data yang masuk
    /// dari salah satu User
    /// </summary>
    internal class Koneksi_client_listener_utama
    {

        /// <summary>
        /// Port given to the constructor; the listener itself is built from the same parameter
        /// value.
        /// </summary>
        private int PORT;

        /// <summary>
        /// Tempat keberadaan dari aliran data yang masuk
        /// </summary>
        private TcpListener tcpListener;

        #region Aksi Dari WPF


        /// <summary>
        /// Window whose login-feedback event is subscribed in the constructor; that event is the
        /// path by which a login answer reaches a waiting client.
        /// </summary>
        MainWindow mainwindow;
        /// <summary>
        /// Binds to IPAddress.Loopback only, so only programs on this machine can connect. The
        /// listener is created here but does not accept anything until StartListener calls Start.
        /// </summary>
        public Koneksi_client_listener_utama(int port, MainWindow mwindow)
        {
            PORT = port;
            mainwindow = mwindow;
            mainwindow.AdaLoginLemparan_Listener_Feedback += AdaHandler_LoginLemparan_Listener_Feedback;
            tcpListener = new TcpListener(IPAddress.Loopback, port);
        }
        /// <summary>
        /// Answers a BRLOGIN request after the window has handled it. The feedback text is wrapped
        /// as &lt;ACKBRLOGIN&gt;text&lt;/ACKBRLOGIN&gt; and written to the StreamWriter carried in
        /// the args, so the reply goes to whichever client owns that writer. Service hands out each
        /// session's writer in AdaLoginLemparan_Listener_Args. If that client has already gone,
        /// KirimPaket swallows the write error.
        /// </summary>
        public void AdaHandler_LoginLemparan_Listener_Feedback(object sender, AdaLoginLemparan_Listener_Feedback_Args e)
        {
            KirimPaket(e.streamWriter, "<ACKBRLOGIN>" + e.Feedback + "</ACKBRLOGIN>");
        }

        #endregion


        #region PORT ASSIGNMENT

        /// <summary>
        /// Created once per instance and reused by every ambil_random_port call.
        /// </summary>
        private Random rnd = new Random();

        /// <summary>
        /// Fungsi untuk mendapatkan random port
        /// </summary>
        /// <param name="min">nomor port terendah</param>
        /// <param name="max">nomor port tetinggi</param>
        /// <returns>nomor port acak</returns>
        protected int ambil_random_port(int min, int max)
        {
            // Random.Next excludes the upper bound: ambil_random_port(5000, 5010) yields a port
            // from 5000 to 5009, and min equal to max returns min, while min greater than max
            // throws ArgumentOutOfRangeException. Nothing here checks whether the port is free;
            // CekPortTCP_dipakai does that separately.
            return rnd.Next(min, max);
        }


        /// <summary>
        /// Fungsi untuk mengecek calon port yang akan dipakai sudah dipakai oleh program lainnya
        /// </summary>
        /// <param name="port">nomor port yang akan diperiksa</param>
        /// <returns>True; jika port sudah dipakai program lain. False; jika port masih bisa dipakai.</returns>
        private static bool CekPortTCP_dipakai(int port)
        {
            bool isDipakai = false;
            // Takes a snapshot of every listening TCP endpoint on the machine, across all local
            // addresses. Only the port number is compared, so a listener on any address counts as
            // taken.
            System.Net.NetworkInformation.IPGlobalProperties ipGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
            System.Net.IPEndPoint[] endpoints = ipGlobalProperties.GetActiveTcpListeners();

            // Stops at the first endpoint with that port. False means no listener held it when the
            // snapshot was taken; another program may still bind it before this one does.
            foreach (System.Net.IPEndPoint endpoint in endpoints)
            {
                if (endpoint.Port == port)
                {

                    isDipakai = true;
                    break;

                }
            }
            return isDipakai;

        }



        #endregion

        #region STUFF YANG MENJADI AKSESORIS DARI STREAMING SERVICE
        /// <summary>
        /// Holds the service tasks StartListener waits on; Service reads only its Count, for the
        /// log.
        /// </summary>
        List<Task> tasks = new List<Task>();
        /// <summary>
        /// Writers of all currently connected sessions, shared by both service tasks and
        /// KirimBroadcast. Every add, remove and broadcast locks the list itself, and a session
        /// removes its writer before closing it.
        /// </summary>
        List<StreamWriter> list_streamwriter = new List<StreamWriter>();

        #endregion


        #region START STOP SERVER


        /// <summary>
        /// Fungsi untuk memulai streaming listener
        /// </summary>
        public void StartListener()
        {
            try
            {
                // Start throws a SocketException when the port cannot be bound, for example
                // because another listener already holds it; CekPortTCP_dipakai can test the port
                // beforehand.
                tcpListener.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + " " + e.StackTrace);
                //tanpa port tidak ada yang bisa dilayani: berhenti di sini dengan penyebabnya
                throw;
            }

            // Menanti koneksi koneksi datang
            // Ini dibuat jadi 2 koneksi maksimum
            for (int i = 0; i < 2; i++)
            {
                // One Service call accepts one client and returns when that session ends, and the
                // loop then accepts the next one. With two tasks, at most two clients are served
                // at once, and further connections wait in the listener's backlog. An exception
                // escaping Service, such as from AcceptSocket after StopListener, ends that task.
                Task task = new Task(() => { while (true) Service(); }, TaskCreationOptions.None);
                task.Start();
                tasks.Add(task);
            }
            // Blocks the calling thread while the tasks run, so StartListener does not return
            // during normal service and must run on a thread that may block, not the WPF
            // dispatcher. If a task faults, WaitAll rethrows its exception wrapped in an
            // AggregateException.
            Task.WaitAll(tasks.ToArray());
            // Releases the port before the recursive call below starts the listener and two fresh
            // tasks again.
            tcpListener.Stop();
            try
            {
                // Guarded on its own because Stop may already have closed the socket; any failure
                // is ignored.
                tcpListener.Server.Close();
            }
            catch (Exception em)
            {

            }
            StartListener();
        }

        /// <summary>
        /// Stopping the listener makes an AcceptSocket blocked in Service throw, which leaves that
        /// task's loop. Sessions already accepted keep their own sockets and continue until their
        /// client disconnects. Both steps swallow errors, so StopListener can be called more than
        /// once.
        /// </summary>
        public void StopListener()
        {
            if (tcpListener != null)
            {
                try
                {
                    tcpListener.Stop();

                }
                catch (Exception ex)
                {

                }
                try
                {
                    tcpListener.Server.Close();
                }
                catch (Exception ee)
                {

                }

            }


        }



        #endregion
        #region PROSES PENGIRIMAN PAKET BALASAN

        /// <summary>
        /// Fungsi proses pengiriman paket respon yang ditukar antara user
        /// </summary>
        /// <param name="streamwriter">Objek StreamWriter milik salah satu client</param>
        /// <param name="paket">Paket yang akan dikirim</param>
        public void KirimPaket(StreamWriter streamwriter, String paket)
        {
            // WriteLine adds the line terminator that ends the packet for the client, and Flush
            // sends it at once instead of leaving it in the writer's buffer. A failed write, such
            // as to a client that has disconnected, is ignored, so callers cannot tell whether the
            // packet arrived. The packet is logged in full.
            try
            {
                Console.WriteLine("KIRIM BROADCAST LOKAL:" + paket);
                streamwriter.WriteLine(paket);
                streamwriter.Flush();
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Fungsi untuk mengirim paket ke semua client yang sedang terhubung.
        /// </summary>
        /// <param name="paket">paket broadcast yang dibingkai dalam tag protokol TPT</param>
        public void KirimBroadcast(string paket)
        {
            Console.WriteLine("Kirim broadcast : " + paket);
            // The lock keeps sessions from adding or removing writers during the loop. A write
            // that fails for one client is skipped, and the remaining clients still receive the
            // packet; null entries are skipped.
            lock (list_streamwriter)
            {
                for (int i = 0; i < list_streamwriter.Count; i++)
                {
                    if (list_streamwriter[i] != null)
                        try
                        {
                            list_streamwriter[i].WriteLine(paket);
                            list_streamwriter[i].Flush();
                        }
                        catch (Exception re)
                        {

                        }
                }
            }
        }



        #endregion trans

        #region SERVICE DASAR


        /// <summary>
        /// Serves one client from accept to close. All its state is local to this call, so the two
        /// tasks share only list_streamwriter and the global flags.
        /// </summary>
        private void Service()
        {
            // Text of the most recent read; every packet check below runs against it.
            string data = "";
            // Value captured from the last ACPLOGIN packet of this session.
            string apps = "";

            //milik sesi ini saja: LOGOUT atau putusnya client lain tidak ikut menghentikan sesi ini
            int count_putus = 0;
            // Cleared by exit, LOGOUT, read errors or repeated empty reads; the loop finishes the
            // current pass before testing it again.
            Boolean mRun = true;
            Socket soketConnection = null;

            StreamWriter streamWriter = null;
            StreamReader streamReader = null;
            NetworkStream networkStream = null;
            //UTF-8 seperti balasan StreamWriter; huruf yang terpotong di antara dua Read disambung oleh decoder
            Decoder dekoder = Encoding.UTF8.GetDecoder();

            // Blocks until a client connects. This call sits outside every try, so a failure here,
            // for example after StopListener, leaves Service and ends the task's loop.
            soketConnection = tcpListener.AcceptSocket();

            if (soketConnection.Connected)
            {
                try
                {

                    Console.WriteLine("\n###### Client:" + soketConnection.RemoteEndPoint + " now connected to server.\n");

                    networkStream = new NetworkStream(soketConnection);

                    streamWriter = new StreamWriter(networkStream);
                    // Registered under the lock before the first read, so broadcasts reach this
                    // client from the start of the session.
                    lock (list_streamwriter) list_streamwriter.Add(streamWriter);
                    streamReader = new StreamReader(networkStream);


                    while (mRun)
                    {
                        try
                        {
                            if (networkStream.CanRead)
                            {
                                // A packet is whatever bytes have arrived by the time
                                // DataAvailable turns false: the loop reads up to 2048 bytes at a
                                // time and continues while more are already buffered. Nothing
                                // marks where a packet ends. A frame that arrives in two pieces is
                                // checked as two separate strings, and two frames read together
                                // are checked as one.
                                byte[] myReadBuffer = new byte[2048];
                                StringBuilder myCompleteMessage = new StringBuilder();
                                int numberOfBytesRead = 0;

                                // Incoming message may be larger than the buffer size.
                                do
                                {
                                    try
                                    {
                                        // Read blocks until bytes arrive and returns 0 once the
                                        // client has closed its side, which makes data an empty
                                        // string below.
                                        numberOfBytesRead = networkStream.Read(myReadBuffer, 0, myReadBuffer.Length);
                                        // The decoder holds an incomplete UTF-8 sequence left at
                                        // the end of one buffer and completes it with the next
                                        // read; GetCharCount sizes the array for exactly the
                                        // characters this read finishes.
                                        char[] huruf = new char[dekoder.GetCharCount(myReadBuffer, 0, numberOfBytesRead)];
                                        myCompleteMessage.Append(huruf, 0, dekoder.GetChars(myReadBuffer, 0, numberOfBytesRead, huruf, 0));

                                        if (myReadBuffer == null)
                                        {
                                            mRun = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("Duduk dolanan iki. Gak usa konek lek gak permisi. :D");
                                        // A read error, such as a reset connection, ends the
                                        // session after this pass.
                                        mRun = false;
                                    }

                                }
                                while (networkStream.DataAvailable);
                                data = myCompleteMessage.ToString();

                                myCompleteMessage = null;
                                Array.Clear(myReadBuffer, 0, myReadBuffer.Length);
                            }
                            else
                            {
                            }
                            // Password contents are masked in the log: <password>abc</password> is
                            // printed as <password>***</password>. The lazy match stops at the
                            // first closing tag, and case is ignored.
                            Console.WriteLine("Pesan dari client port " + soketConnection.RemoteEndPoint + " : " + Regex.Replace(data ?? "", @"<password>[\w\W\s]*?</password>", "<password>***</password>", RegexOptions.IgnoreCase));

                            // The whole read must equal the word, with no line terminator; the
                            // session still runs the rest of this pass before it ends.
                            if (data == "exit")
                            {
                                mRun = false;
                            }

                            // The session waits for a line typed on the server console and sends
                            // that line back to the client; its reads stop until then.
                            if (data == "enter")
                            {
                                String baru = Console.ReadLine();
                                streamWriter.WriteLine(baru);
                                streamWriter.Flush();
                            }
                            if (data == (null))
                            {
                                mRun = false;
                            }

                            // Empty reads, as after the client closes, are counted. The first four
                            // raise count_putus from 0 to 4, and the fifth in a row ends the
                            // session; any non-empty read resets the count.
                            if (data == "")
                            {
                                if (count_putus > 3)
                                {
                                    mRun = false;
                                }
                                else
                                {
                                    count_putus++;
                                }
                            }
                            else
                            {
                                count_putus = 0;
                            }
                            #region CEK APAKAH MASIH ADA GAK USAH DIKEMBUSI, PERCUMA

                            // Every packet check runs on each read in this order: ACPLOGIN,
                            // LOGOUT, PING, BRLOGIN, ACPTT, APROVREQ, APROVSTAT. One read holding
                            // several frames can therefore produce several replies and events.
                            // Each pattern is greedy, so when a tag repeats, a group runs to its
                            // last closing tag: <apps>a</apps><apps>b</apps> captures
                            // a</apps><apps>b.
                            Boolean isApps = false;
                            try
                            {
                                // An ACPLOGIN frame is stored for this session and acknowledged
                                // with OK at once, without checking any flag.
                                isApps = Regex.IsMatch(data, @"[\w\W\s]*<ACPLOGIN>[\w\W\s]*<apps>([\w\W\s]*)</apps>[\w\W\s]*</ACPLOGIN>[\w\W\s]*");
                                if (isApps)
                                {
                                    try
                                    {
                                        Regex r = new Regex(@"[\w\W\s]*<ACPLOGIN>[\w\W\s]*<apps>([\w\W\s]*)</apps>[\w\W\s]*</ACPLOGIN>[\w\W\s]*");
                                        apps = r.Match(data).Groups[1].Value;

                                        KirimPaket(streamWriter, "<ACKACPLOGIN>OK</ACKACPLOGIN>");
                                    }
                                    catch (ArgumentException eax)
                                    {
                                    }
                                }
                                //Argumentexception will thrown from the regex.
                            }
                            catch (Exception e)
                            {
                            }
                            Boolean isLogout = false;
                            try
                            {
                                // LOGOUT ends only this session, after the remaining checks of
                                // this pass, and raises AdaPaketSIGNOUT with IsSignout set; the
                                // frame's content is not read.
                                isLogout = Regex.IsMatch(data, @"[\w\W\s]*<LOGOUT>[\w\W\s]*</LOGOUT>[\w\W\s]*?");
                                if (isLogout)
                                {
                                    mRun = false;

                                    AdaPaketSIGNOUTArgs e1 = new AdaPaketSIGNOUTArgs();
                                    e1.IsSignout = true;
                                    OnAdaPaketSIGNOUT(e1);
                                }

                            }
                            catch (Exception ea)
                            {

                            }
                            Boolean isPingKeStatus = false;
                            try
                            {
                                // PING reports the shared sign-out state: <PING>OUT</PING> while
                                // WelveTo.Setting_variabel._IS_SIGNOUT is true, otherwise
                                // <PING>OK</PING>.
                                isPingKeStatus = Regex.IsMatch(data, @"[\w\W\s]*<PING>[\w\W\s]*</PING>[\w\W\s]*?");
                                if (isPingKeStatus)
                                {
                                    if (WelveTo.Setting_variabel._IS_SIGNOUT == true)
                                    {
                                        KirimPaket(streamWriter, "<PING>OUT</PING>");
                                    }
                                    else
                                    {
                                        KirimPaket(streamWriter, "<PING>OK</PING>");
                                    }
                                }

                            }
                            catch (Exception ea)
                            {

                            }
                            #endregion CEK APAKAH MASIH ADA GAK USAH DIKEMBUSI, PERCUMA




                            Boolean isBrLogin = false;
                            String email_login = "";
                            String password_login = "";
                            try
                            {
                                // BRLOGIN must carry username before password inside the frame.
                                isBrLogin = Regex.IsMatch(data, @"[\w\W\s]*<BRLOGIN>[\w\W\s]*<username>([\w\W\s]*)</username>[\w\W\s]*<password>([\w\W\s]*)</password>[\w\W\s]*</BRLOGIN>[\w\W\s]*?");
                                if (isBrLogin)
                                {
                                    try
                                    {
                                        Regex r = new Regex(@"[\w\W\s]*<BRLOGIN>[\w\W\s]*<username>([\w\W\s]*)</username>[\w\W\s]*<password>([\w\W\s]*)</password>[\w\W\s]*</BRLOGIN>[\w\W\s]*?");


                                        // Group 1 is the username and group 2 the password; the
                                        // pattern is matched once for each group.
                                        email_login = r.Match(data).Groups[1].Value;
                                        password_login = r.Match(data).Groups[2].Value;

                                        // The login-in-progress flag is checked first, so while a
                                        // login is running every request gets the in-progress
                                        // failure, whatever the sign-out state. A request is
                                        // passed on to AdaLoginLemparan_Listener, with this
                                        // session's writer, only when no login is running and the
                                        // client is signed out. No reply is sent here in that
                                        // case; one can follow through
                                        // AdaHandler_LoginLemparan_Listener_Feedback.
                                        if (!WelveTo.Setting_variabel._IS_PROSES_LOGIN)
                                        {
                                            if (WelveTo.Setting_variabel._IS_SIGNOUT)
                                            {
                                                AdaLoginLemparan_Listener_Args e1 = new AdaLoginLemparan_Listener_Args();
                                                e1.Username = email_login;
                                                e1.Password = password_login;
                                                e1.streamWriter = streamWriter;
                                                OnAdaLoginLemparan_Listener(e1);
                                            }
                                            else
                                            {
                                                KirimPaket(streamWriter, "<ACKBRLOGIN>FAILED - Your account already sign in</ACKBRLOGIN>");
                                            }
                                        }
                                        else
                                        {
                                            KirimPaket(streamWriter, "<ACKBRLOGIN>FAILED - Another sign in is still in progress</ACKBRLOGIN>");
                                        }








                                    }
                                    catch (ArgumentException ea)
                                    {

                                    }
                                }


                            }
                            catch (Exception ee)
                            {

                            }

                            Boolean isNotifikasi = false;
                            String e_asal_notif = "";
                            String e_dest_notif = "";
                            String app_tujuan_notif = "";
                            String tipe_notif = "";
                            String des_notif = "";
                            String notif_data = "";
                            try
                            {
                                // ACPTT must carry e_asal, e_dest, app_tujuan, type, des and paket
                                // in this order; a frame with the tags in another order does not
                                // match and gets no reply.
                                isNotifikasi = Regex.IsMatch(data, @"[\w\W\s]*<ACPTT>[\w\W\s]*<e_asal>([\w\W\s]*)</e_asal>[\w\W\s]*<e_dest>([\w\W\s]*)</e_dest>[\w\W\s]*<app_tujuan>([\w\W\s]*)</app_tujuan>[\w\W\s]*<type>([\w\W\s]*)</type>[\w\W\s]*<des>([\w\W\s]*)</des>[\w\W\s]*<paket>([\w\W\s]*)</paket>[\w\W\s]*</ACPTT>[\w\W\s]*?");
                                if (isNotifikasi)
                                {
                                    try
                                    {
                                        Regex r = new Regex(@"[\w\W\s]*<ACPTT>[\w\W\s]*<e_asal>([\w\W\s]*)</e_asal>[\w\W\s]*<e_dest>([\w\W\s]*)</e_dest>[\w\W\s]*<app_tujuan>([\w\W\s]*)</app_tujuan>[\w\W\s]*<type>([\w\W\s]*)</type>[\w\W\s]*<des>([\w\W\s]*)</des>[\w\W\s]*<paket>([\w\W\s]*)</paket>[\w\W\s]*</ACPTT>[\w\W\s]*?");

                                        // Groups follow tag order, from 1 for e_asal to 6 for
                                        // paket.
                                        e_asal_notif = r.Match(data).Groups[1].Value;
                                        e_dest_notif = r.Match(data).Groups[2].Value;
                                        app_tujuan_notif = r.Match(data).Groups[3].Value;
                                        tipe_notif = r.Match(data).Groups[4].Value;
                                        des_notif = r.Match(data).Groups[5].Value;
                                        notif_data = r.Match(data).Groups[6].Value;
                                        // Accepted only while signed in. The OK is written before
                                        // the event is raised, so the client is acknowledged even
                                        // if a handler then fails.
                                        if (WelveTo.Setting_variabel._IS_SIGNOUT == false)
                                        {
                                            KirimPaket(streamWriter, "<ACKACPTT>OK</ACKACPTT>");

                                            AdaPaketACP_Listener_Args e1 = new AdaPaketACP_Listener_Args();
                                            e1.EmailAsal = e_asal_notif;
                                            e1.ListEmailTujuan = e_dest_notif;
                                            e1.AppTujuan = app_tujuan_notif;
                                            e1.Tipe = tipe_notif;
                                            e1.Deskripsi = des_notif;
                                            e1.Paket = notif_data;
                                            OnAdaPaketACP_Listener(e1);
                                        }
                                        else
                                        {
                                            KirimPaket(streamWriter, "<ACKACPTT>FAILED - You must login first</ACKACPTT>");
                                        }


                                    }
                                    catch (ArgumentException ea)
                                    {

                                    }
                                }


                            }
                            catch (Exception ee)
                            {

                            }
                            Boolean isAPPROVREQ = false;
                            String transId_APPROVREQ = "";
                            String email_APPROVREQ = "";
                            String email_receipient_APPROVREQ = "";
                            String message_APPROVREQ = "";
                            String keterangan_APPROVREQ = "";

                            try
                            {
                                // The gate needs transid, id_asal and id_dest in that order; the
                                // two patterns below then choose between the format with message
                                // and keterangan and the one without.
                                isAPPROVREQ = Regex.IsMatch(data, @"[\w\W\s]*<APROVREQ>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_dest>([\w\W\s]*)</id_dest>[\w\W\s]*</APROVREQ>[\w\W\s]*?");
                                if (isAPPROVREQ)
                                {
                                    try
                                    {
                                        // Newer format, with message and keterangan between
                                        // transid and id_asal. Groups run 1 transid, 2 message, 3
                                        // keterangan, 4 id_asal, 5 id_dest.
                                        Regex r = new Regex(@"[\w\W\s]*<APROVREQ>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*<message>([\w\W\s]*)</message>[\w\W\s]*<keterangan>([\w\W\s]*)</keterangan>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_dest>([\w\W\s]*)</id_dest>[\w\W\s]*</APROVREQ>[\w\W\s]*?");


                                        if (r.IsMatch(data))
                                        {
                                            Console.WriteLine("format approval baru");
                                            transId_APPROVREQ = r.Match(data).Groups[1].Value;
                                            message_APPROVREQ = r.Match(data).Groups[2].Value;
                                            keterangan_APPROVREQ = r.Match(data).Groups[3].Value;
                                            email_APPROVREQ = r.Match(data).Groups[4].Value;
                                            email_receipient_APPROVREQ = r.Match(data).Groups[5].Value;
                                            if (WelveTo.Setting_variabel._IS_SIGNOUT == false)
                                            {
                                                KirimPaket(streamWriter, "<ACKAPROVREQ>OK</ACKAPROVREQ>");
                                                AdaPaketAPPROVREQ_Listener_Args e1 = new AdaPaketAPPROVREQ_Listener_Args();
                                                e1.TransID = transId_APPROVREQ;
                                                e1.EmailAsal = email_APPROVREQ;
                                                e1.ListEmailTujuan = email_receipient_APPROVREQ;
                                                e1.Message = message_APPROVREQ;
                                                e1.Keterangan = keterangan_APPROVREQ;
                                                OnAdaPaketAPPROVREQ_Listener(e1);
                                                Console.WriteLine(transId_APPROVREQ ?? "");
                                                Console.WriteLine(email_APPROVREQ ?? "");
                                                Console.WriteLine(email_receipient_APPROVREQ ?? "");
                                            }
                                            else
                                            {
                                                KirimPaket(streamWriter, "<ACKAPROVREQ>FAILED - You must login first</ACKAPROVREQ>");
                                            }
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // Older format with only transid, id_asal and
                                                // id_dest; message and keterangan reach the event
                                                // args as empty strings.
                                                Regex r2 = new Regex(@"[\w\W\s]*<APROVREQ>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_dest>([\w\W\s]*)</id_dest>[\w\W\s]*</APROVREQ>[\w\W\s]*?");
                                                if (r2.IsMatch(data))
                                                {
                                                    Console.WriteLine("format approval lamaa");
                                                    transId_APPROVREQ = r2.Match(data).Groups[1].Value;
                                                    email_APPROVREQ = r2.Match(data).Groups[2].Value;
                                                    email_receipient_APPROVREQ = r2.Match(data).Groups[3].Value;
                                                    if (WelveTo.Setting_variabel._IS_SIGNOUT == false)
                                                    {
                                                        KirimPaket(streamWriter, "<ACKAPROVREQ>OK</ACKAPROVREQ>");
                                                        AdaPaketAPPROVREQ_Listener_Args e1 = new AdaPaketAPPROVREQ_Listener_Args();
                                                        e1.TransID = transId_APPROVREQ;
                                                        e1.EmailAsal = email_APPROVREQ;
                                                        e1.ListEmailTujuan = email_receipient_APPROVREQ;
                                                        e1.Message = message_APPROVREQ;
                                                        e1.Keterangan = keterangan_APPROVREQ;
                                                        OnAdaPaketAPPROVREQ_Listener(e1);
                                                        Console.WriteLine(transId_APPROVREQ ?? "");
                                                        Console.WriteLine(email_APPROVREQ ?? "");
                                                        Console.WriteLine(email_receipient_APPROVREQ ?? "");
                                                    }
                                                    else
                                                    {
                                                        KirimPaket(streamWriter, "<ACKAPROVREQ>FAILED - You must login first</ACKAPROVREQ>");
                                                    }
                                                }
                                            }
                                            catch (ArgumentException ez)
                                            {

                                            }
                                        }
                                    }
                                    catch (ArgumentException ea)
                                    {

                                    }
                                }


                            }
                            catch (Exception ee)
                            {

                            }



                            transId_APPROVREQ=null;
                            email_APPROVREQ=null;
                            email_receipient_APPROVREQ=null;
                            message_APPROVREQ=null;
                            keterangan_APPROVREQ=null;



                            Boolean isAPPROVSTAT = false;
                            String transId_APPROVSTAT = "";
                            String status_APPROVSTAT = "";
                            String email_APPROVSTAT = "";
                            String email_receipient_APPROVSTAT = "";
                            String email_APPROVER_APPROVSTAT = "";
                            String nama_APPROVER_APPROVSTAT = "";

                            try
                            {
                                // APROVSTAT gate: transid, status, id_asal and id_dest, in this
                                // order.
                                isAPPROVSTAT = Regex.IsMatch(data, @"[\w\W\s]*<APROVSTAT>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*<status>([\w\W\s]*)</status>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_dest>([\w\W\s]*)</id_dest>[\w\W\s]*</APROVSTAT>[\w\W\s]*?");
                                if (isAPPROVSTAT)
                                {
                                    try
                                    {
                                        // The full pattern also requires email and then nama after
                                        // id_dest. A frame that passes the gate without them gets
                                        // no acknowledgement and raises no event.
                                        Regex r = new Regex(@"[\w\W\s]*<APROVSTAT>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*<status>([\w\W\s]*)</status>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_dest>([\w\W\s]*)</id_dest>[\w\W\s]*<email>([\w\W\s]*)</email>[\w\W\s]*<nama>([\w\W\s]*)</nama>[\w\W\s]*</APROVSTAT>[\w\W\s]*?");
                                        if (r.IsMatch(data))
                                        {
                                            Console.WriteLine("format approval baru");
                                            transId_APPROVSTAT = r.Match(data).Groups[1].Value;
                                            status_APPROVSTAT = r.Match(data).Groups[2].Value;
                                            email_APPROVSTAT = r.Match(data).Groups[3].Value;
                                            email_receipient_APPROVSTAT = r.Match(data).Groups[4].Value;
                                            email_APPROVER_APPROVSTAT = r.Match(data).Groups[5].Value;
                                            nama_APPROVER_APPROVSTAT = r.Match(data).Groups[6].Value;
                                            // As with APROVREQ, the frame is acknowledged and
                                            // raised only while signed in; otherwise the reply is
                                            // FAILED.
                                            if (WelveTo.Setting_variabel._IS_SIGNOUT == false)
                                            {
                                                KirimPaket(streamWriter, "<ACKAPROVSTAT>OK</ACKAPROVSTAT>");
                                                AdaPaketAPPROVSTAT_Listener_Args e1 = new AdaPaketAPPROVSTAT_Listener_Args();
                                                e1.TransID = transId_APPROVSTAT;
                                                e1.EmailAsal = email_APPROVSTAT;
                                                e1.ListEmailTujuan = email_receipient_APPROVSTAT;
                                                e1.Status = status_APPROVSTAT;
                                                e1.EmailApprove = email_APPROVER_APPROVSTAT;
                                                e1.NamaApprove = nama_APPROVER_APPROVSTAT;
                                                OnAdaPaketAPPROVSTAT_Listener(e1);
                                                Console.WriteLine(transId_APPROVSTAT ?? "");
                                                Console.WriteLine(email_APPROVSTAT ?? "");
                                                Console.WriteLine(email_receipient_APPROVSTAT ?? "");
                                            }
                                            else
                                            {
                                                KirimPaket(streamWriter, "<ACKAPROVSTAT>FAILED - You must login first</ACKAPROVSTAT>");
                                            }

                                        }
                                    }
                                    catch (ArgumentException ea)
                                    {

                                    }
                                }


                            }
                            catch (Exception ee)
                            {

                            }
                            transId_APPROVSTAT = null;
                            status_APPROVSTAT = null;
                            nama_APPROVER_APPROVSTAT = null;
                            email_APPROVSTAT = null;


                        }
                        catch (Exception s)
                        {
                            // Any error that escapes the checks ends the session, such as the
                            // unguarded write after enter to a closed client.
                            mRun = false;
                        }
                    }

                }
                catch (Exception ex)
                {

                }
            }

            // MAtikan Socket RemoteEndpoint

            Console.WriteLine("Kill inisial soket : {0}", soketConnection.RemoteEndPoint);
            // Closing the reader also closes the shared NetworkStream. The writer leaves
            // list_streamwriter under the lock before it is closed, so KirimBroadcast stops using
            // it. Errors in this block are ignored, and the socket Close and Dispose below are
            // tried separately so each still runs.
            try
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                    streamReader.Dispose();
                }
                if (networkStream != null)
                {
                    networkStream.Close();
                    networkStream.Dispose();
                }
                if (streamWriter != null)
                {
                    lock (list_streamwriter) list_streamwriter.Remove(streamWriter);
                    streamWriter.Close();
                    streamWriter.Dispose();
                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                soketConnection.Close();
            }
            catch (Exception ex)
            {

            }
            try
            {
                soketConnection.Dispose();
            }
            catch (Exception ez)
            {

            }


            // Counts the tasks created so far, not the live connections.
            Console.WriteLine("JML TASK UNTUK CLIENT INISIAL: " + tasks.Count);

        }
        #endregion

        #region EVENT ARGUMEN FROM BROADCAST LISTENER

        /// <summary>
        /// Raised when a BRLOGIN request is passed on; the args carry the username, the password
        /// and the session's writer for the reply.
        /// </summary>
        public event AdaLoginLemparan_ListenerEventHandler AdaLoginLemparan_Listener;
        /// <summary>
        /// Each On method raises its event only when it has subscribers. Handlers run synchronously
        /// on the service task's thread, not the WPF UI thread, and the session waits for them
        /// before its next read.
        /// </summary>
        protected virtual void OnAdaLoginLemparan_Listener(AdaLoginLemparan_Listener_Args e)
        {
            if (AdaLoginLemparan_Listener != null)
                AdaLoginLemparan_Listener(this, e);
        }


        /// <summary>
        /// Raised when a LOGOUT frame arrives.
        /// </summary>
        public event AdaPaketSIGNOUTEventHandler AdaPaketSIGNOUT;
        protected virtual void OnAdaPaketSIGNOUT(AdaPaketSIGNOUTArgs e)
        {
            if (AdaPaketSIGNOUT != null)
                AdaPaketSIGNOUT(this, e);
        }


        /// <summary>
        /// Raised for an ACPTT frame accepted while signed in.
        /// </summary>
        public event AdaPaketACP_ListenerEventHandler AdaPaketACP_Listener;
        protected virtual void OnAdaPaketACP_Listener(AdaPaketACP_Listener_Args e)
        {
            if (AdaPaketACP_Listener != null)
                AdaPaketACP_Listener(this, e);
        }

        /// <summary>
        /// Raised for an APROVREQ frame in either format, while signed in.
        /// </summary>
        public event AdaPaketAPPROVREQ_ListenerEventHandler AdaPaketAPPROVREQ_Listener;
        protected virtual void OnAdaPaketAPPROVREQ_Listener(AdaPaketAPPROVREQ_Listener_Args e)
        {
            if (AdaPaketAPPROVREQ_Listener != null)
                AdaPaketAPPROVREQ_Listener(this, e);
        }
        /// <summary>
        /// Raised for an APROVSTAT frame in the full format, while signed in.
        /// </summary>
        public event AdaPaketAPPROVSTAT_ListenerEventHandler AdaPaketAPPROVSTAT_Listener;
        protected virtual void OnAdaPaketAPPROVSTAT_Listener(AdaPaketAPPROVSTAT_Listener_Args e)
        {
            if (AdaPaketAPPROVSTAT_Listener != null)
                AdaPaketAPPROVSTAT_Listener(this, e);
        }


        #endregion




    }

}
