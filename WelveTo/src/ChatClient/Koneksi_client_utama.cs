/*
 * Connects a chat client to an MQTT broker and turns its outgoing actions into tagged text packets
 * that are compressed and published. Those actions are chats, acknowledgements, file-share offers,
 * friend requests, approvals and ACP packets. Incoming packets are parsed back into SQLite rows,
 * open chat-window updates and events. StartKoneksi runs after construction: it connects,
 * subscribes to user, company and group topics, asks for missed packets and republishes pending
 * local chats. EventPublished receives messages and dispatches them by packet kind, and POST
 * packets it receives update the HistoryChat.Status that KirimPaketSEND first writes as 'P'. Files
 * travel through a Remoting upload service or a direct TCP socket whose port a RESP2P reply
 * announces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.Collections;
using Business_Layer;
using WelveTo;
using WelveTo.Pelengkap;
using ChatClient.Model;
using System.Windows;
using SQLite;
using static ChatClient.Database_Total;
namespace ChatClient
{
    /// <summary>
    /// One instance owns one MQTT client. The SQLite connection field is static, so all instances
    /// share whichever connection the latest constructor opened. Most publish helpers swallow every
    /// exception, so a failed send is invisible to callers. The only trace of an unsent chat is a
    /// HistoryChat row still at Status 'P'.
    /// </summary>
    public class Koneksi_client_utama
    {
        /// <summary>
        /// Created in the constructor. All publishes and subscriptions go through it, and its
        /// receive and publish-complete callbacks are wired to EventPublished and EventTerPublish.
        /// </summary>
        uPLibrary.Networking.M2Mqtt.MqttClient clientSub = null; 
        /// <summary>
        /// Set by StartKoneksi and read only in the receive log. Routing and filtering elsewhere
        /// use Setting_variabel.UserID instead.
        /// </summary>
        private string USERID;
        /// <summary>
        /// Static and replaced by each constructor. Only the two EksekusiCommandSQLite helpers use
        /// it; the query methods open their own short-lived connections to the same dbPath.
        /// </summary>
        private static SQLiteConnection koneksi_sqlite = null;

        /// <summary>
        /// Remoting server channel that KonekFTPp2p registers so the upload service can call back
        /// into this process. It is unregistered again on each failure path of that setup.
        /// </summary>
        private TcpChannel channel;
        /// <summary>
        /// Remoting proxy for the upload service. It stays null until KonekFTPp2p assigns it, and
        /// KirimPaketIMGP2P treats null as the cue to connect.
        /// </summary>
        Business_Layer.IFTPServer Server = null;
        /// <summary>
        /// Only builds objects and wires handlers; nothing touches the network until StartKoneksi.
        /// Handlers are attached before the first connect, so no callback from it is missed.
        /// alamatip is handed to the M2Mqtt client as the broker host.
        /// </summary>
        public Koneksi_client_utama(string alamatip)
        {
            koneksi_sqlite = new SQLiteConnection(Setting_variabel.dbPath, false);
            clientSub = new uPLibrary.Networking.M2Mqtt.MqttClient(alamatip);
            clientSub.MqttMsgPublishReceived += EventPublished;
            clientSub.MqttMsgPublished += EventTerPublish;
            // A dropped broker link is reported only as AdaKoneksiPutus with IsPutus true; no
            // reconnect is attempted here.
            clientSub.ConnectionClosed += (s, e) =>
            {
                Console.WriteLine("KONEKSI PUTUSSSSS !!!!");
                KoneksiPutusArgs i = new KoneksiPutusArgs();
                i.IsPutus = true;
                OnKoneksiPutus(i);
            };
        }

        /// <summary>
        /// An empty userid skips connecting and raises the sign-out event instead. A null userid
        /// throws inside the try and ends in the generic catch, where it is reported as a failed
        /// connect. All four catch blocks behave the same way: they log the message and raise
        /// AdaKoneksiGagalKonek with IsGagal true.
        /// </summary>
        public void StartKoneksi(string userid,string namaid)
        {
            this.USERID = userid;
            try
            {
                if (userid.Equals("") == false)
                {
                    // If Connect throws, none of the steps below run, so no subscriptions or
                    // resend requests exist until StartKoneksi is called again.
                    clientSub.Connect(userid,namaid);
                    Console.WriteLine("* Client connected");
                    KoneksiGagalKonekArgs i = new KoneksiGagalKonekArgs();
                    i.IsGagal = false;
                    // Success is reported before subscribing. If a later step throws, the catch
                    // then raises the same event with IsGagal true, so one call can report both
                    // outcomes.
                    OnKoneksiGagalKonek(i);
                    // Subscriptions are made before the requests below are published, so the
                    // topics already exist when those requests go out. SetLangganan reads
                    // Setting_variabel.UserID, not the userid argument.
                    SetLangganan();

                    // KIRIM REQUEST PAKET YANG BELOM TERKIRIM
                    KirimPaketREQUNSENT(userid);

                    //kirim request chat grup yg belum terkirim
                    RequestPaketDariGrup();

                    //Kirim request chat tc yang belom terkirim
                    RequestPaketDariTC();

                    // Republishes HistoryChat rows whose Status is 'P', empty or null. These are
                    // chats KirimPaketSEND stored but that no POST acknowledgement has yet marked.
                    AmbilChatBelumTerkirim();
                }
                else
                {
                    //LANGSUNG KLUAR
                    AdaPaketSIGNOUTArgs i = new AdaPaketSIGNOUTArgs();
                    i.IsSignout = true;
                    OnAdaPaketSIGNOUT(i);
                }
            }
            catch (uPLibrary.Networking.M2Mqtt.Exceptions.MqttConnectionException x)
            {
                Console.WriteLine(x.Message);
                KoneksiGagalKonekArgs i = new KoneksiGagalKonekArgs();
                i.IsGagal = true;
                OnKoneksiGagalKonek(i);
            }
            catch (uPLibrary.Networking.M2Mqtt.Exceptions.MqttCommunicationException x)
            {
                Console.WriteLine(x.Message);
                KoneksiGagalKonekArgs i = new KoneksiGagalKonekArgs();
                i.IsGagal = true;
                OnKoneksiGagalKonek(i);
            }
            catch (uPLibrary.Networking.M2Mqtt.Exceptions.MqttTimeoutException x)
            {
                Console.WriteLine(x.Message);
                KoneksiGagalKonekArgs i = new KoneksiGagalKonekArgs();
                i.IsGagal = true;
                OnKoneksiGagalKonek(i);
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message);
                KoneksiGagalKonekArgs i = new KoneksiGagalKonekArgs();
                i.IsGagal = true;
                OnKoneksiGagalKonek(i);
            }
        }

        /// <summary>
        /// Disconnects only when the client reports a live connection. Every exception from
        /// Disconnect is swallowed, so the caller cannot tell whether the disconnect happened.
        /// </summary>
        public void StopKoneksi()
        {
            try
            {
                if (clientSub != null)
                {
                    if (clientSub.IsConnected)
                        clientSub.Disconnect();
                }
            }
            catch (uPLibrary.Networking.M2Mqtt.Exceptions.MqttConnectionException)
            {
            }
            catch (uPLibrary.Networking.M2Mqtt.Exceptions.MqttClientException)
            {
            }
            catch (uPLibrary.Networking.M2Mqtt.Exceptions.MqttCommunicationException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs raw SQL with no parameters on the shared static connection. On error it logs the
        /// message, stack trace and query text, then returns normally, so callers get no failure
        /// signal.
        /// </summary>
        public void EksekusiCommandSQLite(string query)
        {
            try
            {
                koneksi_sqlite.Execute(query);
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message + " " + x.StackTrace + " " + x.Source);
                Console.WriteLine(query);
            }
        }
        /// <summary>
        /// Like EksekusiCommandSQLite, but sqlite-net binds args to the ? placeholders in order, so
        /// values containing quotes need no escaping. All inserts and updates in this class go
        /// through this method.
        /// </summary>
        private void EksekusiCommandSQLiteParam(string query, params object[] args)
        {
            try
            {
                koneksi_sqlite.Execute(query, args);
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message + " " + x.StackTrace + " " + x.Source);
                Console.WriteLine(query);
            }
        }
        /// <summary>
        /// Subscribes a single topic at QoS 1 (at least once), so the broker may deliver a packet
        /// more than once. The insert-if-not-exists statements in EventPublished keep such repeats
        /// out of HistoryChat. Errors are swallowed.
        /// </summary>
        public void TambahSubscription(string topik)
        {
            try
            {
                clientSub.Subscribe(new[] { topik }, new[] { uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
                Console.WriteLine("** Subscribe ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }

        private void SetLangganan()
        {

            // The user's own topic. Each company and group topic below uses the same _RZ suffix on
            // its code.
            TambahSubscription(Setting_variabel.UserID + "_RZ");


            // Opens a separate connection instead of the static one. If the query throws, using
            // disposes the connection and the exception leaves SetLangganan and ends in
            // StartKoneksi's catch.
            using (var l_dbConnect = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                //kodecompany di publicaccount
                List<PublicAccountCustService> list = l_dbConnect.Query<PublicAccountCustService>("select KodeCompany from PublicAccountCustService");
                // One subscription per company code. A failing subscribe is logged and the loop
                // continues; a duplicate code simply subscribes the same topic again.
                foreach (PublicAccountCustService item in list)
                {
                    try
                    {
                        TambahSubscription(item.KodeCompany + "_RZ");
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine(x.Message + " " + x.StackTrace);
                    }
                }
                l_dbConnect.Close();
            }

            using (var l_dbConnect = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                // Same pattern for groups, so group packets arrive through KodeGrup_RZ topics.
                List<MasterGrup> list = l_dbConnect.Query<MasterGrup>("select KodeGrup from MasterGrup");
                foreach (MasterGrup item in list)
                {
                    try
                    {
                        TambahSubscription(item.KodeGrup + "_RZ");
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine(x.Message + " " + x.StackTrace);
                    }
                }
                l_dbConnect.Close();
            }

        }
        /// <summary>
        /// Sends one missed-packet request per MasterGrup row. The SQL returns each group with the
        /// greatest createdatetext stored for it, or '' when the group has no rows. CreateDateText
        /// is written as yyyy-MM-dd HH:mm:ss.fff, so the text maximum is also the latest time.
        /// </summary>
        public void RequestPaketDariGrup()
        {
            using (var l_dbConnect = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                List<IsiRequestPaketGrup> list = l_dbConnect.Query<IsiRequestPaketGrup>("select m.kodegrup as KodeGrup,case when (select max(createdatetext) from historychat where kodegrup=m.kodegrup) is null then '' else (select max(createdatetext) from historychat where kodegrup=m.kodegrup) end as Tgl from mastergrup m ");

                foreach (IsiRequestPaketGrup item in list)
                {
                    try
                    {

                        string tgl = item.Tgl;
                        // A group with no local history falls back to the login time. For example,
                        // group G1 with no HistoryChat rows is requested with Tgl = TGL_LOGIN.
                        if (tgl.Equals(""))
                        {
                            tgl = Setting_variabel.TGL_LOGIN;
                        }
                        string kodegrup = item.KodeGrup;

                        // The user id, group code and date must all be non-empty. The request is
                        // published on the bare user id, without the _RZ suffix that SetLangganan
                        // subscribes with.
                        if (Setting_variabel.UserID.Equals("") == false && kodegrup.Equals("") == false && tgl.Equals("") == false)
                        {
                            KirimPaketREQUNSENTGRUP(Setting_variabel.UserID??"", kodegrup, tgl);
                            System.Console.WriteLine(">>>TGL:" + tgl);
                            System.Console.WriteLine(">>>KODEGRUP:" + kodegrup);
                        }
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine(x.Message + " " + x.StackTrace);
                    }
                }


                l_dbConnect.Close();
            }
        }
        //request paket tc
        public void RequestPaketDariTC()
        {
            using (var l_dbConnect = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                // The inner query maps each HistoryChat row with a non-empty company code to a
                // conversation partner. For non-group rows, the partner is DestinationID when
                // SourceID is the user or ends with the user id ('%' || ?). It is SourceID when
                // DestinationID ends with the user id. Otherwise the side equal to the company
                // code picks the other side, with a fixed literal as the last fallback. Group rows
                // use KodeGrup. Results are grouped by partner and company.
                List<IsiRequestPaketTC> list = l_dbConnect.Query<IsiRequestPaketTC>(
                    "select *,case when (select max(createdatetext) from historychat where kodecompany=a.KodeCompanyX) is null then '' else (select max(createdatetext) from historychat where kodecompany=a.KodeCompanyX) end as Tgl from "+
                    "(select case when h.KodeGrup is NULL or h.KodeGrup='' then (case when h.SourceID=? or h.SourceID like '%' || ? then h.DestinationID  else (case when h.DestinationID like '%' || ? then h.SourceID else (case when h.SourceID=h.KodeCompany then h.DestinationID when h.DestinationID=h.KodeCompany then h.SourceID else 'hahah' end) end) end) else h.KodeGrup end as UserID, (case when h.KodeCompany is NULL then '' else h.KodeCompany end) as KodeCompanyX  from HistoryChat h  where kodeCompanyX!='' order by  h.CreateDateText  asc ) as a "+
                    " group by a.UserID,a.KodeCompanyX",
                    Setting_variabel.UserID, Setting_variabel.UserID, Setting_variabel.UserID);
                foreach (IsiRequestPaketTC item in list)
                {
                    try
                    {

                        string tgl = item.Tgl;
                        // Tgl comes from the company's latest createdatetext regardless of
                        // partner, so every partner under one company is requested from the same
                        // date. With no history it falls back to the login time.
                        if (tgl.Equals(""))
                        {
                            tgl = Setting_variabel.TGL_LOGIN;
                        }
                        string userid = item.UserID;
                        string kodecomp = item.KodeCompanyX;
                        string myid = "";
                        // Example: a row with SourceID "C1_split_u1", DestinationID "C1" and
                        // KodeCompany "C1" for user "u1" gives UserID "C1". That equals the
                        // company code, so myid becomes "C1_split_u1"; for any other partner myid
                        // is just the company code.
                        if (userid.Equals(kodecomp))
                        {
                            myid = kodecomp + "_split_" +Setting_variabel.UserID;
                        }
                        else
                        {
                            myid = kodecomp;
                        }

                        // All of these must be non-empty. The partner id is used as the topic,
                        // without the _RZ suffix.
                        if (Setting_variabel.UserID.Equals("") == false && kodecomp.Equals("") == false && myid.Equals("") == false && tgl.Equals("") == false)
                        {
                            KirimPaketREQUNSENTTC(userid, kodecomp, myid, tgl);

                            
                            System.Console.WriteLine(">>>KIRIM TC DURUNG TERIMA");
                            System.Console.WriteLine(">>>TGL:" + tgl);
                            System.Console.WriteLine(">>>KODECOMPANY:" + kodecomp+ "\n");
                            System.Console.WriteLine(">>>USRTUJUAN:" + userid + "\n");
                            System.Console.WriteLine(">>>ID SENDIRI:" + myid + "\n");
                        }
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine(x.Message + " " + x.StackTrace);
                    }
                }


                l_dbConnect.Close();
            }
        }

        /// <summary>
        /// Rebuilds a SEND packet for each pending row and publishes it to SourceID_RZ. The date
        /// field carries the resend time rather than the row's CreateDateText, and kode_img is sent
        /// empty. Nothing here changes the row's status; only an incoming POST does, so the row is
        /// resent on each start until acknowledged.
        /// </summary>
        public void AmbilChatBelumTerkirim()
        {
            using (var l_dbConnect = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                List<IsiChatBelumTerkirim> list = l_dbConnect.Query<IsiChatBelumTerkirim>("select KodeChat,SourceID,DestinationID,Pesan,CreateDateText,KodeCompany,KodeGrup,Nama from HistoryChat where (Status='P' or Status='' or Status is null)");
                foreach (IsiChatBelumTerkirim item in list)
                {
                    try
                    {
                        DateTime logtime = DateTime.Now;
                        string formatx = "yyyy-MM-dd HH:mm:ss.fff";
                        string waktuskrg = logtime.ToString(formatx);

                        string kodeimg = "";
                        // The field order must match regex_send_nama in EventPublished. The packet
                        // ends in </nama></SEND>, which is how the receiver recognises the form
                        // that carries a sender name.
                        String pesan = "<STARTSEND>"+
                        "<SEND>"+
                        "<pjg_paket></pjg_paket>"+
                        "<id_asal>" + item.SourceID + "</id_asal>" +
                        "<id_tujuan>" + item.DestinationID + "</id_tujuan>" +
                        "<id_pesan>" + item.KodeChat + "</id_pesan>" +
                        "<pesan>" + item.Pesan + "</pesan>" +
                        "<date>" + waktuskrg + "</date>" +
                        "<kode_img>" + kodeimg + "</kode_img>" +
                        "<com>" + item.KodeCompany + "</com>" +
                        "<grup>" + item.KodeGrup + "</grup>" +
                        "<nama>" + item.Nama + "</nama>" +
                        "</SEND>";
                        // The compressed text is what goes on the wire, and EventPublished
                        // decompresses before parsing, so both sides rely on CompressString.
                        pesan = CompressString.Compress(pesan);
                        string topik = item.SourceID + "_RZ";
                        // This inner catch swallows publish failures, so the outer catch only sees
                        // errors from building or compressing the packet.
                        try
                        {
                            // QoS 1 and retain false, so the broker keeps no copy for clients that
                            // subscribe later.
                            clientSub.Publish(topik, Encoding.UTF8.GetBytes(pesan), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                            Console.WriteLine("*** Publish ke: " + topik);
                        }
                        catch (System.InvalidCastException)
                        {
                        }
                        catch (Exception)
                        {
                        }
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine(x.Message + " " + x.StackTrace);
                    }
                }


                l_dbConnect.Close();
            }
        }
        /// <summary>
        /// Publishes every HistoryChat row tied to one image code, whatever its status, and
        /// includes kodeimg so the receiver can build the image URL. Both image senders call this
        /// after the image data itself has been sent.
        /// </summary>
        public void AmbilChatBelumTerkirimIMG(String kodeimg)
        {
            using (var l_dbConnect = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                List<IsiChatBelumTerkirim> list = l_dbConnect.Query<IsiChatBelumTerkirim>("select KodeChat,SourceID,DestinationID,Pesan,CreateDateText,KodeCompany,KodeGrup,Nama from HistoryChat where KodeIMG=?", kodeimg);
                foreach (IsiChatBelumTerkirim item in list)
                {
                    try
                    {
                        DateTime logtime = DateTime.Now;
                        string formatx = "yyyy-MM-dd HH:mm:ss.fff";
                        string waktuskrg = logtime.ToString(formatx);

                        String pesan = "<STARTSEND>" +
                        "<SEND>" +
                        "<pjg_paket></pjg_paket>" +
                        "<id_asal>" + item.SourceID + "</id_asal>" +
                        "<id_tujuan>" + item.DestinationID + "</id_tujuan>" +
                        "<id_pesan>" + item.KodeChat + "</id_pesan>" +
                        "<pesan>" + item.Pesan + "</pesan>" +
                        "<date>" + waktuskrg + "</date>" +
                        "<kode_img>" + kodeimg + "</kode_img>" +
                        "<com>" + item.KodeCompany + "</com>" +
                        "<grup>" + item.KodeGrup + "</grup>" +
                        "<nama>" + item.Nama + "</nama>" +
                        "</SEND>";
                        pesan = CompressString.Compress(pesan);
                        string topik = item.SourceID + "_RZ";
                        try
                        {
                            clientSub.Publish(topik, Encoding.UTF8.GetBytes(pesan), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                            Console.WriteLine("*** Publish ke: " + topik);
                        }
                        catch (System.InvalidCastException)
                        {
                        }
                        catch (Exception)
                        {
                        }
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine(x.Message + " " + x.StackTrace);
                    }
                }


                l_dbConnect.Close();
            }
        }

        #region file sharing


        /// <summary>
        /// Sets up the Remoting link to the upload service and returns whether it succeeded. A
        /// local server channel is registered because the service raises PostedData and Update
        /// events back into this process. Each failure path unregisters that channel and shows a
        /// message box.
        /// </summary>
        bool KonekFTPp2p()
        {
            bool rs = true;
            //Set up channel
            System.Runtime.Remoting.Channels.SoapServerFormatterSinkProvider soapProvider = new System.Runtime.Remoting.Channels.SoapServerFormatterSinkProvider();
            System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider binaryProvider = new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
            //channel ini hanya menerima callback Server_PostData(string, byte[]) dan Server_Update(string): Low cukup
            soapProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
            binaryProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
            // Chaining the two formatter sinks lets the channel accept both SOAP and binary
            // formatted calls.
            soapProvider.Next = binaryProvider;

            System.Collections.IDictionary props = new System.Collections.Hashtable();
            // Port "0" lets the runtime choose any free port instead of a fixed one.
            props["port"] = "0";
            // With RemoteOnly, remote callers receive generic error details while local callers
            // see full ones.
            System.Runtime.Remoting.RemotingConfiguration.CustomErrorsMode = System.Runtime.Remoting.CustomErrorsModes.RemoteOnly;
            channel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(props, null, soapProvider);
            // Each failure path below unregisters this channel, so a later call can register it
            // again.
            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel, false);


            try
            {
                // Activator.GetObject only builds a proxy for the tcp URL on port 18081 and does
                // not contact the server. An unreachable server therefore usually shows up as an
                // exception in the else branch, not as null here.
                this.Server = (Business_Layer.IFTPServer)Activator.GetObject(typeof(Business_Layer.IFTPServer),
                        String.Format("tcp://{0}:{1}/FTPServerAPP/ftpserver.svr", Setting_variabel.SERVER_TT_IP, "18081"));

            }
            catch (Exception ex)
            {
                rs = false;
                Business_Layer.EventLogger.Logger(ex, "Client - GetConnection");
            }

            //Check for successful connection
            if (Server == null)
            {
                rs = false;
                System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(channel);
                System.Windows.MessageBox.Show("Cannot Connect to the Server", "FTP File Sharing");
                return rs;
            }
            else
            {
                try
                {
                    // Subscribing to a remote event sends the delegate to the server, which then
                    // calls back through the local channel registered above.
                    PostedData PData = new PostedData();
                    PData.RefreshList += new EventHandler(handler_RefreshList);
                    Server.PostedData += new PostedDataHandler(PData.Server_PostData);
                    Server.Update += new UpdateHandler(PData.Server_Update);

                    // Registers this machine's address with the service. Any exception from this
                    // call or the event hookup sets rs to false and unregisters the channel.
                    Server.Connect(MachineInfo.GetJustIP());


                }
                catch (Exception ex)
                {
                    rs = false;
                    System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(channel);
                    System.Windows.MessageBox.Show(ex.Message, "FTP File Sharing");
                }
            }

            return rs;
        }

        void handler_RefreshList(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Drains the shared image queue through the upload service, head first. Each image is
        /// uploaded as KodeIMG.jpg, its chat rows are published through AmbilChatBelumTerkirimIMG,
        /// and then it is removed. A failure at any step leaves the head queued and stops the loop.
        /// There is no await, so the whole loop runs on the caller's thread.
        /// </summary>
        public async void KirimPaketIMGP2P()
        {
            //satu pengiriman pada satu waktu: RemoveAt(0) hanya membuang gambar yang sudah diupload
            lock (Setting_variabel.list_antrian_gambar)
            {
                // Connects lazily on first use. If that fails and Server stays null, Upload throws
                // and the catch ends the loop with the queue unchanged.
                if (this.Server == null)
                {
                    KonekFTPp2p();
                }
                while (Setting_variabel.list_antrian_gambar.Count > 0)
                {
                    try
                    {
                        List<UploadData> upload = new List<UploadData>();
                        System.Console.WriteLine("Kirim gambar p2p");
                    
                        UploadData data = new UploadData();
                        // The upload name is the image code plus .jpg. The receiving side builds
                        // the same KodeIMG.jpg name into the image URL.
                        data.Filename = Setting_variabel.list_antrian_gambar[0].getKodeIMG() + ".jpg";
                        data.File = Setting_variabel.list_antrian_gambar[0].getBufferTotalByte();
                        upload.Add(data);
                        System.Console.WriteLine("IP:" + MachineInfo.GetJustIP());
                        // The chat rows are published only after Upload returns, so the message
                        // naming the image goes out after the image data.
                        this.Server.Upload(MachineInfo.GetJustIP(), upload);

                        AmbilChatBelumTerkirimIMG(Setting_variabel.list_antrian_gambar[0].getKodeIMG());
                        Setting_variabel.list_antrian_gambar.RemoveAt(0);
                    }
                    catch (Exception x)
                    {
                        // The image stays queued for the next send; the loop ends here.
                        System.Console.WriteLine(x.Message + " " + x.StackTrace);
                        break;
                    }


                
                }
            }

        }
        /// <summary>
        /// Sends the image's packet pieces over MQTT to the SERVER_ONLY topic instead of the upload
        /// service. Unlike KirimPaketIMGP2P it takes no lock and ignores publish failures. Each
        /// image is removed after one pass, whether or not its pieces arrived.
        /// </summary>
        public async void KirimPaketIMG()
        {
            while (Setting_variabel.list_antrian_gambar.Count > 0)
            {
                System.Console.WriteLine("Kirim gambar - masukkan ke antrian");
                // Each array element is published as its own message, in array order.
                string[] paket = Setting_variabel.list_antrian_gambar[0].getPaketBuffer();
                string topik = "SERVER_ONLY";
                for (int k = 0; k < paket.Length; k++)
                {
                    try
                    {
                        // A piece that fails to compress is replaced by an empty string and still
                        // published, so the number of messages still equals paket.Length.
                        paket[k] = CompressString.Compress(paket[k]);
                    }
                    catch (Exception)
                    {
                        paket[k] = "";
                    }
                    try
                    {
                        clientSub.Publish(topik, Encoding.UTF8.GetBytes(paket[k]), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                        Console.WriteLine("*** Publish ke: " + topik);
                    }
                    catch (System.InvalidCastException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                }
                paket = null;

                // Chat rows follow the pieces, then the head is removed, and the next iteration
                // reads the new head at index 0.
                AmbilChatBelumTerkirimIMG(Setting_variabel.list_antrian_gambar[0].getKodeIMG());
                Setting_variabel.list_antrian_gambar.RemoveAt(0);

            }

       }

    /// <summary>
    /// Publishes paket unchanged: no compression, no _RZ suffix, QoS 1, not retained.
    /// </summary>
    public void KirimPaket(string topik, string paket)
        {
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paket), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores an outgoing chat, notifies the UI, then publishes it. The insert writes Status
        /// 'P' and IsRead 1, and is skipped when KodeChat already exists, so a second call with the
        /// same kodepesan keeps the first row. If the publish fails silently, the 'P' row remains
        /// and the next StartKoneksi resends it.
        /// </summary>
        public void KirimPaketSEND(string topik, string userid, string tujuanid, string pesan, string kodepesan,string kodeimg,string kodecomp,string kodegrup,string nama)
        {
            // The topic argument is a user, company or group id; the suffix matches what
            // SetLangganan subscribes.
            topik = topik + "_RZ";
            DateTime logtime = DateTime.Now;
            string formatx = "yyyy-MM-dd HH:mm:ss.fff";
            // CreateDateText uses this sortable fixed format, which the max(createdatetext)
            // queries rely on. The other time columns use the culture-dependent
            // DateTime.ToString().
            string waktuskrg = logtime.ToString(formatx);

            EksekusiCommandSQLiteParam("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeCompany,KodeGrup,IsRead,Nama) select * from (select ?,?,?,?,'P',?,?,?,?,?,?,?,1,?) as tmp  " +
                                "where not exists (select * from HistoryChat where KodeChat=? ) ",
                                kodepesan, userid, tujuanid, pesan, logtime.ToString(), logtime.ToString(), logtime.ToString(), kodeimg, waktuskrg, kodecomp, kodegrup, nama, kodepesan);

            // The event fires before publishing, so the UI shows the message even when the publish
            // fails. Here UserID is the destination, whereas for incoming chats it is the sender.
            AdaUpdateChatBaruArgs isi = new AdaUpdateChatBaruArgs();
            isi.KodeChat = kodepesan;
            isi.UserID = tujuanid;
            isi.SourceID = userid;
            isi.DestinationID = tujuanid;
            isi.Nama = nama;
            isi.Pesan = pesan;
            isi.Status = "P";
            isi.DeliveredTime = logtime;
            isi.ReadTime = logtime;
            isi.CreateDate = logtime;
            isi.KodeCompany = kodecomp;
            isi.KodeGrup = kodegrup;
            OnAdaUpdateChatBaru(isi);

            String paketx = "<STARTSEND>"+
            "<SEND>"+
            "<pjg_paket></pjg_paket>"+
            "<id_asal>" + userid + "</id_asal>" +
            "<id_tujuan>" + tujuanid + "</id_tujuan>" +
            "<id_pesan>" + kodepesan + "</id_pesan>" +
            "<pesan>" + pesan + "</pesan>" +
            "<date>" + waktuskrg + "</date>" +
             "<kode_img>" + kodeimg + "</kode_img>" +
            "<com>" + kodecomp + "</com>" +
            "<grup>" + kodegrup + "</grup>" +
            "<nama>" + nama + "</nama>" +
            "</SEND>";
            // The parser on the other side needs the fields exactly in this order and ending in
            // </nama></SEND>.
            paketx = CompressString.Compress(paketx);
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Asks for packets still undelivered to this id. The topic is the bare id without _RZ, and
        /// the same id is the payload.
        /// </summary>
        public void KirimPaketREQUNSENT(string topik)
        {
            string paketx = "<STARTREQUNSENT>" +
            "<REQUNSENT>" + topik + "</REQUNSENT>";
            // Compressed like every other helper except KirimPaket.
            paketx = CompressString.Compress(paketx);
            try
            {
                Boolean retain=false;
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, retain);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Group variant of the missed-packet request. The payload carries the group code and the
        /// date from which packets are wanted; RequestPaketDariGrup passes the latest stored chat
        /// time or the login time.
        /// </summary>
        public void KirimPaketREQUNSENTGRUP(string topik, string kodegrup, string tgl)
        {
            string paketx = "<STARTREQUNSENTG>" +
            "<REQUNSENTG>"+topik+"<grup>"+kodegrup+"</grup><tgl>" + tgl + "</tgl></REQUNSENTG>";
            paketx = CompressString.Compress(paketx);
            try
            {
                Boolean retain = false;
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, retain);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Company variant of the request. des carries the requester's own id, which
        /// RequestPaketDariTC builds as company_split_user or the bare company code; tgl is the
        /// company's latest stored chat time.
        /// </summary>
        public void KirimPaketREQUNSENTTC(string topik, string kodecomp, string idsendiri, string tgl)
        {
            string paketx = "<STARTREQUNSENTTC>" +
            "<REQUNSENTTC>"+topik+"<com>"+kodecomp+"</com><des>"+idsendiri+"</des><tgl>" + tgl + "</tgl></REQUNSENTTC>";
            paketx = CompressString.Compress(paketx);
            try
            {
                Boolean retain = false;
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, retain);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acknowledgement packet. The receiving EventPublished copies ACK into HistoryChat.Status
        /// for the row named by id_pesan and into any open window. EventPublished itself sends "D"
        /// for each incoming chat it stores.
        /// </summary>
        public void KirimPaketPOST(string topik, string status, string kodepesan, string idasalchat, string idpenerimachat,string kodecom,string kodegrup)
        {
            topik = topik + "_RZ";
            DateTime logtime = DateTime.Now;
            string formatx = "yyyy-MM-dd HH:mm:ss.fff";
            string waktuskrg = logtime.ToString(formatx);
            String paketx = "<STARTPOST>"+
            "<POST>" +
            "<ACK>" + status + "</ACK>" +
            "<id_pesan>" + kodepesan + "</id_pesan>" +
            "<id_asal>" + idasalchat + "</id_asal>" +
            "<id_tujuan>" + idpenerimachat + "</id_tujuan>" +
            "<date>" + waktuskrg + "</date>" +
            "<com>" + kodecom + "</com>" +
            "<grup>" + kodegrup + "</grup>" +
            "</POST>";
            // The field order must stay ACK, id_pesan, id_asal, id_tujuan, date, com, grup,
            // because regex_post captures the groups in that order.
            paketx = CompressString.Compress(paketx);
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Remote-control request carrying only the sender and target ids.
        /// </summary>
        public void KirimPaketREQREMOTE(string topik, string userid,string tujuanid)
        {
            topik = topik + "_RZ";
            String paketx = "<STARTREQREMOTE>" +
            "<REQREMOTE>" +
            "<id_asal>" + userid + "</id_asal>" +
            "<id_tujuan>" + tujuanid + "</id_tujuan>" +
            "</REQREMOTE>";
            paketx = CompressString.Compress(paketx);
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reply to a remote-control request. act and port are filled in and the address field is
        /// sent empty.
        /// </summary>
        public void KirimPaketRESREMOTE(string topik, string userid, string tujuanid, string act, string port)
        {
            topik = topik + "_RZ";
            String paketx = "<STARTRESREMOTE>" +
            "<RESREMOTE>" +
            "<id_asal>" + userid + "</id_asal>" +
            "<id_tujuan>" + tujuanid + "</id_tujuan>" +
            "<act>" + act + "</act>" +
            "<alamat_ip></alamat_ip>" +
            "<port>" + port + "</port>" +
            "</RESREMOTE>";
            paketx = CompressString.Compress(paketx);
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// File-share offer. tipe is written bare between &lt;REQP2P&gt; and &lt;id_asal&gt;, and
        /// the receiver reads that exact span as the share kind, comparing it with _DIRECT and
        /// _INDIRECT. kode identifies the transfer; it later keys list_antrian_P2P and
        /// HistoryChat.KodeFILE.
        /// </summary>
        public void KirimPaketREQP2P(string topik, string userid, string tujuanid,string kode,string tipe,string kodecom,string kodegrup)
        {
            topik = topik + "_RZ";
            String paketx = "<STARTREQP2P>" +
            "<REQP2P>" +tipe+
            "<id_asal>" + userid + "</id_asal>" +
            "<id_tujuan>" + tujuanid + "</id_tujuan>" +
            "<kode>" + kode + "</kode>" +
            "<com>" + kodecom + "</com>" +
            "<grup>" + kodegrup + "</grup>" +
            "</REQP2P>";
            paketx = CompressString.Compress(paketx);
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reply to a file-share offer. The receiver's regex requires &lt;com&gt; directly after
        /// &lt;/port&gt;, so the field order must not change. act "1" makes the offerer start
        /// sending the queued file whose Kode equals kode. The parameter order differs from the
        /// packet order: kode, act and port come before the ids.
        /// </summary>
        public void KirimPaketRESP2P(string topik, string kode, string act, string port, string userid, string tujuanid,string tipe,string kodecom,string kodegrup)
        {
            topik = topik + "_RZ";
            String paketx = "<STARTRESP2P>" +
            "<RESP2P>"+tipe+
            "<id_asal>" + userid + "</id_asal>" +
            "<id_tujuan>" + tujuanid + "</id_tujuan>" +
            "<kode>" + kode + "</kode>" +
            "<act>" + act + "</act>" +
            "<alamat_ip></alamat_ip>" +
            "<port>" + port + "</port>" +
            "<com>"+kodecom+"</com>" +
            "<grup>" + kodegrup + "</grup>" +
            "</RESP2P>";
            paketx = CompressString.Compress(paketx);
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        #endregion
        /// <summary>
        /// Friend-request packet with no start marker; the receiver checks the whole message for
        /// &lt;FREQ&gt;. The local event is raised only if Publish did not throw. It carries
        /// idtujuan in UserIDTujuanBuatRefreshAja, which incoming FREQ packets set to null.
        /// </summary>
        public void KirimPaketFREQ(string topik, string idasal,string idtujuan, string status, string nama)
        {
            topik = topik + "_RZ";
            String paketx = "<FREQ>" +          
            "<id_asal>" + idasal + "</id_asal>" +
            "<id_tujuan>" + idtujuan + "</id_tujuan>" +
            "<status_req>"+status+"</status_req>"+
            "<nama>" + nama + "</nama>" +
            "</FREQ>";
            paketx = CompressString.Compress(paketx);
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paketx), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
                AdaUpdateFriendRequestArgs i = new AdaUpdateFriendRequestArgs();
                i.UserID = idasal;
                i.Nama = nama;
                i.UserIDTujuanBuatRefreshAja = idtujuan;
                i.StatusRequest = status;
                
                OnAdaUpdateFriendRequest(i);
                
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Publishes one ACPTT packet per recipient to id_tujuan_RZ and sleeps 100 ms after each.
        /// This blocks the caller for at least 100 ms per recipient; for example, 5 recipients take
        /// at least half a second. The receiver's regex requires &lt;/type&gt;&lt;des&gt; and
        /// &lt;/des&gt;&lt;paket&gt; to be adjacent, as built here.
        /// </summary>
        public void KirimPaketACPTT(string kode,string id_asal, List<string> list_id_tujuan, string app_tujuan,string tipe,string deskripsi, string paketx)
        {
            foreach(string id_tujuan in list_id_tujuan)
            {
                string topik = id_tujuan + "_RZ";
                String paket = "<ACPTT>"+
                "<kode>"+kode+"</kode>"+
                "<id_asal>" + id_asal + "</id_asal>" +
                "<id_tujuan>" + id_tujuan + "</id_tujuan>" +
                "<app_tujuan>" + app_tujuan + "</app_tujuan>" +
                "<type>" + tipe + "</type>" +
                "<des>" + deskripsi + "</des>" +
                "<paket>" + paketx + "</paket>" +
                "<date></date>" +
                "</ACPTT>";
                // Logs the uncompressed packet before compression.
                System.Console.WriteLine(paket);
                paket = CompressString.Compress(paket);
                try
                {
                    clientSub.Publish(topik, Encoding.UTF8.GetBytes(paket), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                    Console.WriteLine("*** Publish ke: " + topik);
                }
                catch (System.InvalidCastException)
                {
                }
                catch (Exception)
                {
                }
                Thread.Sleep(100);
            }

            
        }
        /// <summary>
        /// Broadcast to a single topic. tipe is an int, so it is written with its default ToString.
        /// paketx is embedded as given, so any tags inside it become part of the packet text.
        /// </summary>
        public void KirimPaketACPBROAD(string topik, string id_asal, string com_tujuan, string app_tujuan, int tipe, string deskripsi,string paketx)
        {
            topik = topik + "_RZ";
            String paket ="<ACPBROAD>" +
            "<id_asal>" + id_asal + "</id_asal>" +
            "<com_tujuan>" + com_tujuan + "</com_tujuan>" +
            "<app_tujuan>" + app_tujuan + "</app_tujuan>" +
            "<type>" + tipe + "</type>" +
            "<des>" + deskripsi + "</des>" +
            "<paket>" + paketx+ "</paket>"+
            "</ACPBROAD> ";
            paket = CompressString.Compress(paket);
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paket), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same shape as the broadcast, but addressed to one id_tujuan instead of a company.
        /// </summary>
        public void KirimPaketACPFEEDB(string topik, string id_asal, string id_tujuan, string app_tujuan, int tipe, string deskripsi, string paketx)
        {
            topik = topik + "_RZ";
            String paket = "<ACPFEEDB>" +
            "<id_asal>" + id_asal + "</id_asal>" +
            "<id_tujuan>" + id_tujuan + "</id_tujuan>" +
            "<app_tujuan>" + app_tujuan + "</app_tujuan>" +
            "<type>" + tipe + "</type>" +
            "<des>" + deskripsi + "</des>" +
            "<paket>" + paketx + "</paket>" +
            "</ACPFEEDB> ";
            paket = CompressString.Compress(paket);
            try
            {
                clientSub.Publish(topik, Encoding.UTF8.GetBytes(paket), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                Console.WriteLine("*** Publish ke: " + topik);
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        //APROVSTAT SEKARANG buat approve dan reject
        public void KirimPaketAPROVSTAT(string transid, string id_asal, List<string> list_id_tujuan, string status, string emailapprove,string namaapprove)
        {
            // One packet per recipient carrying status, approver email and approver name, with the
            // same 100 ms pause after each publish as KirimPaketACPTT.
            foreach (string id_tujuan in list_id_tujuan)
            {
                string topik = id_tujuan + "_RZ";
                String paket = "<APROVSTAT>"+          
                "<transid>" + transid + "</transid>" +
                "<status>" + status + "</status>" +
                "<id_asal>" + id_asal + "</id_asal>" +
                "<id_dest>" + id_tujuan + "</id_dest>" +
                "<email>" + emailapprove + "</email>" +
                "<nama>" + namaapprove + "</nama>" +
                "</APROVSTAT> ";
                System.Console.WriteLine(paket);
                paket = CompressString.Compress(paket);
                try
                {
                    clientSub.Publish(topik, Encoding.UTF8.GetBytes(paket), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                    Console.WriteLine("*** Publish ke: " + topik);
                }
                catch (System.InvalidCastException)
                {
                }
                catch (Exception)
                {
                }
                Thread.Sleep(100);
            }


        }
        /// <summary>
        /// Minimal approval request with only the transid and ids. One packet per recipient, 100 ms
        /// apart.
        /// </summary>
        public void KirimPaketAPROVREQ(string transid, string id_asal, List<string> list_id_tujuan)
        {
            foreach (string id_tujuan in list_id_tujuan)
            {
                string topik = id_tujuan + "_RZ";
                String paket = "<APROVREQ>" +
                "<transid>" + transid + "</transid>" +
                "<id_asal>" + id_asal + "</id_asal>" +
                "<id_dest>" + id_tujuan + "</id_dest>" +
                "<date></date>" +
                "</APROVREQ>";
                System.Console.WriteLine(paket);
                paket = CompressString.Compress(paket);
                try
                {
                    clientSub.Publish(topik, Encoding.UTF8.GetBytes(paket), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                    Console.WriteLine("*** Publish ke: " + topik);
                }
                catch (System.InvalidCastException)
                {
                }
                catch (Exception)
                {
                }
                Thread.Sleep(100);
            }


        }
        //APROVREQ SEKARANG juga buat nyebarkan approval request baru
        public void KirimPaketAPROVREQBARU(string transid,string message,string keterangan, string id_asal, List<string> list_id_tujuan)
        {
            // Uses the same APROVREQ tag as KirimPaketAPROVREQ but adds message and keterangan, so
            // the tag alone does not tell the two layouts apart.
            foreach (string id_tujuan in list_id_tujuan)
            {
                string topik = id_tujuan + "_RZ";
                String paket = "<APROVREQ>" +
                "<transid>" + transid + "</transid>" +
                "<message>"+message+"</message>" +
                "<keterangan>" + keterangan + "</keterangan>" +
                "<id_asal>" + id_asal + "</id_asal>" +
                "<id_dest>" + id_tujuan + "</id_dest>" +
                "<date></date>" +
                "</APROVREQ>";
                System.Console.WriteLine(paket);
                paket = CompressString.Compress(paket);
                try
                {
                    clientSub.Publish(topik, Encoding.UTF8.GetBytes(paket), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                    Console.WriteLine("*** Publish ke: " + topik);
                }
                catch (System.InvalidCastException)
                {
                }
                catch (Exception)
                {
                }
                Thread.Sleep(100);
            }


        }

        #region File Sharing p2p

        /// <summary>
        /// One generator per instance, reused for every pick, so repeated picks do not share a
        /// seed.
        /// </summary>
        Random rnd = new Random();

        /// <summary>
        /// Picks a port in [min, max), because Random.Next excludes max; for example, (2000, 60000)
        /// gives 2000 to 59999. It redraws while the port has an active TCP listener. Nothing holds
        /// the port until the caller binds it.
        /// </summary>
        public int ambil_random_port(int min, int max)
        {
            int port;
            port = rnd.Next(min, max);
            while (CekPortTCP_dipakai(port) == true)
            {
                port = rnd.Next(min, max);
            }

            return port;
        }
        /// <summary>
        /// Compares only the port number against all active TCP listeners, so a listener on any
        /// local address counts as in use.
        /// </summary>
        private static bool CekPortTCP_dipakai(int port)
        {
            bool isDipakai = false;
            System.Net.NetworkInformation.IPGlobalProperties ipGlobalProps = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
            System.Net.IPEndPoint[] endpoints = ipGlobalProps.GetActiveTcpListeners();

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
        /// <summary>
        /// The window is found by partner id, company and group together. Unlike the other
        /// UpdateTampilan methods, this one writes nothing to HistoryChat, so progress percentages
        /// live only in open windows.
        /// </summary>
        public void UpdateTampilanProgres(string kode,string idtujuan,int progres,string kodecom,string kodegrup)
        {
            //update tampilan
            Model_Window_Chat win_chat = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == idtujuan && bk.KodeCompany==kodecom && bk.KodeGrup==kodegrup);
            if (win_chat != null)
            {
                win_chat.Window.UpdateProgresP2P(kode, progres);
            }
            else
            {

            }
        }

        /// <summary>
        /// Shows a transfer status text and stores it in HistoryChat.StatusProgres for rows whose
        /// KodeFILE is kode, whether or not a window is open.
        /// </summary>
        public void UpdateTampilanStatusProgres(string kode,string idtujuan,string status,string kodecom,string kodegrup)
        {
            //update tampilan    
            Model_Window_Chat win_chat = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == idtujuan && bk.KodeCompany == kodecom && bk.KodeGrup == kodegrup);
            if (win_chat != null)
            {
                win_chat.Window.UpdateStatusProgresP2P(kode, status);
            }
            else
            {

            }

            //update di historychat
            EksekusiCommandSQLiteParam("update HistoryChat set StatusProgres=? where KodeFILE=?", status, kode);
        }

        /// <summary>
        /// Replaces the file row's message text. Both receivers pass "name\r\nsize" here once a
        /// transfer finishes.
        /// </summary>
        public void UpdateTampilanPesanProgres(string kode,string idtujuan,string pesan, string kodecom, string kodegrup)
        {
            //update tampilan    
            Model_Window_Chat win_chat = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == idtujuan && bk.KodeCompany == kodecom && bk.KodeGrup == kodegrup);
            if (win_chat != null)
            {
                win_chat.Window.UpdatePesanP2P(kode, pesan);
            }
            else
            {

            }

            //update di historychat
            EksekusiCommandSQLiteParam("update HistoryChat set Pesan=? where KodeFILE=?", pesan, kode);
        }
        /// <summary>
        /// Records where the received file was saved, both in the open window and in
        /// HistoryChat.PathFinal.
        /// </summary>
        public void UpdateTampilanPathFinal(string kode, string idtujuan, string pesan, string kodecom, string kodegrup)
        {
            //update tampilan    
            Model_Window_Chat win_chat = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == idtujuan && bk.KodeCompany == kodecom && bk.KodeGrup == kodegrup);
            if (win_chat != null)
            {
                win_chat.Window.UpdatePathFinalP2P(kode, pesan);
            }
            else
            {

            }

            //update di historychat
            EksekusiCommandSQLiteParam("update HistoryChat set PathFinal=? where KodeFILE=?", pesan, kode);
        }
        /// <summary>
        /// Asks the UPnP helper for a TCP mapping of port on this machine's local address, labelled
        /// with the port number. Errors are only logged, so a direct transfer still goes ahead
        /// without a mapping.
        /// </summary>
        public void BuatUpNP(int port)
        {
            try
            {
                // setup a new mapping
                string ipaddress=UPnPPortForwardManager.NetworkHelper.LocalIPAddress;
                UPnPPortForwardManager.UPnPNATHelper.Add(port, "TCP", port, ipaddress, true, "ttport" + port);
                Console.WriteLine("sukses add uPnP");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + " " + e.StackTrace);
            }
        }
        /// <summary>
        /// Removes the mapping by port and protocol. Both listeners call it after a rejection and
        /// after a completed receive.
        /// </summary>
        public void HapusUpNP(int port)
        {
            try
            {
                // remove the mapping
                UPnPPortForwardManager.UPnPNATHelper.Remove(port, "TCP");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + " " + e.StackTrace);

            }
        }
        /// <summary>
        /// Receives one file without asking the user. It listens on port, reads the header
        /// EksekusiKirimP2P writes, replies 1, and saves the data under C:\tmp. Because it is async
        /// void, control returns to the caller at the first await on AcceptTcpClientAsync, after
        /// listener.Start has run. Exceptions after that point never reach the caller.
        /// </summary>
        public async void EksekusiListenP2PDirect(int port, string kode, string idtujuan, string kodecom, string kodegrup)
        {
            // TcpListener.Create binds the port on all local interfaces.
            var listener = System.Net.Sockets.TcpListener.Create(port);
            listener.Start();
            Console.WriteLine("Waiting for connection...");
            UpdateTampilanStatusProgres(kode, idtujuan, "Waiting for connection...", kodecom, kodegrup);

            var client = await listener.AcceptTcpClientAsync();

            var ns = client.GetStream();

            // Receive file length and name
            var fileNameLengthBytes = new byte[4];
            var fileLengthBytes = new byte[8];

            // The order matters: the sender writes the 8-byte file length first, then the 4-byte
            // name length, then the name. Both sides use BitConverter, so both use the machine
            // byte order.
            await BacaPenuh(ns, fileLengthBytes);
            await BacaPenuh(ns, fileNameLengthBytes);

            //nama file paling panjang 255 karakter, dalam UTF-8 paling banyak 3 byte per karakter
            int panjangNama = BitConverter.ToInt32(fileNameLengthBytes, 0);
            // A length outside 0..765 closes everything without sending a reply byte. The sender's
            // single-byte read then returns 0, which it treats as a denial.
            if (panjangNama < 0 || panjangNama > 255 * 3)
            {
                client.Close();
                listener.Stop();
                HapusUpNP(port);
                return;
            }
            var fileNameBytes = new byte[panjangNama];
            await BacaPenuh(ns, fileNameBytes);

            var fileLength = BitConverter.ToInt64(fileLengthBytes, 0);
            var fileName = System.Text.Encoding.UTF8.GetString(fileNameBytes);
            //simpan di folder tmp 
            string root = @"C:\tmp";
            if (!System.IO.Directory.Exists(root))
            {
                System.IO.Directory.CreateDirectory(root);
            }
            // Acceptance is sent before the output file is opened, and the sender starts streaming
            // as soon as it reads this byte.
            ns.WriteByte(1); // Send permission to accept
            DateTime logtime = DateTime.Now;
            // Hyphens replace the usual colons because ':' is not allowed in Windows file names.
            string formatx = "yyyy-MM-dd HH-mm-ss-fff";
            string waktuskrg = logtime.ToString(formatx);
            // Path.GetFileName drops any directory part sent by the peer. For example, a remote
            // name "dir\x.jpg" is saved as "(timestamp) x.jpg" inside C:\tmp.
            fileName = "(" + waktuskrg + ") " + Path.GetFileName(fileName);
            var fileStream = File.Open(@"C:\tmp\"+fileName, FileMode.Create);
            Console.WriteLine("Receiving...");
            UpdateTampilanStatusProgres(kode, idtujuan, "Receiving...", kodecom, kodegrup);
            UpdateTampilanProgres(kode, idtujuan, 0, kodecom, kodegrup);
            int totalRead = 0;
            var buffer = new byte[1024 * 32];
            int read;

            {
                // Reads until the sender closes the connection (ReadAsync returns 0), with no
                // check against fileLength. Progress is bytes received over the announced length;
                // for example, 32768 of 131072 bytes gives 25.
                while ((read = await ns.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, read);
                    totalRead += read;
                    UpdateTampilanProgres(kode, idtujuan, (int)(100.0 * totalRead / fileLength), kodecom, kodegrup);

                    Console.WriteLine("Terima: " + (int)(100.0 * totalRead / fileLength));
                }
            }

            fileStream.Dispose();
            client.Close();
            listener.Stop();
            // The size text uses the length announced in the header, not the count actually
            // received.
            string size = SizeSuffix(fileLength);
            //kirim ke pesan file nama dan size


            UpdateTampilanPesanProgres(kode, idtujuan, String.Format("{0}\r\n{1}", fileName, size), kodecom, kodegrup);
            Console.WriteLine("File successfully received");
            UpdateTampilanStatusProgres(kode, idtujuan, "File successfully received", kodecom, kodegrup);
            UpdateTampilanPathFinal(kode, idtujuan, @"C:\tmp\"+fileName, kodecom, kodegrup);
            //tutup NAT Port UpnP
            HapusUpNP(port);
        }
        /// <summary>
        /// Same protocol as EksekusiListenP2PDirect, but asks the user where to save. Cancelling
        /// writes a 0 byte, which EksekusiKirimP2P treats as permission denied.
        /// </summary>
        public async void EksekusiListenP2P(int port, string kode,string idtujuan,string kodecom,string kodegrup)
        {
            var listener = System.Net.Sockets.TcpListener.Create(port);
            listener.Start();
            Console.WriteLine("Waiting for connection...");
            UpdateTampilanStatusProgres(kode, idtujuan, "Waiting for connection...",kodecom,kodegrup);

            var client = await listener.AcceptTcpClientAsync();

            var ns = client.GetStream();

            // Receive file length and name
            var fileNameLengthBytes = new byte[4];
            var fileLengthBytes = new byte[8];

            await BacaPenuh(ns, fileLengthBytes);
            await BacaPenuh(ns, fileNameLengthBytes);

            //nama file paling panjang 255 karakter, dalam UTF-8 paling banyak 3 byte per karakter
            int panjangNama = BitConverter.ToInt32(fileNameLengthBytes, 0);
            if (panjangNama < 0 || panjangNama > 255 * 3)
            {
                client.Close();
                listener.Stop();
                HapusUpNP(port);
                return;
            }
            var fileNameBytes = new byte[panjangNama];
            await BacaPenuh(ns, fileNameBytes);

            var fileLength = BitConverter.ToInt64(fileLengthBytes, 0);
            var fileName = System.Text.Encoding.UTF8.GetString(fileNameBytes);
            //File dialog
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.CreatePrompt = false;
            sfd.OverwritePrompt = true;
            sfd.FileName = Path.GetFileName(fileName);

            // ShowDialog returns bool?, so a cancel or a closed dialog (false or null) both count
            // as a refusal.
            if (sfd.ShowDialog() != true)
            {
                ns.WriteByte(0); // Send permission denied
                client.Close();
                listener.Stop();
                HapusUpNP(port);
                return;
            }

            ns.WriteByte(1); // Send permission to accept

            var fileStream = File.Open(sfd.FileName, FileMode.Create);
            Console.WriteLine("Receiving...");
            UpdateTampilanStatusProgres(kode, idtujuan, "Receiving...", kodecom, kodegrup); 
            UpdateTampilanProgres(kode, idtujuan, 0, kodecom, kodegrup); 
            int totalRead = 0; 
            var buffer = new byte[1024 * 32]; 
            int read; 
            // Progress is computed as in the direct variant: bytes so far over the announced
            // length, truncated to an int.
            while ((read = await ns.ReadAsync(buffer, 0, buffer.Length)) > 0)
            { 
                await fileStream.WriteAsync(buffer, 0, read); 
                totalRead += read;
                UpdateTampilanProgres(kode, idtujuan,(int)(100.0 * totalRead / fileLength), kodecom, kodegrup); 

                Console.WriteLine("Terima: "+(int)(100.0 * totalRead / fileLength)); 
            }
          
            fileStream.Dispose();
            client.Close();
            listener.Stop();
            string size = SizeSuffix(fileLength);
            //kirim ke pesan file nama dan size
     
           
            UpdateTampilanPesanProgres(kode, idtujuan, String.Format("{0}\r\n{1}", fileName, size),kodecom,kodegrup);
            Console.WriteLine("File successfully received");
            UpdateTampilanStatusProgres(kode, idtujuan, "File successfully received",kodecom,kodegrup);
            // Stores the path the user chose, unlike the direct variant's fixed C:\tmp path.
            UpdateTampilanPathFinal(kode, idtujuan,sfd.FileName,kodecom,kodegrup);
            //tutup NAT Port UpnP
            HapusUpNP(port);
        }
        /// <summary>
        /// Formats a byte count with one decimal and 1024-based units. It keeps dividing while the
        /// quotient rounds to at least 1. 1536 gives 1.5 at index 1, "1.5 KB"; 1000 gives 0.98,
        /// which rounds to 1, so "1.0 KB". Math.Round sends halves to even, so 512 (0.5) stays
        /// "512.0 bytes".
        /// </summary>
        public string SizeSuffix(Int64 value)
        {
            // Negative values are formatted as their magnitude with a leading minus sign.
            if (value < 0) { return "-" + SizeSuffix(-value); }

            int i = 0;
            decimal dValue = (decimal)value;
            while (Math.Round(dValue / 1024) >= 1)
            {
                dValue /= 1024;
                i++;
            }

            return string.Format("{0:n1} {1}", dValue, SizeSuffixes[i]);
        }
        /// <summary>
        /// SizeSuffix uses the number of divisions it made as the index into this array.
        /// </summary>
        private readonly string[] SizeSuffixes = 
                   { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
        //TCP bisa memecah header di beberapa segmen: baca sampai buffer penuh atau koneksi ditutup
        private static async System.Threading.Tasks.Task BacaPenuh(System.Net.Sockets.NetworkStream ns, byte[] buffer)
        {
            // Returns without error if the peer closes early, and the unread tail keeps its zeros.
            // For example, a header cut after 2 of the 4 name-length bytes is parsed from partly
            // zero bytes.
            int total = 0;
            int read;
            while (total < buffer.Length && (read = await ns.ReadAsync(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }
        }
        /// <summary>
        /// Sending side of a direct transfer. It opens the queued file, connects to alamat:port,
        /// writes the header, waits for the one-byte answer and streams the file in 32 KiB chunks.
        /// It returns early without a UI update when the address does not parse or the connection
        /// fails. Only a file that cannot be opened shows a message box.
        /// </summary>
        private async void EksekusiKirimP2P(string path, string alamat, int port, string kode,string idtujuan,string kodecom,string kodegrup)
        {

            //Check IP
            IPAddress address;
            // The address must be a literal IP address; host names are not resolved.
            if (IPAddress.TryParse(alamat, out address) == false)
            {

                Console.WriteLine("Error with IP Address");
                return;
            }
            //Open file
            FileInfo file;
            FileStream fileStream;

            try
            {
                file = new FileInfo(path);
                fileStream = file.OpenRead();
            }
            catch
            {
                System.Windows.MessageBox.Show("Error opening file");
                return;
            }


            Console.WriteLine("Connecting...");
            UpdateTampilanStatusProgres(kode, idtujuan, "Connecting...", kodecom, kodegrup); 
            //Connect
            var client = new System.Net.Sockets.TcpClient();

            try
            {
                await client.ConnectAsync(address, port);
            }
            catch (Exception x)
            {
                Console.WriteLine("Error connecting to destination");
                Console.WriteLine(x.Message + x.StackTrace);
                fileStream.Dispose();
                client.Close();
                return;
            }
            //Send File info
            var ns = client.GetStream();

            Console.WriteLine("Sending file info...");
            UpdateTampilanStatusProgres(kode, idtujuan, "Sending file info...", kodecom, kodegrup); 
            // Only the bare file name is sent, never the local directory.
            var fileName = Encoding.UTF8.GetBytes(file.Name);
            var fileNameLength = BitConverter.GetBytes(fileName.Length);
            // Header example: a 1000-byte file "a.txt" is sent as 8 bytes holding 1000, 4 bytes
            // holding 5, then the 5 UTF-8 name bytes. The receiver rejects name lengths above 765.
            var fileLength = BitConverter.GetBytes(file.Length);
            await ns.WriteAsync(fileLength, 0, fileLength.Length);
            await ns.WriteAsync(fileNameLength, 0, fileNameLength.Length);
            await ns.WriteAsync(fileName, 0, fileName.Length);

            //Get permission
            Console.WriteLine("Getting permission...");
            var permission = new byte[1];
            // A single-byte read. If the receiver closes without answering, ReadAsync returns 0,
            // permission[0] stays 0 and the send counts as denied.
            await ns.ReadAsync(permission, 0, 1);

            if (permission[0] != 1)
            {
                Console.WriteLine("Permission denied");
                fileStream.Dispose();
                client.Close();
                return;
            }

            Console.WriteLine("Sending...");
            UpdateTampilanStatusProgres(kode, idtujuan, "Sending...", kodecom, kodegrup); 
            //Send file
            UpdateTampilanProgres(kode, idtujuan, 0, kodecom, kodegrup);

            int totalWritten = 0;
            var buffer = new byte[1024 * 32];
            int read;
            // Progress example: a 100000-byte file reports 32 after the first 32768-byte chunk.
            while ((read = await fileStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await ns.WriteAsync(buffer, 0, read);
                totalWritten += read;
                UpdateTampilanProgres(kode, idtujuan, (int)(100.0 * totalWritten / file.Length), kodecom, kodegrup);

                Console.WriteLine("Kirim: "+(int)(100.0 * totalWritten / file.Length)); 
            }

            fileStream.Dispose();
            client.Close();
            Console.WriteLine("Sending complete!");
            UpdateTampilanStatusProgres(kode, idtujuan, "Sending complete!", kodecom, kodegrup); 
            // The queue entry is removed only after a complete send; after a denial or connect
            // failure it stays in list_antrian_P2P.
            Model_P2P cari = Setting_variabel.list_antrian_P2P.Find(bk => bk.Kode == kode);
            
            if (cari != null)
            {
                Console.WriteLine("HAPUS LIST");
                Setting_variabel.list_antrian_P2P.Remove(cari);
            }
        }


        #endregion

        /// <summary>
        /// Publish-complete callback, used only to log the decompressed packet and its delivery
        /// flag. Errors are swallowed.
        /// </summary>
        private void EventTerPublish(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishedEventArgs e)
        {
            try
            {

                if (e.Paket != null)
                {
                    string pesan = CompressString.Decompress(e.Paket);
                    Console.WriteLine("*** Pesan published : " + pesan);
                    Console.WriteLine("*** STATUS published : " + e.IsPublished);


                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Broker receive callback. The payload is decoded and decompressed, then scanned once for
        /// each packet kind. SEND, POST, REQP2P and RESP2P are split on their start markers, so one
        /// message can carry several packets of a kind. FREQ, ACPTT, APROVRES, the two approval
        /// ACKs and SIGNOUT are matched against the whole message. Each kind is checked
        /// independently, so one message can trigger several branches.
        /// </summary>
        private void EventPublished(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs e)
        {
            try
            {


                // Publishers encode with UTF-8, but the bytes are read back here with
                // Encoding.Default before decompression.
                string pesan = CompressString.Decompress(System.Text.Encoding.Default.GetString(e.Message));
                Console.WriteLine("*** Diterima oleh " + USERID);
                Console.WriteLine("*** Topik: " + e.Topic);
                Console.WriteLine("*** Pesan akhir: " + pesan);
                Console.WriteLine("");

                //simpan ke database
                Regex r = new Regex("<STARTSEND>");
                // Split drops the marker. The first element is whatever came before the first
                // marker, usually empty, and the length check below skips it.
                string[] ls_paket = r.Split(pesan);
                if (ls_paket != null)
                {


                    for (int i = 0; i < ls_paket.Length; i++)
                    {
                        try
                        {
                            //untuk cek data masuk tapi tidak lengkap
                            bool result = false;
                            try
                            {
                                // A quick screen before the costly regexes: the first 20 and last
                                // 20 characters are joined and searched for <SEND> … </SEND>. The
                                // Substring length argument simplifies to 20, so a 100-character
                                // segment yields characters 0-19 and 80-99. Segments shorter than
                                // 20 characters are skipped.
                                if (ls_paket[i].Length >= 20)
                                {
                                    String val = ls_paket[i].Substring(0, 20) + ls_paket[i].Substring(ls_paket[i].Length - 20, ls_paket[i].Length - (ls_paket[i].Length - 20));
                                    result = Regex.IsMatch(val, @"[\w\W\s]*<SEND>[\w\W\s]*</SEND>[\w\W\s]*?"); 
                                }
                            }
                            catch (ArgumentException)
                            { }
                            bool ada_send = false;
                            if (result == true)
                            {
                                String val = "";
                                // A wider 30+30 sample is tested and then reused for ambilnama.
                                // The 14-character </nama></SEND> ending falls inside the last 30
                                // characters of a packet that carries a name.
                                if (ls_paket[i].Length >= 30)
                                {
                                    val = ls_paket[i].Substring(0, 30) + ls_paket[i].Substring(ls_paket[i].Length - 30, ls_paket[i].Length - (ls_paket[i].Length - 30));
                                    ada_send = Regex.IsMatch(val, @"[\w\W\s]*<SEND>[\w\W\s]*</SEND>[\w\W\s]*?");
                                }
                                if (ada_send)
                                {
                                    try
                                    {
                                        // Packets from KirimPaketSEND and both resend methods end
                                        // with </nama></SEND>. Packets without a name use the
                                        // second regex and get the sender name "Someone".
                                        bool ambilnama = Regex.IsMatch(val, @"[\w\W\s]*<SEND>[\w\W\s]*</nama></SEND>[\w\W\s]*?");
                                        string iduser;
                                        string idtujuan;
                                        string kodepesan;
                                        string isipesan;
                                        string datesent;
                                        string kodeimg;
                                        string kodecomp;
                                        string kodegrup;
                                        string namasender;
                                        if (ambilnama)
                                        {
                                            // Groups 1-9 follow the SEND field order. A regex that
                                            // does not match yields empty strings for every group
                                            // rather than throwing, so a malformed packet
                                            // continues with empty ids.
                                            Regex regex_send_nama = new Regex(@"[\w\W\s]*<SEND>[\w\W\s]*<id_asal>[\s]*([\w\W]*)[\s]*</id_asal>[\w\W\s]*?<id_tujuan>[\s]*([\w\W]*)[\s]*</id_tujuan>[\w\W\s]*?<id_pesan>[\s]*([\w\W]*)[\s]*</id_pesan>[\w\W\s]*?<pesan>([\w\W\s]*)</pesan>[\w\W\s]*<date>([\w\W\s]*)</date>[\w\W\s]*<kode_img>([\w\W\s]*)</kode_img>[\w\W\s]*<com>([\w\W\s]*)</com>[\w\W\s]*<grup>([\w\W\s]*)</grup>[\w\W\s]*<nama>([\w\W\s]*)</nama>[\w\W\s]*</SEND>[\w\W\s]*?");
                                            iduser = regex_send_nama.Match(ls_paket[i]).Groups[1].Value;
                                            idtujuan = regex_send_nama.Match(ls_paket[i]).Groups[2].Value;
                                            kodepesan = regex_send_nama.Match(ls_paket[i]).Groups[3].Value;
                                            isipesan = regex_send_nama.Match(ls_paket[i]).Groups[4].Value;
                                            datesent = regex_send_nama.Match(ls_paket[i]).Groups[5].Value;
                                            kodeimg = regex_send_nama.Match(ls_paket[i]).Groups[6].Value;
                                            kodecomp = regex_send_nama.Match(ls_paket[i]).Groups[7].Value;
                                            kodegrup = regex_send_nama.Match(ls_paket[i]).Groups[8].Value;
                                            namasender = regex_send_nama.Match(ls_paket[i]).Groups[9].Value;
                                        }
                                        else
                                        {
                                            Regex regex_send = new Regex(@"[\w\W\s]*<SEND>[\w\W\s]*<id_asal>[\s]*([\w\W]*)[\s]*</id_asal>[\w\W\s]*?<id_tujuan>[\s]*([\w\W]*)[\s]*</id_tujuan>[\w\W\s]*?<id_pesan>[\s]*([\w\W]*)[\s]*</id_pesan>[\w\W\s]*?<pesan>([\w\W\s]*)</pesan>[\w\W\s]*<date>([\w\W\s]*)</date>[\w\W\s]*<kode_img>([\w\W\s]*)</kode_img>[\w\W\s]*<com>([\w\W\s]*)</com>[\w\W\s]*<grup>([\w\W\s]*)</grup>[\w\W\s]*</SEND>[\w\W\s]*?");
                                            iduser = regex_send.Match(ls_paket[i]).Groups[1].Value;
                                            idtujuan = regex_send.Match(ls_paket[i]).Groups[2].Value;
                                            kodepesan = regex_send.Match(ls_paket[i]).Groups[3].Value;
                                            isipesan = regex_send.Match(ls_paket[i]).Groups[4].Value;
                                            datesent = regex_send.Match(ls_paket[i]).Groups[5].Value;
                                            kodeimg = regex_send.Match(ls_paket[i]).Groups[6].Value;
                                            kodecomp = regex_send.Match(ls_paket[i]).Groups[7].Value;
                                            kodegrup = regex_send.Match(ls_paket[i]).Groups[8].Value;
                                            namasender = "Someone";
                                        }

                                        System.Console.WriteLine("iduser:" + iduser);
                                        System.Console.WriteLine("idtujuan:" + idtujuan);
                                        System.Console.WriteLine("kodepesan:" + kodepesan);
                                        System.Console.WriteLine("pesan:" + isipesan);
                                        System.Console.WriteLine("datesent:" + datesent);
                                        System.Console.WriteLine("namasender:" + namasender);
                                        // An empty group code means a direct or company
                                        // conversation; anything else goes to the group branch
                                        // below.
                                        if (kodegrup.Equals(""))
                                        {
                                            bool ambil = false;

                                            //Pesan untuk admin public account, iduser = id company
                                            if (iduser.Equals(kodecomp) && kodepesan.Contains("S"+Setting_variabel.UserID + "_"))
                                            {
                                                // Set when the sender is the company itself and the
                                                // message code contains "S" + own user id + "_", for
                                                // example user u1 with code "Su1_42". Such a packet
                                                // is then neither stored nor acknowledged here, just
                                                // like a packet sent by this user.
                                                ambil = true;
                                            }
                                            // Packets whose sender is the current user are
                                            // skipped, so they are not stored as incoming.
                                            if (!iduser.Equals(Setting_variabel.UserID) && ambil == false)
                                            {
                                                System.Console.WriteLine("id user tidak sama");

                                                //SIMPAN DI DATABASE
                                                DateTime logtime = DateTime.Now;
                                                string formatx = "yyyy-MM-dd HH:mm:ss.fff";
                                                string waktuskrg = logtime.ToString(formatx);
                                                // The sender's date must be exactly yyyy-MM-dd
                                                // HH:mm:ss.fff. Otherwise ParseExact throws
                                                // FormatException, which none of the
                                                // ArgumentException catches handle. The outermost
                                                // catch takes it, and the remaining packet kinds in
                                                // this message are not processed.
                                                DateTime deliveredtime = DateTime.ParseExact(datesent, "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                                                // Stored with Status 'D' and IsRead 0. The NOT
                                                // EXISTS on KodeChat keeps a repeated delivery of
                                                // the same packet from adding a second row.
                                                // DeliveredTime is the sender's date; the other
                                                // times are local.
                                                EksekusiCommandSQLiteParam("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeCompany,KodeGrup,IsRead,Nama) select * from (select ?,?,?,?,'D',?,?,?,?,?,?,?,0,?) as tmp  " +
                                                                "where not exists (select * from HistoryChat where KodeChat=? ) ",
                                                                kodepesan, iduser, idtujuan, isipesan, deliveredtime.ToString(), logtime.ToString(), logtime.ToString(), kodeimg, waktuskrg, kodecomp, kodegrup, namasender, kodepesan);
                                                if (!kodeimg.Trim().Equals(""))
                                                {
                                                    // Image messages get KodeFile and PathFinal set to a
                                                    // URL on the image server's port 18083, built from
                                                    // the image code.
                                                    String urlimage = "http://" + Setting_variabel.SERVER_TT_IP + ":18083/" + kodeimg + ".jpg/800";
                                                    EksekusiCommandSQLiteParam("update HistoryChat set KodeFile=?,PathFinal=? where KodeIMG=? ", kodeimg, urlimage, kodeimg);

                                                }

                                                Model_Window_Chat win_chat;
                                                // With no company, the plain chat window is looked
                                                // up by the sender's id.
                                                if (kodecomp.Equals("")) { 
                                                    win_chat = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == iduser && bk.KodeCompany == kodecomp && bk.KodeGrup == kodegrup);
                                                    if (win_chat != null)
                                                    {
                                                        win_chat.Window.AddPaketCHAT(kodepesan, iduser, idtujuan, isipesan, deliveredtime, logtime, logtime, kodeimg,namasender);
                                                        win_chat.Window.UpdateStatusChat(kodepesan, "D");
                                                    }
                                                 }
                                                 else{
        
                                                    System.Console.WriteLine("scan window tc");
                                                    System.Console.WriteLine("iduser:" + iduser);
                                                    System.Console.WriteLine("kodecomp:" + kodecomp);
                                                    System.Console.WriteLine("idtujuan:"+idtujuan);
                                                    try
                                                    {
                                                        // For company chats the destination can be
                                                        // "company_split_user". If the suffix names another
                                                        // user, the full destination replaces the sender id.
                                                        // For example, idtujuan "C1_split_u2" with own id
                                                        // "u1" makes iduser "C1_split_u2". That value then
                                                        // keys the window lookup, the event's UserID and the
                                                        // POST topic below.
                                                        Regex regex_split = new Regex(@"[\w\W]*_split_([\w\W]*)");
                                                        System.Text.RegularExpressions.Match match_split = regex_split.Match(idtujuan);
                                                        if (match_split.Success)
                                                        {
                                                            if (!match_split.Groups[1].Value.Equals(Setting_variabel.UserID))
                                                            {
                                                                iduser = idtujuan;
                                                                System.Console.WriteLine("iduser diganti:" + iduser);
                                                            }
                                                            else
                                                            {

                                                            }
                                                        }
                                                        else
                                                        {

                                                        }
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }
                                                    System.Console.WriteLine("iduser2:" + iduser);
                                                    // Company conversations use the public account
                                                    // window list, keyed by the possibly replaced
                                                    // iduser.
                                                    Model_Window_Chat_PublicAccount_V2 win_chat_tc = Setting_variabel.list_window_chat_publicaccount_V2.Find(bk => bk.UserIDTujuan == iduser && bk.KodeCompany == kodecomp && bk.KodeGrup == kodegrup);
                                                     if(win_chat_tc!=null){
                                                        win_chat_tc.Window.AddPaketCHAT(kodepesan, iduser, idtujuan, isipesan, deliveredtime, logtime, logtime, kodeimg,namasender);
                                                        win_chat_tc.Window.UpdateStatusChat(kodepesan, "D");
                                                     }
                                                     else{

                                                     }
                                                }
                                                // Incoming-chat event: UserID is the conversation
                                                // partner (the sender or the replaced id) and Status
                                                // is 'D'.
                                                AdaUpdateChatBaruArgs isi = new AdaUpdateChatBaruArgs();
                                                isi.KodeChat = kodepesan;
                                                isi.UserID = iduser;
                                                isi.Nama = namasender;
                                                isi.DestinationID = idtujuan;
                                                isi.SourceID = iduser;
                                                isi.Pesan = isipesan;
                                                isi.Status = "D";
                                                isi.DeliveredTime = logtime;
                                                isi.ReadTime = logtime;
                                                isi.CreateDate = logtime;
                                                isi.KodeCompany = kodecomp;
                                                isi.KodeGrup = kodegrup;
                                                OnAdaUpdateChatBaru(isi);
                                                // Acknowledges delivery by sending "D" to the
                                                // sender's _RZ topic. The sender's EventPublished
                                                // then moves its 'P' row to 'D', which stops
                                                // AmbilChatBelumTerkirim from resending it.
                                                KirimPaketPOST(iduser, "D", kodepesan, iduser, idtujuan,kodecomp,kodegrup);
                                            }
                                            else
                                            {
                                                System.Console.WriteLine("id user sama");
                                            }
                                        }
                                        else
                                        {

                                            // For groups only the own-sender check applies; there
                                            // is no company-admin exception.
                                            if (!iduser.Equals(Setting_variabel.UserID))
                                            {
                                                System.Console.WriteLine("id user tidak sama");

                                                //SIMPAN DI DATABASE
                                                DateTime logtime = DateTime.Now;
                                                string formatx = "yyyy-MM-dd HH:mm:ss.fff";
                                                string waktuskrg = logtime.ToString(formatx);
                                                DateTime deliveredtime = DateTime.ParseExact(datesent, "yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                                                // Group windows are keyed by the group code in both
                                                // UserIDTujuan and KodeGrup.
                                                Model_Window_Chat_Grup win_chat = Setting_variabel.list_window_chat_grup.Find(bk => bk.UserIDTujuan == kodegrup && bk.KodeCompany == kodecomp && bk.KodeGrup == kodegrup);
                                                if (win_chat != null)
                                                {
                                                    // Unlike the direct branch, the window is updated
                                                    // before the row is inserted.
                                                    win_chat.Window.AddPaketCHAT(kodepesan, iduser, idtujuan, isipesan, deliveredtime, logtime, logtime, kodeimg,namasender);
                                                    win_chat.Window.UpdateStatusChat(kodepesan, "D");
                                                }
                                                else
                                                {

                                                }

                                                EksekusiCommandSQLiteParam("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeCompany,KodeGrup,IsRead,Nama) select * from (select ?,?,?,?,'D',?,?,?,?,?,?,?,0,?) as tmp  " +
                                                                "where not exists (select * from HistoryChat where KodeChat=? ) ",
                                                                kodepesan, iduser, idtujuan, isipesan, deliveredtime.ToString(), logtime.ToString(), logtime.ToString(), kodeimg, waktuskrg, kodecomp, kodegrup, namasender, kodepesan);

                                                if (!kodeimg.Trim().Equals(""))
                                                {
                                                    String urlimage = "http://" + Setting_variabel.SERVER_TT_IP + ":18083/" + kodeimg + ".jpg/800";
                                                    EksekusiCommandSQLiteParam("update HistoryChat set KodeFile=?,PathFinal=? where KodeIMG=? ", kodeimg, urlimage, kodeimg);
                                                }

                                                AdaUpdateChatBaruArgs isi = new AdaUpdateChatBaruArgs();
                                                isi.KodeChat = kodepesan;
                                                // UserID carries the group code, so listeners see
                                                // the update under the group conversation.
                                                isi.UserID = kodegrup;
                                                isi.SourceID = iduser;
                                                isi.DestinationID = idtujuan;
                                                isi.Nama = namasender;
                                                isi.Pesan = isipesan;
                                                isi.Status = "D";
                                                isi.DeliveredTime = logtime;
                                                isi.ReadTime = logtime;
                                                isi.CreateDate = logtime;
                                                isi.KodeCompany = kodecomp;
                                                isi.KodeGrup = kodegrup;
                                                OnAdaUpdateChatBaru(isi);
                                                KirimPaketPOST(iduser, "D", kodepesan, iduser, idtujuan,kodecomp,kodegrup);
                                            }
                                            else
                                            {
                                                System.Console.WriteLine("id user sama");
                                            }
                                        }
                                    }
                                    catch (ArgumentException ex)
                                    {
                                        Console.Write(ex.Message);
                                    }


                                }
                            }
                        }
                        catch (ArgumentException)
                        { }
                    }
                }


                // POST packets are found the same way: split on their start marker, then screen
                // the first and last 20 characters.
                r = new Regex("<STARTPOST>");
                string[] ls_pesan = r.Split(pesan);
                if (ls_pesan != null)
                {
                    for (int i = 0; i < ls_pesan.Length; i++)
                    {
                        //for post
                        bool ada_post = false;
                        try
                        {
                            if (ls_pesan[i].Length >= 20)
                            {
                                String val = ls_pesan[i].Substring(0, 20) + ls_pesan[i].Substring(ls_pesan[i].Length - 20, ls_pesan[i].Length - (ls_pesan[i].Length - 20));
                                ada_post = Regex.IsMatch(val, @"[\w\W\s]*<POST>[\w\W\s]*</POST>[\w\W\s]*?");
                            }
                        }
                        catch (ArgumentException)
                        { }
                        if (ada_post)
                        {
                            string ack = "";
                            string kodepesan = "";
                            string idasal = "";
                            string idtujuan = "";
                            string date = "";
                            string kodecom = "";
                            string kodegrup = "";
                            try
                            {
                                // Groups follow KirimPaketPOST's field order: ACK, id_pesan,
                                // id_asal, id_tujuan, date, com, grup.
                                Regex regex_post = new Regex(@"[\w\W\s]*<POST>[\w\W\s]*<ACK>([\w\S\W]*)</ACK>[\w\W\s]*<id_pesan>([\w\W\s]*)</id_pesan>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_tujuan>([\w\W\s]*)</id_tujuan>[\w\W\s]*<date>([\w\W\s]*)</date>[\w\W\s]*<com>([\w\W\s]*)</com>[\w\W\s]*<grup>([\w\W\s]*)</grup>[\w\W\s]*</POST>[\w\W\s]*?");
                                ack = regex_post.Match(ls_pesan[i]).Groups[1].Value;
                                kodepesan = regex_post.Match(ls_pesan[i]).Groups[2].Value;
                                idasal = regex_post.Match(ls_pesan[i]).Groups[3].Value;
                                idtujuan = regex_post.Match(ls_pesan[i]).Groups[4].Value;
                                date = regex_post.Match(ls_pesan[i]).Groups[5].Value;
                                kodecom = regex_post.Match(ls_pesan[i]).Groups[6].Value;
                                kodegrup = regex_post.Match(ls_pesan[i]).Groups[7].Value;

                                DateTime logtime = DateTime.Now;
                                string formatx = "yyyy-MM-dd HH:mm:ss.fff";
                                string waktuskrg = logtime.ToString(formatx);

                                // Direct and company acks go to a window chosen by idtujuan. It is
                                // the public account window when idtujuan equals the company code
                                // or contains _split_, and the plain chat window otherwise. Group
                                // acks use the group window keyed by the group code.
                                if (kodegrup.Equals(""))
                                {
                                    try
                                    {
                                        bool ambil = false;
                                        if (idtujuan.Equals(kodecom))  //admin public account
                                        {
                                            ambil = true;
                                        }
                                        if (ambil == false)
                                        {

                                            bool id_user_ada_split = false;
                                            try
                                            {
                                                id_user_ada_split = Regex.IsMatch(idtujuan, @"[\w\W]*_split_([\w\W]*)");
                                            }
                                            catch (ArgumentException)
                                            {
                                            }
                                            if (id_user_ada_split)
                                            {
                                                Model_Window_Chat_PublicAccount_V2 win_chat = Setting_variabel.list_window_chat_publicaccount_V2.Find(bk => bk.UserIDTujuan == idtujuan && bk.KodeCompany == kodecom && bk.KodeGrup == kodegrup);
                                                if (win_chat != null)
                                                {
                                                    win_chat.Window.UpdateStatusChat(kodepesan, ack);
                                                }
                                                else
                                                {

                                                }
                                            }
                                            else
                                            {
                                                Model_Window_Chat win_chat = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == idtujuan && bk.KodeCompany == kodecom && bk.KodeGrup == kodegrup);
                                                if (win_chat != null)
                                                {
                                                    win_chat.Window.UpdateStatusChat(kodepesan, ack);
                                                }
                                                else
                                                {

                                                }
                                            }
                                        }
                                        else
                                        {
                                            Model_Window_Chat_PublicAccount_V2 win_chat = Setting_variabel.list_window_chat_publicaccount_V2.Find(bk => bk.UserIDTujuan == idtujuan && bk.KodeCompany == kodecom && bk.KodeGrup == kodegrup);
                                            if (win_chat != null)
                                            {
                                                win_chat.Window.UpdateStatusChat(kodepesan, ack);
                                            }
                                            else
                                            {

                                            }
                                        }
                                    }
                                    catch (Exception) { }
                                }
                                else
                                {
                                    Model_Window_Chat_Grup win_chat = Setting_variabel.list_window_chat_grup.Find(bk => bk.UserIDTujuan == kodegrup && bk.KodeCompany == kodecom && bk.KodeGrup == kodegrup);
                                    if (win_chat != null)
                                    {
                                        win_chat.Window.UpdateStatusChat(kodepesan, ack);
                                    }
                                    else
                                    {

                                    }
                                }

                                //update database
                                EksekusiCommandSQLiteParam("update HistoryChat set Status=? where KodeChat=? ", ack, kodepesan);



                                // The row status is updated whether or not a window was found, and
                                // then AdaUpdateStatusChat tells listeners. For example, ack "D"
                                // on a 'P' row takes it out of AmbilChatBelumTerkirim's resend
                                // set.
                                AdaUpdateStatusChatArgs isi = new AdaUpdateStatusChatArgs();
                                isi.KodeChat = kodepesan;
                                isi.Status = ack;
                                OnAdaUpdateStatusChat(isi);
                            }

                            catch (ArgumentException)
                            { }
                        }
                    }
                }





                // File-share offers, screened like the other split kinds.
                r = new Regex("<STARTREQP2P>");
                string[] ls_pesanREQP2P = r.Split(pesan);
                if (ls_pesanREQP2P != null)
                {
                    for (int i = 0; i < ls_pesanREQP2P.Length; i++)
                    {
                        bool ada_reqp2p = false;
                        try
                        {
                            if (ls_pesanREQP2P[i].Length >= 20)
                            {
                                String val = ls_pesanREQP2P[i].Substring(0, 20) + ls_pesanREQP2P[i].Substring(ls_pesanREQP2P[i].Length - 20, ls_pesanREQP2P[i].Length - (ls_pesanREQP2P[i].Length - 20));
                                ada_reqp2p = Regex.IsMatch(val, @"[\w\W\s]*<REQP2P>[\w\W\s]*</REQP2P>[\w\W\s]*?");
                            }

                            if (ada_reqp2p)
                            {
                                try
                                {
                                    // Group 1 is the raw text between <REQP2P> and <id_asal>,
                                    // which is the tipe written by KirimPaketREQP2P and compared
                                    // below with _INDIRECT and _DIRECT.
                                    Regex regex_reqp2p = new Regex(@"[\w\W\s]*<REQP2P>([\w\W\s]*)<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_tujuan>([\w\W\s]*)</id_tujuan>[\w\W\s]*<kode>([\w\W\s]*)</kode>[\w\W\s]*<com>([\w\W\s]*)</com>[\w\W\s]*<grup>([\w\W\s]*)</grup>[\w\W\s]*</REQP2P>[\w\W\s]*");
                                    string jenis = regex_reqp2p.Match(ls_pesanREQP2P[i]).Groups[1].Value;
                                    string idasal = regex_reqp2p.Match(ls_pesanREQP2P[i]).Groups[2].Value;
                                    string idtujuan = regex_reqp2p.Match(ls_pesanREQP2P[i]).Groups[3].Value;
                                    string kode = regex_reqp2p.Match(ls_pesanREQP2P[i]).Groups[4].Value;
                                    string kodecom = regex_reqp2p.Match(ls_pesanREQP2P[i]).Groups[5].Value;
                                    string kodegrup = regex_reqp2p.Match(ls_pesanREQP2P[i]).Groups[6].Value;

                                    System.Console.WriteLine("idasal:" + idasal);
                                    System.Console.WriteLine("idtujuan:" + idtujuan);
                                    System.Console.WriteLine("kode:" + kode);

                                    // Offers from other users are stored as a file row under a
                                    // message code from Setting_variabel.generate_kodepesan.
                                    // Offers this user sent are only logged.
                                    if (!idasal.Equals(Setting_variabel.UserID))
                                    {
                                        System.Console.WriteLine("id user tidak sama");

                                        //SIMPAN DI DATABASE
                                        string kodepesan = Setting_variabel.generate_kodepesan(Setting_variabel.UserID, idasal);
                                        string isipesan = "";
                                        string kommand = "";
                                        DateTime logtime = DateTime.Now;
                                        string formatx = "yyyy-MM-dd HH:mm:ss.fff";
                                        string waktuskrg = logtime.ToString(formatx);
                                        Model_Window_Chat win_chat = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == idasal && bk.KodeCompany==kodecom && bk.KodeGrup==kodegrup);
                                        if (win_chat != null)
                                        {
                                            // Indirect offers ask the user to accept and store a
                                            // null KodeIMG. Any other kind is shown as an image
                                            // whose KodeIMG is the transfer code.
                                            if (jenis.Equals(Setting_variabel._INDIRECT))
                                            {
                                                kommand = null;
                                                isipesan = "Someone want to share files to you. Do you want to accept this request?";
                                                win_chat.Window.AddPaketFILE(kodepesan, idasal, idtujuan, isipesan, logtime, logtime, logtime, kode, "", "", "", "", "");
                                            }
                                            else
                                            {
                                                kommand = kode;
                                                isipesan = "Image";
                                                win_chat.Window.AddPaketFILE(kodepesan, idasal, idtujuan, isipesan, logtime, logtime, logtime, kode, "", "", "", "",kode);
                                            }

                                        }
                                        else
                                        {
                                            if (jenis.Equals(Setting_variabel._INDIRECT))
                                            {
                                                kommand = null;
                                                isipesan = "Someone want to share files to you. Do you want to accept this request?";
                                            }
                                            else
                                            {
                                                kommand = kode;
                                                isipesan = "Image";
                                            }
                                        }

                                        // KodeFILE holds the transfer code, which the
                                        // UpdateTampilan methods and the RESP2P branch use to find
                                        // this row.
                                        EksekusiCommandSQLiteParam("insert into HistoryChat(KodeChat,SourceID,DestinationID,Pesan,Status,DeliveredTime,ReadTime,CreateDate,KodeIMG,CreateDateText,KodeFILE,KodeCompany,KodeGrup,IsRead) select * from (select ?,?,?,?,'D',?,?,?,?,?,?,?,?,0) as tmp  " +
                                            "where not exists (select * from HistoryChat where KodeChat=? ) ",
                                            kodepesan, idasal, idtujuan, isipesan, logtime.ToString(), logtime.ToString(), logtime.ToString(), kommand, waktuskrg, kode, kodecom, kodegrup, kodepesan);
                                    }
                                    else
                                    {
                                        System.Console.WriteLine("id user sama");

                                    }
                                    //JIKA tipe DIRECT, dan bukan paket sendiri
                                    if (jenis.Equals(Setting_variabel._DIRECT) && !idasal.Equals(Setting_variabel.UserID))
                                    {
                                        // Direct offers are answered automatically: a port from
                                        // 2000 to 59999 with no active listener is chosen and,
                                        // where UPnP works, forwarded.
                                        int port = ambil_random_port(2000, 60000);
                                        //coba NAT dulu
                                        BuatUpNP(port);
                                        
                                        //tunggu koneksi
                                        
                                        EksekusiListenP2PDirect(port, kode, idasal, kodecom, kodegrup);
                                        // EksekusiListenP2PDirect runs synchronously up to its
                                        // first await, which comes after listener.Start, so the
                                        // port is already listening when this reply goes out. The
                                        // reply carries act "1" and the port and goes to the
                                        // offerer's topic. The ids are swapped because
                                        // KirimPaketRESP2P takes kode, act and port before them.
                                        KirimPaketRESP2P(idasal, kode, "1", port + "", idtujuan, idasal, jenis,kodecom,kodegrup);
                                    }
                                }
                                catch (ArgumentException ex)
                                {
                                    Console.Write(ex.Message);
                                }


                            }
                        }
                        catch (ArgumentException)
                        { }
                    }
                }







                // Replies to this client's own file-share offers.
                r = new Regex("<STARTRESP2P>");
                string[] ls_pesanRESP2P = r.Split(pesan);
                if (ls_pesanRESP2P != null)
                {
                    for (int i = 0; i < ls_pesanRESP2P.Length; i++)
                    {
                        bool ada_resp2p = false;
                        try
                        {
                            if (ls_pesanRESP2P[i].Length >= 20)
                            {
                                String val = ls_pesanRESP2P[i].Substring(0, 20) + ls_pesanRESP2P[i].Substring(ls_pesanRESP2P[i].Length - 20, ls_pesanRESP2P[i].Length - (ls_pesanRESP2P[i].Length - 20));
                                ada_resp2p = Regex.IsMatch(val, @"[\w\W\s]*<RESP2P>[\w\W\s]*</RESP2P>[\w\W\s]*?");
                            }

                            if (ada_resp2p)
                            {
                                try
                                {
                                    // The port group accepts only digits, and <com> must follow
                                    // </port> directly, which is the layout KirimPaketRESP2P
                                    // writes.
                                    Regex regex_resp2p = new Regex(@"[\w\W\s]*<RESP2P>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_tujuan>([\w\W\s]*)</id_tujuan>[\w\W\s]*<kode>([\w\W\s]*)</kode>[\w\W\s]*<act>([\w\W\s]*)</act>[\w\W\s]*<alamat_ip>([\w\W\s]*)</alamat_ip>[\w\W\s]*<port>([0-9]*)</port>[0-9]*<com>([\w\W\s]*)</com>[\w\W\s]*<grup>([\w\W\s]*)</grup>[\w\W\s]*</RESP2P>[\w\W\s]*");
                                    string idasal = regex_resp2p.Match(ls_pesanRESP2P[i]).Groups[1].Value;
                                    string idtujuan = regex_resp2p.Match(ls_pesanRESP2P[i]).Groups[2].Value;
                                    string kode = regex_resp2p.Match(ls_pesanRESP2P[i]).Groups[3].Value;
                                    string aksi = regex_resp2p.Match(ls_pesanRESP2P[i]).Groups[4].Value;
                                    string alamatip = regex_resp2p.Match(ls_pesanRESP2P[i]).Groups[5].Value;
                                    string port = regex_resp2p.Match(ls_pesanRESP2P[i]).Groups[6].Value;
                                    string kodecom = regex_resp2p.Match(ls_pesanRESP2P[i]).Groups[7].Value;
                                    string kodegrup = regex_resp2p.Match(ls_pesanRESP2P[i]).Groups[8].Value;

                                    System.Console.WriteLine("kode:" + kode);
                                    System.Console.WriteLine("aksi:" + aksi);
                                    System.Console.WriteLine("alamat:" + alamatip);
                                    System.Console.WriteLine("port:" + port);

                                    //mulai kirim file dalam antrian
                                    if (aksi.Equals("1"))
                                    {

                                        //mulai kirim 
                                        Model_P2P cari = Setting_variabel.list_antrian_P2P.Find(bk => bk.Kode == kode);
                                        // Only act "1" starts a send, and only when a queued
                                        // transfer has this kode. The target address comes from
                                        // <alamat_ip> and must parse as an IP address, or
                                        // EksekusiKirimP2P returns without sending. An empty port
                                        // makes int.Parse throw, ending the handler in the outer
                                        // catch.
                                        if (cari != null)
                                        {
                                            System.Console.WriteLine("MULAI EKSEKUSI KIRIM FILE");
                                            // Fire-and-forget: the async void send carries on
                                            // after this handler returns.
                                            EksekusiKirimP2P(cari.Path, alamatip, int.Parse(port), kode,idasal,kodecom,kodegrup);
                                        }
                                        else
                                        {
                                            System.Console.WriteLine("GAK NEMU KODENYA");
                                        }

                                    }
                                    else
                                    {
                                        System.Console.WriteLine("DITOLAK");
                                    }

                                    //update db
                                    EksekusiCommandSQLiteParam("update HistoryChat set AksiP2P=? where KodeFILE=?", aksi, kode);
                                    //update tampilan
                                    Model_Window_Chat win_chat = Setting_variabel.list_window_chat.Find(bk => bk.UserIDTujuan == idasal && bk.KodeCompany == kodecom && bk.KodeGrup == kodegrup);
                                    // Every act value, accepted or not, is stored in AksiP2P for
                                    // the transfer's row and shown in the responder's plain chat
                                    // window.
                                    if (win_chat != null)
                                    {
                                        win_chat.Window.UpdateAksiP2P(kode, aksi);
                                    }
                                    else
                                    {

                                    }


                                }
                                catch (ArgumentException ex)
                                {
                                    Console.Write(ex.Message);
                                }


                            }
                        }
                        catch (ArgumentException)
                        { }
                    }
                }






                //data permintaan friend request
                bool ada_freq = false;
                // FREQ and the kinds after it are matched against the whole decompressed message.
                // They are recognised only when the tag pair falls within its first and last 20
                // characters, for example a message that starts with <FREQ> and ends with </FREQ>.
                try
                {
                    if (pesan.Length >= 20)
                    {
                        String val = pesan.Substring(0, 20) + pesan.Substring(pesan.Length - 20, pesan.Length - (pesan.Length - 20));
                        ada_freq = Regex.IsMatch(val, @"[\w\W\s]*<FREQ>[\w\W\s]*</FREQ>[\w\W\s]*?");
                    }

                    if (ada_freq)
                    {
                        string sourceid = "";
                        string destinationid = "";
                        string status = "";
                        string nama = "";

                        bool freq_lengkap = false;
                        try
                        {
                           freq_lengkap = Regex.IsMatch(pesan, @"[\w\W\s]*<FREQ>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_tujuan>([\w\W\s]*)</id_tujuan>[\w\W\s]*<status_req>([\w\W\s]*)</status_req>[\w\W\s]*<nama>([\w\W\s]*)</nama>[\w\W\s]*</FREQ>[\w\W\s]*?");
                            if (freq_lengkap)
                            {
                                try
                                {
                                    Regex regex_freq = new Regex(@"[\w\W\s]*<FREQ>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_tujuan>([\w\W\s]*)</id_tujuan>[\w\W\s]*<status_req>([\w\W\s]*)</status_req>[\w\W\s]*<nama>([\w\W\s]*)</nama>[\w\W\s]*</FREQ>[\w\W\s]*?");
                                    sourceid = regex_freq.Match(pesan).Groups[1].Value;
                                    destinationid = regex_freq.Match(pesan).Groups[2].Value;
                                    status = regex_freq.Match(pesan).Groups[3].Value;
                                    nama = regex_freq.Match(pesan).Groups[4].Value;

                                    // Only REQ and ACP raise AdaUpdateFriendRequest, with
                                    // UserIDTujuanBuatRefreshAja null; any other status is only
                                    // logged.
                                    if (status == "REQ")
                                    {
                                        
                                        System.Console.WriteLine("in friend request");
                                        AdaUpdateFriendRequestArgs i = new AdaUpdateFriendRequestArgs();
                                        i.UserID = sourceid;
                                        i.Nama = nama;
                                        i.UserIDTujuanBuatRefreshAja = null;
                                        i.StatusRequest = status;

                                        OnAdaUpdateFriendRequest(i);
                                    }
                                    else if (status == "ACP")
                                    {
                                        
                                        System.Console.WriteLine("accept friend request");
                                        AdaUpdateFriendRequestArgs i = new AdaUpdateFriendRequestArgs();
                                        i.UserID = sourceid;
                                        i.Nama = nama;
                                        i.UserIDTujuanBuatRefreshAja = null;
                                        i.StatusRequest = status;

                                        OnAdaUpdateFriendRequest(i);
                                    }
                                    else
                                    {
                                        System.Console.WriteLine("delete friend request");

                                    }








                                }
                                catch (ArgumentException)
                                { }
                            }
                        }
                        catch(Exception)
                        {

                        }


                    }
                }
                catch (ArgumentException)
                { }
                //acptt
                bool ada_acptt = false;
                try
                {
                    if (pesan.Length >= 20)
                    {
                        String val = pesan.Substring(0, 20) + pesan.Substring(pesan.Length - 20, pesan.Length - (pesan.Length - 20));
                        ada_acptt = Regex.IsMatch(val, @"[\w\W\s]*<ACPTT>[\w\W\s]*</ACPTT>[\w\W\s]*?");
                    }


                    if (ada_acptt)
                    {
                        string kode;
                        string id_asal;
                        string id_tujuan;
                        string app_tujuan;
                        string type;
                        string deskripsi;
                        string paket;
                        string tgl;

                        bool result2 = false;
                        try
                        {
                            // A full check before extraction. It requires </type><des> and
                            // </des><paket> to be adjacent, matching KirimPaketACPTT.
                            result2 = Regex.IsMatch(pesan, @"[\w\W\s]*<ACPTT>[\w\W\s]*<kode>([\w\W\s]*)</kode>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_tujuan>([\w\W\s]*)</id_tujuan>[\w\W\s]*<app_tujuan>([\w\W\s]*)</app_tujuan>[\w\W\s]*<type>([\w\W\s]*)</type><des>([\w\W\s]*)</des><paket>([\w\W\s]*)</paket>[\w\W\s]*<date>([\w\W\s]*)</date>[\w\W\s]*</ACPTT>[\w\W\s]*");
                            if (result2)
                            {
                                try
                                {
                                    Regex regex_acptt = new Regex(@"[\w\W\s]*<ACPTT>[\w\W\s]*<kode>([\w\W\s]*)</kode>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_tujuan>([\w\W\s]*)</id_tujuan>[\w\W\s]*<app_tujuan>([\w\W\s]*)</app_tujuan>[\w\W\s]*<type>([\w\W\s]*)</type><des>([\w\W\s]*)</des><paket>([\w\W\s]*)</paket>[\w\W\s]*<date>([\w\W\s]*)</date>[\w\W\s]*</ACPTT>[\w\W\s]*");
                                    kode = regex_acptt.Match(pesan).Groups[1].Value;
                                    id_asal = regex_acptt.Match(pesan).Groups[2].Value;
                                    id_tujuan = regex_acptt.Match(pesan).Groups[3].Value;
                                    app_tujuan = regex_acptt.Match(pesan).Groups[4].Value;
                                    type = regex_acptt.Match(pesan).Groups[5].Value;
                                    deskripsi = regex_acptt.Match(pesan).Groups[6].Value;
                                    paket = regex_acptt.Match(pesan).Groups[7].Value;
                                    tgl = regex_acptt.Match(pesan).Groups[8].Value;

                                    DateTime logtime = DateTime.Now;
                                    string formatx = "yyyy-MM-dd HH:mm:ss.fff";
                                    string waktuskrg = logtime.ToString(formatx);

                                    // Stored in ACP with Status 'D' unless KodeACP already exists,
                                    // so a redelivery adds no duplicate row. Both type branches
                                    // below then raise the same event with the code and the
                                    // embedded paket.
                                    EksekusiCommandSQLiteParam("insert into ACP (KodeACP,SourceID,DestinationID,Tipe,Deskripsi,Paket,CreateDateText,Status) select * from (select ?,?,?,?,?,?,?,'D') as tmp  " +
                                            "where not exists (select * from ACP where KodeACP=?) limit 1;  ",
                                            kode, id_asal, id_tujuan, type, deskripsi, paket, waktuskrg, kode);


                                    //data masuk jadi harus dikerjakan

                                    //cek tipe paketnya apa
                                    //tipe 1 = grup member
                                    if (type.Equals("1"))
                                    {

                                        AdaPaketACP_Utama_Args isi = new AdaPaketACP_Utama_Args();
                                        isi.KodeACP = kode; 
                                        isi.Paket = paket;
                                        OnAdaPaketACP(isi);
                                        //yang lain di customer saja
                                    }
                                    else
                                    {
                                        AdaPaketACP_Utama_Args isi = new AdaPaketACP_Utama_Args();
                                        isi.KodeACP = kode;
                                        isi.Paket = paket;
                                        OnAdaPaketACP(isi);
                                    }

                                }
                                catch (ArgumentException)
                                { }
                            }
                        }
                        catch(Exception)
                        {

                        }


                    }
                }
                catch (ArgumentException)
                { }



                //APROVRES
                bool ada_aprovres = false;
                try
                {
                    if (pesan.Length >= 20)
                    {
                        String val = pesan.Substring(0, 20) + pesan.Substring(pesan.Length - 20, pesan.Length - (pesan.Length - 20));
                        ada_aprovres = Regex.IsMatch(val, @"[\w\W\s]*<APROVRES>[\w\W\s]*</APROVRES>[\w\W\s]*?");
                    }


                    if (ada_aprovres)
                    {

                        string transid = "";
                        string id_asal = "";
                        string id_dest = "";
                        string status = "";
                        string emailapprove = "";
                        string namaapprove = "";

                        bool result3 = false;
                        try
                        {
                            result3 = Regex.IsMatch(pesan, @"[\w\W\s]*<APROVRES>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_dest>([\w\W\s]*)</id_dest>[\w\W\s]*<status>([\w\W\s]*)</status>[\w\W\s]*</APROVRES>[\w\W\s]*?");
                            if (result3)
                            {
                                try
                                {
                                    // email and nama form an optional trailing pair. When absent,
                                    // groups 5 and 6 are empty strings, so Email and Nama arrive
                                    // empty.
                                    Regex regex_aprovres = new Regex(@"[\w\W\s]*<APROVRES>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*<id_asal>([\w\W\s]*)</id_asal>[\w\W\s]*<id_dest>([\w\W\s]*)</id_dest>[\w\W\s]*<status>([\w\W\s]*)</status>(?:[\w\W\s]*<email>([\w\W\s]*)</email>[\w\W\s]*<nama>([\w\W\s]*)</nama>)?[\w\W\s]*</APROVRES>[\w\W\s]*?");
                                    transid = regex_aprovres.Match(pesan).Groups[1].Value;
                                    id_asal = regex_aprovres.Match(pesan).Groups[2].Value;
                                    id_dest = regex_aprovres.Match(pesan).Groups[3].Value;
                                    status = regex_aprovres.Match(pesan).Groups[4].Value;
                                    emailapprove = regex_aprovres.Match(pesan).Groups[5].Value;
                                    namaapprove = regex_aprovres.Match(pesan).Groups[6].Value;

                                    AdaPaketApproval_Utama_Args isi = new AdaPaketApproval_Utama_Args();
                                    isi.KodeApproval = transid;
                                    isi.SourceID = id_asal;
                                    isi.DestinationID = id_dest;
                                    isi.Status = status;
                                    isi.Email = emailapprove;
                                    isi.Nama = namaapprove;
                                    
                                    OnAdaPaketApproval(isi);

                                }
                                catch (ArgumentException)
                                { }
                            }
                        }
                        catch (Exception)
                        {

                        }


                    }
                }
                catch (ArgumentException)
                { }

                //paket ACK approval request
                bool ada_ackaprovreqdr = false;
                try
                {
                    if (pesan.Length >= 20)
                    {
                        String val = pesan.Substring(0, 20) + pesan.Substring(pesan.Length - 20, pesan.Length - (pesan.Length - 20));
                        ada_ackaprovreqdr = Regex.IsMatch(val, @"[\w\W\s]*<ACKAPROVREQDR>[\w\W\s]*</ACKAPROVREQDR>[\w\W\s]*?");
                    }


                    if (ada_ackaprovreqdr)
                    {

                        string transid = "";

                        bool result4 = false;
                        try
                        {
                            result4 = Regex.IsMatch(pesan, @"[\w\W\s]*<ACKAPROVREQDR>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*</ACKAPROVREQDR>[\w\W\s]*?");
                            if (result4)
                            {
                                try
                                {
                                    // Only transid is extracted; the event also carries the whole
                                    // decompressed message as Paket.
                                    Regex regex_ackaprovreqdr = new Regex(@"[\w\W\s]*<ACKAPROVREQDR>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*</ACKAPROVREQDR>[\w\W\s]*?");
                                    transid = regex_ackaprovreqdr.Match(pesan).Groups[1].Value;
                                    
                                    AdaPaketACKAPROVREQDR_Utama_Args isi = new AdaPaketACKAPROVREQDR_Utama_Args();
                                    isi.TransID = transid;
                                    isi.Paket = pesan;
                                    
                                    OnAdaPaketACKapproval(isi);

                                }
                                catch (ArgumentException)
                                { }
                            }
                        }
                        catch (Exception)
                        {

                        }


                    }
                }
                catch (ArgumentException)
                { }

                //paket ACK approval status
                bool ada_ackaprovstatdr = false;
                try
                {
                    if (pesan.Length >= 20)
                    {
                        String val = pesan.Substring(0, 20) + pesan.Substring(pesan.Length - 20, pesan.Length - (pesan.Length - 20));
                        ada_ackaprovstatdr = Regex.IsMatch(val, @"[\w\W\s]*<ACKAPROVSTATDR>[\w\W\s]*</ACKAPROVSTATDR>[\w\W\s]*?");
                    }


                    if (ada_ackaprovstatdr)
                    {

                        string transid = "";

                        bool result5 = false;
                        try
                        {
                            result5 = Regex.IsMatch(pesan, @"[\w\W\s]*<ACKAPROVSTATDR>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*</ACKAPROVSTATDR>[\w\W\s]*?");
                            if (result5)
                            {
                                try
                                {
                                    // Same handling as the request ACK: only transid is extracted,
                                    // and the whole message goes out as Paket.
                                    Regex regex_ackaprovstatdr = new Regex(@"[\w\W\s]*<ACKAPROVSTATDR>[\w\W\s]*<transid>([\w\W\s]*)</transid>[\w\W\s]*</ACKAPROVSTATDR>[\w\W\s]*?");
                                    transid = regex_ackaprovstatdr.Match(pesan).Groups[1].Value;

                                    AdaPaketACKAPROVSTATDR_Utama_Args isi = new AdaPaketACKAPROVSTATDR_Utama_Args();
                                    isi.TransID = transid;
                                    isi.Paket = pesan;

                                    OnAdaPaketACKSTATapproval(isi);

                                }
                                catch (ArgumentException)
                                { }
                            }
                        }
                        catch (Exception)
                        {

                        }


                    }
                }
                catch (ArgumentException)
                { }

                //paket signout
                try
                {
                    // Sign-out is recognised only in a message of 9 to 14 characters, for example
                    // exactly "#SIGNOUT#" (9 characters). A marker inside a longer message is
                    // ignored.
                    if (pesan.Length >= 9 && pesan.Length < 15)
                    {
                        bool ada_signout = Regex.IsMatch(pesan, @"[\w\W\s]*#SIGNOUT#[\w\W\s]*?");
                        if (ada_signout)
                        {
                            AdaPaketSIGNOUTArgs i = new AdaPaketSIGNOUTArgs();
                            i.IsSignout = true;
                            OnAdaPaketSIGNOUT(i);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            catch (System.InvalidCastException)
            {
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Raised for each outgoing chat KirimPaketSEND stores (Status 'P') and each incoming chat
        /// stored here (Status 'D').
        /// </summary>
        public event AdaUpdateChatBaruEventHandler AdaUpdateChatBaru;
        /// <summary>
        /// Each On* raiser checks for subscribers first, because invoking a null delegate would
        /// throw.
        /// </summary>
        protected virtual void OnAdaUpdateChatBaru(AdaUpdateChatBaruArgs e)
        {
            if (AdaUpdateChatBaru != null)
                AdaUpdateChatBaru(this, e);
        }
        /// <summary>
        /// Raised after a FREQ publish, and for incoming REQ or ACP friend packets.
        /// </summary>
        public event AdaUpdateFriendRequestEventHandler AdaUpdateFriendRequest;
        protected virtual void OnAdaUpdateFriendRequest(AdaUpdateFriendRequestArgs e)
        {
            if (AdaUpdateFriendRequest != null)
                AdaUpdateFriendRequest(this, e);
        }
        /// <summary>
        /// Raised once per POST packet, after HistoryChat.Status has been updated.
        /// </summary>
        public event AdaUpdateStatusChatEventHandler AdaUpdateStatusChat;
        protected virtual void OnAdaUpdateStatusChat(AdaUpdateStatusChatArgs e)
        {
            if (AdaUpdateStatusChat != null)
                AdaUpdateStatusChat(this, e);
        }
        /// <summary>
        /// Raised only from the broker client's ConnectionClosed callback.
        /// </summary>
        public event KoneksiPutusEventHandler AdaKoneksiPutus;
        protected virtual void OnKoneksiPutus(KoneksiPutusArgs e)
        {
            if (AdaKoneksiPutus != null)
                AdaKoneksiPutus(this, e);
        }

        /// <summary>
        /// Raised with IsGagal false after a successful connect and with true on any exception in
        /// StartKoneksi. One call can raise both if a step after the connect throws.
        /// </summary>
        public event KoneksiGagalKonekEventHandler AdaKoneksiGagalKonek;
        protected virtual void OnKoneksiGagalKonek(KoneksiGagalKonekArgs e)
        {
            if (AdaKoneksiGagalKonek != null)
                AdaKoneksiGagalKonek(this, e);
        }
        /// <summary>
        /// Raised for an empty user id in StartKoneksi and for a short #SIGNOUT# message.
        /// </summary>
        public event AdaPaketSIGNOUTEventHandler AdaPaketSIGNOUT;
        protected virtual void OnAdaPaketSIGNOUT(AdaPaketSIGNOUTArgs e)
        {
            if (AdaPaketSIGNOUT != null)
                AdaPaketSIGNOUT(this, e);
        }

        /// <summary>
        /// Raised for each ACPTT packet that passes the full regex check, whatever its type.
        /// </summary>
        public event AdaPaketACP_UtamaEventHandler AdaPaketACP;
        protected virtual void OnAdaPaketACP(AdaPaketACP_Utama_Args e)
        {
            if (AdaPaketACP != null)
                AdaPaketACP(this, e);
        }
        /// <summary>
        /// Raised for each APROVRES packet that passes the full regex check.
        /// </summary>
        public event AdaPaketApproval_UtamaEventHandler AdaPaketApproval;
        protected virtual void OnAdaPaketApproval(AdaPaketApproval_Utama_Args e)
        {
            if (AdaPaketApproval != null)
                AdaPaketApproval(this, e);
        }
        /// <summary>
        /// Raised for ACKAPROVREQDR packets, carrying the transid and the whole message.
        /// </summary>
        public event AdaPaketACKApproval_UtamaEventHandler AdaPaketACKApproval;
        protected virtual void OnAdaPaketACKapproval(AdaPaketACKAPROVREQDR_Utama_Args e)
        {
            if (AdaPaketACKApproval != null)
                AdaPaketACKApproval(this, e);
        }
        /// <summary>
        /// Raised for ACKAPROVSTATDR packets, carrying the transid and the whole message.
        /// </summary>
        public event AdaPaketACKSTATApproval_UtamaEventHandler AdaPaketACKSTATApproval;
        protected virtual void OnAdaPaketACKSTATapproval(AdaPaketACKAPROVSTATDR_Utama_Args e)
        {
            if (AdaPaketACKSTATApproval != null)
                AdaPaketACKSTATApproval(this, e);
        }


        #region publik class
        /// <summary>
        /// Row shape for sqlite-net, which maps query columns to properties by name, so these names
        /// must match the selected columns of the unsent-chat queries.
        /// </summary>
        public class IsiChatBelumTerkirim
        {
            public string KodeChat { set; get; }
            public string SourceID { set; get; }
            public string DestinationID { set; get; }
            public string Pesan { set; get; }
            public string CreateDateText { set; get; }
            public string KodeCompany { set; get; }
            public string KodeGrup { set; get; }
            public String Nama { set; get; }
            public IsiChatBelumTerkirim()
            {
            }

        }
        /// <summary>
        /// Filled from the KodeGrup and Tgl column aliases in RequestPaketDariGrup's SQL.
        /// </summary>
        public class IsiRequestPaketGrup
        {
            public string KodeGrup { set; get; }
            public string Tgl { set; get; }
            public IsiRequestPaketGrup()
            {
            }

        }
        /// <summary>
        /// Filled from the UserID, KodeCompanyX and Tgl aliases in RequestPaketDariTC's SQL.
        /// </summary>
        public class IsiRequestPaketTC
        {
            public string UserID { set; get; }
            public string KodeCompanyX { set; get; }
            public string Tgl { set; get; }
            public IsiRequestPaketTC()
            {
            }

        }
        #endregion
        private delegate void SetTextCallback(String text);
    }
}
