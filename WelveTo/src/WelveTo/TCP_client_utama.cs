/*
 * Keeps one TCP session with a server and sends single-line, tag-delimited text messages over it.
 * StartKoneksi runs ListenerUtama on a new thread, while StartKoneksi_NoThread runs it on the
 * caller's thread. ListenerUtama connects, logs in with the credentials held in Setting_variabel,
 * and raises AdaDataMasuk for each chunk it reads. It also reacts to a port-redirect marker and to
 * an ACKLOGIN reply. Each send method writes through the shared streamWriter and quietly drops the
 * message when there is no writer or the write throws. CekKoneksiDenganPING, called repeatedly
 * from outside, sends a ping every seventh call and stops the session when no data arrives after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WelveTo
{
    internal class TCP_client_utama
    {
        /// <summary>
        /// Replaced by a new TcpClient on every connect attempt in ListenerUtama, and closed by
        /// StopKoneksi.
        /// </summary>
        private TcpClient socketForServer;
        private string SERVERIP;
        /// <summary>
        /// Starts as the constructor's port. A redirect message changes it, and after a successful
        /// connect to any other port it is set back to 30000, so only one session uses a redirected
        /// port.
        /// </summary>
        private int SERVERPORT;
        /// <summary>
        /// Null until the first successful connect, so sends made before then do nothing.
        /// StopKoneksi closes it but leaves the field set, so later writes throw and the senders'
        /// catch blocks swallow the exception.
        /// </summary>
        private System.IO.StreamWriter streamWriter = null;
        private System.IO.StreamReader streamReader = null;
        private NetworkStream networkStream;
        private Thread newThread;
        /// <summary>
        /// Holds ACPTT messages added by kirimACPTT until HapusACPList removes them. Entries are
        /// matched on all five strings.
        /// </summary>
        private List<IsiPaketACPBaru> list_pending_paket_acp = new List<IsiPaketACPBaru>();
        /// <summary>
        /// Raised from inside ListenerUtama. After StartKoneksi, handlers run on the listener
        /// thread, so handlers that touch WPF elements need to dispatch to the UI thread.
        /// </summary>
        public event AdaDataMasukEventHandler AdaDataMasuk;
        protected virtual void OnAdaDataMasuk(MyEventArgs e)
        {
            if (AdaDataMasuk != null)
                AdaDataMasuk(this, e);
        }
        /// <summary>
        /// Controls the inner read loop of ListenerUtama. StopKoneksi and read failures set it to
        /// false, and each new session sets it back to true.
        /// </summary>
        private bool IsJalan = true;
        /// <summary>
        /// Counts calls to CekKoneksiDenganPING between pings. It runs from 0 to 6 and is reset to
        /// 0 when a ping is sent.
        /// </summary>
        private int conx_ping = 0;
        /// <summary>
        /// Set once the first ping has gone out. From then on, each CekKoneksiDenganPING call
        /// checks whether data has arrived since that ping.
        /// </summary>
        private Boolean enablex_pingcek = false;
        /// <summary>
        /// Holds the five strings of one ACPTT message so that CekAdaACPList and HapusACPList can
        /// compare them field by field.
        /// </summary>
        private class IsiPaketACPBaru
        {
            private string email_asal;
            private string email_tujuan;
            private string tipe;
            private string deskripsi;
            private string paket;
            private int max = 0;
            public IsiPaketACPBaru(string emailasal, string emailtujuan, string tipe, string deskripsi, string paket)
            {
                this.email_asal = emailasal;
                this.email_tujuan = emailtujuan;
                this.tipe = tipe;
                this.deskripsi = deskripsi;
                this.paket = paket;
            }
            public String getEmailAsal()
            {
                return email_asal;
            }
            public string getEmailTujuan()
            {
                return email_tujuan;
            }
            public string getTipe()
            {
                return tipe;
            }
            public string getDeskripsi()
            {
                return deskripsi;
            }
            public string getPaket()
            {
                return paket;
            }
            public int getMax()
            {
                return max;
            }
            public void setMax(int max)
            {
                this.max = max;
            }
        }

        /// <summary>
        /// Only stores the address and loads settings through Setting_variabel. No connection is
        /// made until StartKoneksi or StartKoneksi_NoThread is called.
        /// </summary>
        public TCP_client_utama(string alamat_ip, int port)
        {
            this.SERVERIP = alamat_ip;
            this.SERVERPORT = port;
            Setting_variabel.bacaDATAuserx();
            EksekusiTimerPINGTT();
        }
        public void EksekusiTimerPINGTT()
        {
        }
        public void EksekusiTimerACP()
        {

        }
        /// <summary>
        /// Writes the text as given plus a newline, so the caller must supply the complete tagged
        /// message.
        /// </summary>
        public void KirimPaket(string paket)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine(paket);
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// The password and code are placed between tags as they are, with no escaping, so a value
        /// containing a tag such as &lt;/password&gt; changes how the message reads.
        /// </summary>
        public void KirimLogin(string userlogin, string passlogin, string kodeunik)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<LOGIN><username>" + userlogin + "</username><password>" + passlogin + "</password><kode>" + kodeunik + "</kode></LOGIN>");
                    streamWriter.Flush();
                    // The console copy replaces the password with asterisks. Only the line written
                    // to the socket carries it.
                    Console.WriteLine("<LOGIN><username>" + userlogin + "</username><password>****</password><kode>" + kodeunik + "</kode></LOGIN>");
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Sends one ACPTT line and then records the message in the pending list. The recording
        /// happens whether or not a writer existed or the write succeeded.
        /// </summary>
        public void kirimACPTT(String email_asal, String email_tujuan, String tipe, String deskripsi, String paket)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<ACPTT><e_asal>" + email_asal + "</e_asal><e_dest>" + email_tujuan + "</e_dest><type>" + tipe + "</type><des>" + deskripsi + "</des><paket>" + paket + "</paket></ACPTT>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            // Keeps the list free of exact duplicates: sending the same five strings twice leaves
            // one entry.
            if (!CekAdaACPList(email_asal, email_tujuan, tipe, deskripsi, paket))
            {
                list_pending_paket_acp.Add(new IsiPaketACPBaru(email_asal, email_tujuan, tipe, deskripsi, paket));
            }
            Console.WriteLine("Kirim: <ACPTT><e_asal>" + email_asal + "</e_asal><e_dest>" + email_tujuan + "</e_dest><type>" + tipe + "</type><des>" + deskripsi + "</des><paket>" + paket + "</paket></ACPTT>");
            email_asal = null;
            email_tujuan = null;
            paket = null;
            tipe = null;
            deskripsi = null;
        }
        /// <summary>
        /// Scans the whole list with no early exit. Returns true when any entry has all five
        /// strings equal to the arguments, using ordinal string Equals.
        /// </summary>
        public Boolean CekAdaACPList(String email_asal, String email_tujuan, String tipe, String deskripsi, String paket)
        {
            Boolean ketemu = false;
            for (int i = 0; i < list_pending_paket_acp.Count; i++)
            {
                if (list_pending_paket_acp[i].getEmailAsal().Equals(email_asal) &&
                    list_pending_paket_acp[i].getEmailTujuan().Equals(email_tujuan) &&
                    list_pending_paket_acp[i].getTipe().Equals(tipe) &&
                    list_pending_paket_acp[i].getDeskripsi().Equals(deskripsi) &&
                    list_pending_paket_acp[i].getPaket().Equals(paket))
                {
                    ketemu = true;
                }
            }

            return ketemu;
        }
        /// <summary>
        /// Removes entries whose five strings equal the arguments and returns true if any were
        /// removed. Because kirimACPTT never adds a duplicate, a normal call removes at most one
        /// entry.
        /// </summary>
        public Boolean HapusACPList(String email_asal, String email_tujuan, String tipe, String deskripsi, String paket)
        {
            Boolean ketemu = false;
            for (int i = 0; i < list_pending_paket_acp.Count; i++)
            {
                if (list_pending_paket_acp[i].getEmailAsal().Equals(email_asal) &&
                    list_pending_paket_acp[i].getEmailTujuan().Equals(email_tujuan) &&
                    list_pending_paket_acp[i].getTipe().Equals(tipe) &&
                    list_pending_paket_acp[i].getDeskripsi().Equals(deskripsi) &&
                    list_pending_paket_acp[i].getPaket().Equals(paket))
                {
                    list_pending_paket_acp.RemoveAt(i);
                    ketemu = true;
                }
            }

            return ketemu;
        }
        public void kirimPost(String status, String kodepesan, String idasal, String idtujuan)
        {
            // Local time from DateTime.Now, formatted below as year-month-day hour:minute:second
            // with three millisecond digits. The format uses 24-hour time.
            DateTime waktu = DateTime.Now;
            String formatWaktu = "yyyy-MM-dd HH:mm:ss.fff";
            String date = waktu.ToString(formatWaktu);
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<STARTPOST><POST>" +
                            "<ACK>" + status + "</ACK>" +
                            "<id_pesan>" + kodepesan + "</id_pesan>" +
                            "<id_asal>" + idasal + "</id_asal>" +
                            "<id_tujuan>" + idtujuan + "</id_tujuan>" +
                            "<date>" + date + "</date>" +
                            "</POST>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            date = null;
            status = null;
            kodepesan = null;
            idasal = null;
            idtujuan = null;
        }
        /// <summary>
        /// Sends a single ASK element. Unlike kirimPost, this line carries no timestamp.
        /// </summary>
        public void kirimTanya(String idasal, String idtujuan, String kodepesan)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<STARTASK><ASK>" +
                            "<id_pesan>" + kodepesan + "</id_pesan>" +
                            "<id_asal>" + idasal + "</id_asal>" +
                            "<id_tujuan>" + idtujuan + "</id_tujuan>" +
                            "</ASK>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            idasal = null;
            idtujuan = null;
            kodepesan = null;
        }
        public void kirimRequest(String idasal, String idtujuan, String status, String nama)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<FREQ>" +
                            "<id_asal>" + idasal + "</id_asal>" +
                            "<id_tujuan>" + idtujuan + "</id_tujuan>" +
                            "<status_req>" + status + "</status_req>" +
                            "<nama>" + nama + "</nama>" +
                            "</FREQ>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            idasal = null;
            idtujuan = null;
            status = null;
            nama = null;
        }
        /// <summary>
        /// Same fields as kirimRequest plus group and company codes, sent under an IFREQ tag
        /// instead of FREQ.
        /// </summary>
        public void kirimRequestComGrup(String idasal, String idtujuan, String status, String nama,String kodegrup,String kodecompany)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<IFREQ>" +
                            "<id_asal>" + idasal + "</id_asal>" +
                            "<id_tujuan>" + idtujuan + "</id_tujuan>" +
                            "<status_req>" + status + "</status_req>" +
                            "<nama>" + nama + "</nama>" +
                            "<kgrup>" + kodegrup + "</kgrup>" +
                            "<kcom>" + kodecompany + "</kcom>" +
                            "</IFREQ>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            idasal = null;
            idtujuan = null;
            status = null;
            nama = null;
            kodegrup = null;
            kodecompany = null;
        }
        public void kirimUnfriend(String idasal, String idtujuan)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<UNFREQ>" +
                            "<id_asal>" + idasal + "</id_asal>" +
                            "<id_tujuan>" + idtujuan + "</id_tujuan>" +
                            "</UNFREQ>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            idasal = null;
            idtujuan = null;
        }
        public void kirimDelChat(String idasal, String kodechat)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<DELCHAT>" +
                            "<id_asal>" + idasal + "</id_asal>" +
                            "<kode_chat>" + kodechat + "</kode_chat>" +
                            "</DELCHAT>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            idasal = null;
            kodechat = null;
        }
        /// <summary>
        /// The tag order here puts kcom before kgrup, the reverse of kirimRequestComGrup's
        /// parameter-to-tag order.
        /// </summary>
        public void kirimDelAllChat(String idasal, String tujuan, String kodecompany, String kodegrup)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<DELALLCHAT>" +
                            "<id_asal>" + idasal + "</id_asal>" +
                            "<id_tujuan>" + tujuan + "</id_tujuan>" +
                            "<kcom>" + kodecompany + "</kcom>" +
                            "<kgrup>" + kodegrup + "</kgrup>" +
                            "</DELALLCHAT>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            idasal = null;
            tujuan = null;
        }
        /// <summary>
        /// Used by CekKoneksiDenganPING. Any data the server sends afterwards counts as the reply,
        /// because ListenerUtama sets dapatKodeUnik on every non-empty chunk.
        /// </summary>
        public void kirimPING(String userid)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<PINGX>" +
                            "<id>" + userid + "</id>" +
                            "</PINGX>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            userid = null;
        }
        /// <summary>
        /// The transaction id is written first, ahead of the sender and destination ids.
        /// </summary>
        public void kirimHasilApproval(String idasal, String tujuan, string status, String transid)
        {
            if (streamWriter != null)
            {
                try
                {
                    streamWriter.WriteLine("<APROVRES>" +
                            "<transid>" + transid + "</transid>" +
                            "<id_asal>" + idasal + "</id_asal>" +
                            "<id_dest>" + tujuan + "</id_dest>" +
                            "<status>" + status + "</status>" +
                            "</APROVRES>");
                    streamWriter.Flush();
                }
                catch (Exception)
                {
                }
            }
            idasal = null;
            tujuan = null;
            status = null;
            transid = null;
        }
        /// <summary>
        /// Runs whole sessions in sequence. It connects, logs in and reads until the session ends,
        /// then calls StopKoneksi and connects again. The outer loop repeats only while the last
        /// connect succeeded, so the first failed connect makes the method return.
        /// </summary>
        private void ListenerUtama()
        {
            Boolean berhasilKonek = false;
            do
            {
                try
                {
                    // Throws when the host cannot be reached. The bare catch turns that into
                    // berhasilKonek = false, which ends the outer loop.
                    this.socketForServer = new TcpClient(this.SERVERIP, this.SERVERPORT);
                    berhasilKonek = true;
                    Console.WriteLine(">>> " + this.SERVERPORT);
                    if (this.SERVERPORT != 30000)
                    {
                        //jika sesi telah dialihkan maka kembalikan port ke semula
                        this.SERVERPORT = 30000;
                    }
                }
                catch
                {
                    Console.WriteLine("Gagal konek");
                    berhasilKonek = false;
                }
                if (berhasilKonek)
                {
                    // The reader and writer share one NetworkStream. The reader is never used for
                    // input, because data is read straight from the stream below.
                    this.networkStream = socketForServer.GetStream();
                    streamReader = new System.IO.StreamReader(this.networkStream);
                    streamWriter = new System.IO.StreamWriter(this.networkStream);

                    Console.WriteLine("WelveTo XXX Started");
                    this.IsJalan = true;
                    try
                    {
                        // Login is sent as soon as the streams exist, before any server data is
                        // read.
                        this.KirimLogin(Setting_variabel.userlogin, Setting_variabel.passlogin, Setting_variabel.kodeunik);
                        string strTerimaData = "";
                        while (IsJalan)
                        {
                            if (networkStream.CanRead)
                            {
                                // Reads in 2048-byte pieces and keeps reading while the stream
                                // reports more data available. One chunk may therefore hold
                                // several messages or part of one.
                                byte[] myReadBuffer = new byte[2048];
                                StringBuilder myCompleteMessage = new StringBuilder();
                                int numberOfBytesRead = 0;
                                do
                                {
                                    try
                                    {
                                        numberOfBytesRead = networkStream.Read(myReadBuffer, 0, myReadBuffer.Length);

                                        // ASCII decoding turns every byte above 127 into '?', so
                                        // non-ASCII text arrives altered.
                                        myCompleteMessage.AppendFormat("{0}", Encoding.ASCII.GetString(myReadBuffer, 0, numberOfBytesRead));
                                        // A read of zero bytes means the server closed the
                                        // connection. The session then ends and the outer loop
                                        // reconnects.
                                        if (numberOfBytesRead == 0)
                                        {
                                            Console.WriteLine("Koneksi putus");
                                            IsJalan = false;
                                            break;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        IsJalan = false;
                                        break;
                                    }
                                }
                                while (networkStream.DataAvailable);

                                strTerimaData = myCompleteMessage.ToString();

                            }
                            else
                            {
                                Console.WriteLine("Tidak bisa membaca data.");
                                IsJalan = false;
                                break;
                            }

                            // An empty chunk ends the inner loop. This happens when a close or
                            // error occurs before any bytes are read in this pass.
                            if (strTerimaData.Length == 0)
                            {
                                break;
                            }

                            //ketika ada report ada data masuk
                            Setting_variabel.dapatKodeUnik = true;
                            // Every non-empty chunk first sets dapatKodeUnik to true and is passed
                            // to subscribers. Only after that is it checked for redirect and
                            // ACKLOGIN, so handlers also see those control messages.
                            OnAdaDataMasuk(new MyEventArgs(strTerimaData));

                            Boolean adaPengalihan = false, adaAckLogin = false;
                            //cek pengalihan server
                            try
                            {
                                // The greedy leading part makes the last OPEN*#P= marker in the
                                // chunk the one that counts. For example, "x OPEN*#P=30012 y" sets
                                // SERVERPORT to 30012.
                                adaPengalihan = System.Text.RegularExpressions.Regex.IsMatch(strTerimaData, "[\\w\\W\\s]*OPEN[\\*]#P=([0-9]*)[\\w\\W\\s]*?");
                                if (adaPengalihan)
                                {
                                    if (streamWriter != null)
                                    {
                                        streamWriter.WriteLine("<ACKLOGIN>OK</ACKLOGIN>");
                                        streamWriter.Flush();
                                    }
                                    try
                                    {
                                        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[\\w\\W\\s]*OPEN[\\*]#P=([0-9]*)[\\w\\W\\s]*?");
                                        // After the port is set, the session ends and the outer
                                        // loop connects to the new port. If no digits follow P=,
                                        // Convert.ToInt32 gets "" and throws FormatException,
                                        // which reaches the outer catch, and the session
                                        // reconnects to the unchanged port.
                                        this.SERVERPORT = Convert.ToInt32(reg.Match(strTerimaData).Groups[1].Value);
                                        IsJalan = false;
                                        // Leaves the read loop at once, so an ACKLOGIN in the same
                                        // chunk is not handled.
                                        break;
                                    }
                                    catch (ArgumentException)
                                    {
                                    }
                                }
                            }
                            catch (ArgumentException)
                            {
                            }

                            //mendapatkan kode uniq
                            try
                            {
                                // When the server sends back "<ACKLOGIN>abc</ACKLOGIN>", the
                                // client answers with "<ACKILL>abc</ACKILL>".
                                adaAckLogin = System.Text.RegularExpressions.Regex.IsMatch(strTerimaData, "[\\w\\W\\s]*<ACKLOGIN>([\\w\\W\\s]*)</ACKLOGIN>[\\w\\W\\s]*?");
                                if (adaAckLogin)
                                {
                                    string isiAckLogin = "";
                                    try
                                    {
                                        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[\\w\\W\\s]*<ACKLOGIN>([\\w\\W\\s]*)</ACKLOGIN>[\\w\\W\\s]*?");
                                        isiAckLogin = reg.Match(strTerimaData).Groups[1].Value;
                                        if (streamWriter != null)
                                        {
                                            streamWriter.WriteLine("<ACKILL>" + isiAckLogin + "</ACKILL>");
                                            streamWriter.Flush();
                                        }
                                        isiAckLogin = null;
                                        Console.WriteLine("CONNECTED");
                                    }
                                    catch (ArgumentException)
                                    {
                                    }
                                }
                            }
                            catch (ArgumentException)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception: " + ex.StackTrace);
                    }
                    // Runs after every session, whether it ended normally, by redirect or by
                    // exception, before the outer loop tries to connect again.
                    this.StopKoneksi();
                }
            }
            while (berhasilKonek);
        }
        public void StartKoneksi()
        {
            // Returns at once. Connection, login and all reading happen on the new thread, which
            // is stored in newThread.
            newThread = new Thread(new ThreadStart(ListenerUtama));
            newThread.Start();
        }
        /// <summary>
        /// Blocks the caller until a connect attempt fails.
        /// </summary>
        public void StartKoneksi_NoThread()
        {
            this.ListenerUtama();
        }
        /// <summary>
        /// Ends the current session only. Closing the stream makes any pending Read fail, and
        /// ListenerUtama then reconnects because the previous connect succeeded.
        /// </summary>
        public void StopKoneksi()
        {
            this.IsJalan = false;
            if (networkStream != null)
                networkStream.Close();
            if (streamReader != null)
                streamReader.Close();
            if (streamWriter != null)
                streamWriter.Close();
            if (socketForServer != null)
                socketForServer.Close();

            Console.WriteLine("STOP PROTOKOL !!!");
        }

        /// <summary>
        /// Meant to be called at a steady interval. With the counter at 0, calls one to six only
        /// increment it, and the seventh resets dapatKodeUnik and sends a ping.
        /// </summary>
        public void CekKoneksiDenganPING()
        {
            if (enablex_pingcek)
            {
                // If no chunk has arrived since the ping, the session is stopped, which leads
                // ListenerUtama to reconnect. Checking is then switched off until the next ping.
                if (!Setting_variabel.dapatKodeUnik)
                {
                    Console.WriteLine("Restart karena tidak ada kode unik");
                    this.StopKoneksi();
                    this.enablex_pingcek = false;
                }
            }

            if (conx_ping < 6)
            {
                conx_ping++;
            }
            else
            {
                Setting_variabel.dapatKodeUnik = false;
                this.kirimPING(Setting_variabel.UserID);
                conx_ping = 0;
                this.enablex_pingcek = true;
            }
        }
    }
}
