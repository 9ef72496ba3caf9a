// Wire protocol of the peer-to-peer link (all text UTF-8, fields split by '|'):
//
// p2p server, TCP to ServerEndpoint, one line per packet:
//   client -> server  REG|<id>|<name>|<udp port>|<tcp receiver port>   once, right after connecting
//                     PING                                             every 10 s (keep-alive)
//   server -> client  ADD|<id>|<name>|<ip>|<udp port>   a peer; the list of peers comes as ADD lines
//                     UPD|<id>|<name>|<ip>|<udp port>   a peer changed
//                     DEL|<id>                          a peer left
//                     any other line (e.g. PING) is ignored
// peers, one UDP datagram per packet:
//   MSG|<sender id>|<from>|<to>|<text>   a Message; the text may hold '|' and line breaks. Marked texts:
//       "#DIR#" + file names one a line      the answer to a directory request
//       "#HOUR#<id>|<id tujuan>|<status>|<jam>|<name>"   remote-session hours: status REQ asks,
//                                            any other status (ACCEPT, DECLINE) answers
//       "#QUIT#", "#QUIT_KILL#"             the remote session ends
//   DIR|<id>|<id tujuan>|<status>        directory request; status REQ is answered with a #DIR# MSG
//   CONN|<id>|<name>                     a peer opens a connection; answered CONNACK|<id>|<name>
// local TCP receiver, one connection per transfer, records written with a BinaryWriter until the
// sender closes:
//   'F' Int64 size, String name, size bytes   a file, saved as C:\tmp\<name>
//   'S' Int32 length, length bytes            a screen frame (image file bytes)
using Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WelveTo.Model.direktori;

namespace WelveTo.p2p
{
    /// <summary>
    /// The link to the p2p server (registration, list of peers, keep-alive), the UDP socket for
    /// peers and the local TCP receiver. All events are raised on background threads.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// The marker texts checked in MSG packets; FolderTerima is both where received files are
        /// stored and the folder listed for directory requests.
        /// </summary>
        private const string MarkerDir = "#DIR#";
        private const string MarkerHour = "#HOUR#";
        private const string FolderTerima = @"C:\tmp";

        /// <summary>
        /// Must be set before the first ConnectOrDisconnect, because Sambung reads its address and
        /// port.
        /// </summary>
        public IPEndPoint ServerEndpoint { get; set; }
        /// <summary>
        /// Its ID and Name go out in REG, in every MSG and in CONNACK.
        /// </summary>
        public ClientInfo LocalClientInfo { get; set; }

        public event EventHandler OnServerConnect;
        public event EventHandler OnServerDisconnect;
        public event EventHandler<string> OnResultsUpdate;
        public event EventHandler<ClientInfo> OnClientAdded;
        public event EventHandler<ClientInfo> OnClientUpdated;
        public event EventHandler<ClientInfo> OnClientRemoved;
        public event EventHandler<ClientInfo> OnClientConnection;
        public event EventHandler<MessageReceivedEventArgs> OnMessageReceived;
        public event ClientElapsedEventHandler OnClientConnectionGagal;
        public event ClientElapsedEventHandler OnClientConnectionSukses;
        public event EventHandler<RequestDIRArgs> PackageReceived;
        public event EventHandler<PesanTCPbaruArgs> OnPesanTCPbaruReceived;
        public event EventHandler<RequestKonekHourArgs> OnReqHourREQ;
        public event EventHandler<RequestKonekHourArgs> OnReqHourRES;
        public event EventHandler OnPenerimaP2PPutus;
        // No sending side of a transfer exists in this client, so these two are never raised.
        public event EventHandler OnPengirimP2PPutus;
        public event EventHandler<ProgressKirimArgs> OnProgressKirimReceived;
        public event EventHandler<ProgressTerimaArgs> OnProgressTerimaReceived;
        public event EventHandler OnClearProgressTerimaReceive;
        public event AdaDataMasukEventHandler OnTambahLogTerimaReceived;
        public event EventHandler OnClearLogTerimaReceived;
        public event EventHandler<bool> OnSetSudahOrBelumTransferSemuaReceived;
        public event EventHandler OnAdaFileTerimaReceived;

        /// <summary>
        /// Guards server, udp and penerima across ConnectOrDisconnect, BacaServer and
        /// KillServerTCPPenerima; peers, koneksiPenerima and portUPnP use their own locks.
        /// </summary>
        private readonly object kunci = new object();
        private TcpClient server;
        private Timer keepAlive;
        private UdpClient udp;
        private TcpListener penerima;
        private readonly List<TcpClient> koneksiPenerima = new List<TcpClient>();
        /// <summary>
        /// Peers by ID, filled from the server's ADD and UPD lines and from CONN packets, and
        /// emptied when the server link closes.
        /// </summary>
        private readonly Dictionary<long, ClientInfo> peers = new Dictionary<long, ClientInfo>();
        /// <summary>
        /// Every port mapped through UPnP since the last ClearUpUPnP, across reconnects.
        /// </summary>
        private readonly List<int> portUPnP = new List<int>();

        public Client()
        {
            // The ID is eight random bytes of a new GUID read as a long, with the sign bit masked
            // off so it is never negative.
            LocalClientInfo = new ClientInfo
            {
                Name = Environment.MachineName,
                ID = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue
            };
        }

        /// <summary>
        /// Connects when not connected, else disconnects. A failed connect leaves the client
        /// disconnected and raises OnServerDisconnect, so the caller's retry can call it again.
        /// </summary>
        public void ConnectOrDisconnect()
        {
            // Filled only by a successful connect; it stays null after a disconnect or a failed
            // connect, and both of those take the disconnect path below.
            TcpClient tersambung = null;
            lock (kunci)
            {
                if (server != null)
                {
                    TutupServer();
                    // The field is cleared before Close so that BacaUdp, which compares udp with
                    // its own socket, ends instead of retrying.
                    UdpClient u = udp;
                    udp = null;
                    u?.Close();
                    // Monitor locks are re-entrant, so KillServerTCPPenerima's own lock on kunci
                    // does not block here.
                    KillServerTCPPenerima();
                }
                else
                {
                    tersambung = Sambung();
                }
            }
            // Events are raised after the lock is released, so handlers run without kunci held.
            if (tersambung == null)
            {
                OnResultsUpdate?.Invoke(this, "Disconnected from p2p server");
                OnServerDisconnect?.Invoke(this, EventArgs.Empty);
                return;
            }
            OnResultsUpdate?.Invoke(this, "Connected to p2p server " + ServerEndpoint);
            OnServerConnect?.Invoke(this, EventArgs.Empty);
            // One reader thread per connection; it gets this TcpClient so it can later tell
            // whether the link it read is still the current one.
            new Thread(() => BacaServer(tersambung)) { IsBackground = true }.Start();
        }

        private TcpClient Sambung()
        {
            TcpClient tcp = new TcpClient();
            try
            {
                // The UDP socket and the receiver survive a failed server connect and are reused
                // on the next attempt.
                if (udp == null)
                {
                    // Port 0 lets the OS choose the port, and the chosen port is what REG
                    // announces.
                    UdpClient u = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
                    udp = u;
                    new Thread(() => BacaUdp(u)) { IsBackground = true }.Start();
                }
                if (penerima == null)
                {
                    MulaiPenerima();
                }
                // If the connect does not finish within 5 s, the attempt counts as failed and the
                // catch closes the TcpClient.
                if (!tcp.ConnectAsync(ServerEndpoint.Address, ServerEndpoint.Port).Wait(5000))
                {
                    throw new TimeoutException("no answer from " + ServerEndpoint);
                }
                // No byte-order mark and a bare "\n", so the server's first line begins exactly
                // with "REG".
                StreamWriter writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                // Example: "REG|123|PC1|50123|50124", where the last two fields are this client's
                // UDP port and TCP receiver port.
                writer.WriteLine("REG|" + LocalClientInfo.ID + "|" + LocalClientInfo.Name + "|" + ((IPEndPoint)udp.Client.LocalEndPoint).Port + "|" + ((IPEndPoint)penerima.LocalEndpoint).Port);
                // The first PING goes out after 10 s, then one every 10 s; a failed write closes
                // the socket, which ends BacaServer's read and leads to the disconnect events.
                keepAlive = new Timer(_ =>
                {
                    try { writer.WriteLine("PING"); }
                    catch (Exception) { tcp.Close(); }
                }, null, 10000, 10000);
                // Set only after every step has succeeded, so a failure leaves server null and the
                // next ConnectOrDisconnect tries to connect again.
                server = tcp;
                return tcp;
            }
            catch (Exception e)
            {
                Console.WriteLine("p2p connect: " + e.Message);
                tcp.Close();
                return null;
            }
        }

        /// <summary>
        /// Called with kunci held; the peer list is emptied because its entries came from this
        /// server link.
        /// </summary>
        private void TutupServer()
        {
            keepAlive?.Dispose();
            keepAlive = null;
            server.Close();
            server = null;
            lock (peers) peers.Clear();
        }

        private void BacaServer(TcpClient tcp)
        {
            try
            {
                StreamReader reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                string baris;
                // ReadLine returns null when the server closes the connection; a malformed line
                // throws inside ProsesBarisServer and also ends the loop, dropping the link.
                while ((baris = reader.ReadLine()) != null)
                {
                    ProsesBarisServer(baris.Split('|'));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("p2p server link: " + e.Message);
            }
            lock (kunci)
            {
                // A link closed by ConnectOrDisconnect has already raised its events there.
                if (server != tcp) return;
                TutupServer();
            }
            OnResultsUpdate?.Invoke(this, "Disconnected from p2p server");
            OnServerDisconnect?.Invoke(this, EventArgs.Empty);
        }

        private void ProsesBarisServer(string[] f)
        {
            if (f[0] == "DEL")
            {
                ClientInfo lama;
                lock (peers)
                {
                    // An ID not in the list is ignored without events; a non-numeric ID throws
                    // FormatException.
                    if (peers.TryGetValue(long.Parse(f[1]), out lama)) peers.Remove(lama.ID);
                }
                if (lama == null) return;
                OnClientRemoved?.Invoke(this, lama);
                OnResultsUpdate?.Invoke(this, "Peer left: " + lama.Name);
                return;
            }
            // Any other first field, such as PING, is skipped.
            if (f[0] != "ADD" && f[0] != "UPD") return;
            ClientInfo info = new ClientInfo { ID = long.Parse(f[1]), Name = f[2], EndPoint = new IPEndPoint(IPAddress.Parse(f[3]), int.Parse(f[4])) };
            // ADD and UPD both replace any entry with the same ID.
            lock (peers) peers[info.ID] = info;
            if (f[0] == "ADD") OnClientAdded?.Invoke(this, info);
            else OnClientUpdated?.Invoke(this, info);
            OnResultsUpdate?.Invoke(this, "Peer online: " + info.Name);
        }

        public void SendMessageUDP(Message message, IPEndPoint endpoint)
        {
            // The text is sent as is; the receiver splits the packet into at most five fields, so
            // a '|' inside the text survives.
            KirimUdp("MSG|" + LocalClientInfo.ID + "|" + message.From + "|" + message.To + "|" + message.Text, endpoint);
        }

        /// <summary>
        /// Sends a directory request to the peer idTujuan of the server's list; the peer answers
        /// a "REQ" with its listing as a #DIR# message.
        /// </summary>
        public void KirimReqAmbilDirektory(long id, long idTujuan, string status)
        {
            ClientInfo tujuan;
            // A peer missing from the list gets nothing; only a console line is written.
            lock (peers) peers.TryGetValue(idTujuan, out tujuan);
            if (tujuan == null)
            {
                Console.WriteLine("p2p: peer " + idTujuan + " is not in the list");
                return;
            }
            KirimUdp("DIR|" + id + "|" + idTujuan + "|" + status, tujuan.EndPoint);
        }

        private void KirimUdp(string paket, IPEndPoint endpoint)
        {
            // A local copy, because ConnectOrDisconnect may set udp to null on another thread
            // between the check and the send.
            UdpClient u = udp;
            // SendMessageUDP passes this exception on to its own callers.
            if (u == null) throw new InvalidOperationException("p2p link is not connected");
            byte[] data = Encoding.UTF8.GetBytes(paket);
            u.Send(data, data.Length, endpoint);
        }

        private void BacaUdp(UdpClient u)
        {
            while (true)
            {
                // Receive overwrites this with the sender's address.
                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = u.Receive(ref remoteEP);
                }
                catch (SocketException)
                {
                    // Windows reports an unreachable earlier send on the next receive; only a
                    // closed socket ends the loop.
                    if (udp == u) continue;
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                // A bad datagram is logged and skipped, and the loop keeps receiving.
                try
                {
                    // At most five fields: "MSG|1|A|B|x|y" gives the text "x|y".
                    ProsesPaketUdp(Encoding.UTF8.GetString(data).Split(new[] { '|' }, 5), remoteEP);
                }
                catch (Exception e)
                {
                    Console.WriteLine("p2p udp: " + e.Message);
                }
            }
        }

        private void ProsesPaketUdp(string[] f, IPEndPoint remoteEP)
        {
            // Any other first field, CONNACK included, is dropped.
            if (f[0] == "MSG")
            {
                TerimaMessage(long.Parse(f[1]), new Message(f[2], f[3], f[4]), remoteEP);
            }
            else if (f[0] == "DIR")
            {
                TerimaReqDirektory(new RequestDIRArgs(long.Parse(f[1]), long.Parse(f[2]), f[3]), remoteEP);
            }
            else if (f[0] == "CONN")
            {
                TerimaKoneksiPeer(new ClientInfo { ID = long.Parse(f[1]), Name = f[2], EndPoint = remoteEP });
            }
        }

        private void TerimaMessage(long idPengirim, Message message, IPEndPoint remoteEP)
        {
            ClientInfo pengirim;
            // An unknown sender is reported with a ClientInfo built from its ID, its From name and
            // the datagram's source endpoint.
            lock (peers) peers.TryGetValue(idPengirim, out pengirim);
            OnMessageReceived?.Invoke(this, new MessageReceivedEventArgs(pengirim ?? new ClientInfo { ID = idPengirim, Name = message.From, EndPoint = remoteEP }, message, remoteEP));
            // OnMessageReceived is raised first for every message, so handlers of the hour events
            // can rely on what it recorded.
            if (!message.Text.StartsWith(MarkerHour)) return;
            // "#HOUR#5|9|REQ|2|PC1" splits into 5, 9, "REQ", 2 and "PC1"; a bad number throws
            // after OnMessageReceived has already been raised, and BacaUdp logs the error.
            string[] h = message.Text.Substring(MarkerHour.Length).Split(new[] { '|' }, 5);
            RequestKonekHourArgs hour = new RequestKonekHourArgs(long.Parse(h[0]), long.Parse(h[1]), h[2], int.Parse(h[3]), h[4]);
            // Only the exact status "REQ" counts as a request; every other status is passed on as
            // an answer.
            if (hour.Status == "REQ") OnReqHourREQ?.Invoke(this, hour);
            else OnReqHourRES?.Invoke(this, hour);
        }

        private void TerimaReqDirektory(RequestDIRArgs request, IPEndPoint remoteEP)
        {
            // Raised for every directory packet, whether request or answer.
            PackageReceived?.Invoke(this, request);
            if (request.Status != "REQ") return;
            // If listing fails, the reply is a bare "#DIR#", which the peer reads as an empty
            // listing.
            string daftar = "";
            try
            {
                // Entry names of FolderTerima joined by '\n', the same separator the #DIR# handler
                // splits on.
                daftar = string.Join("\n", new ItemProvider().GetItemsString(FolderTerima).Select(item => item.Name));
            }
            catch (Exception e)
            {
                Console.WriteLine("p2p listing: " + e.Message);
            }
            ClientInfo peminta;
            lock (peers) peers.TryGetValue(request.ID, out peminta);
            // The reply goes to the datagram's source endpoint; To is "" when the requester is not
            // in the peer list.
            SendMessageUDP(new Message(LocalClientInfo.Name, peminta == null ? "" : peminta.Name, MarkerDir + daftar), remoteEP);
        }

        private void TerimaKoneksiPeer(ClientInfo peer)
        {
            // The endpoint the peer really reached us from replaces the one the server listed.
            lock (peers) peers[peer.ID] = peer;
            // Raised before the CONNACK is sent.
            OnClientConnection?.Invoke(this, peer);
            bool terjawab = false;
            try
            {
                // Success only means the datagram was handed to the socket; UDP gives no sign that
                // the peer received it.
                KirimUdp("CONNACK|" + LocalClientInfo.ID + "|" + LocalClientInfo.Name, peer.EndPoint);
                terjawab = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("p2p connection to " + peer.Name + ": " + e.Message);
            }
            // The same arguments go to whichever of the two events fires.
            ClientElapsedEventArgs args = new ClientElapsedEventArgs(DateTime.Now, this, peer.Name, peer.EndPoint, peer.ID);
            if (terjawab) OnClientConnectionSukses?.Invoke(this, args);
            else OnClientConnectionGagal?.Invoke(this, args);
        }

        private void MulaiPenerima()
        {
            // Port 0 lets the OS choose the port, and REG announces the chosen one.
            TcpListener listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            penerima = listener;
            new Thread(() => TerimaKoneksiTCP(listener)) { IsBackground = true }.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // Maps the same external and internal port to this machine; a failure is only
                // logged, and the receiver keeps listening.
                UPnPPortForwardManager.UPnPNATHelper.Add(port, "TCP", port, UPnPPortForwardManager.NetworkHelper.LocalIPAddress, true, "ttport" + port);
                // Recorded so ClearUpUPnP can remove the mapping later.
                lock (portUPnP) portUPnP.Add(port);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Stops the local TCP receiver and drops the transfers it has open; the next connect
        /// starts a new one.
        /// </summary>
        public void KillServerTCPPenerima()
        {
            TcpListener listener;
            lock (kunci)
            {
                listener = penerima;
                penerima = null;
            }
            // Stop makes the pending AcceptTcpClient throw, which ends that listener's
            // TerimaKoneksiTCP thread.
            listener?.Stop();
            lock (koneksiPenerima)
            {
                // Closing a transfer makes its TerimaData read throw; TerimaData's cleanup then
                // removes it from the already emptied list.
                foreach (TcpClient tcp in koneksiPenerima) tcp.Close();
                koneksiPenerima.Clear();
            }
        }

        public void ClearUpUPnP()
        {
            lock (portUPnP)
            {
                // Mappings from earlier receivers remain until this runs, because
                // KillServerTCPPenerima does not remove them and each reconnect maps a new port.
                foreach (int port in portUPnP)
                {
                    try
                    {
                        UPnPPortForwardManager.UPnPNATHelper.Remove(port, "TCP");
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message + " " + e.StackTrace);
                    }
                }
                portUPnP.Clear();
            }
        }

        private void TerimaKoneksiTCP(TcpListener listener)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped by KillServerTCPPenerima
                }
                // Tracked so KillServerTCPPenerima can close it; TerimaData removes it when it
                // ends.
                lock (koneksiPenerima) koneksiPenerima.Add(tcp);
                new Thread(() => TerimaData(tcp)) { IsBackground = true }.Start();
            }
        }

        private void TerimaData(TcpClient tcp)
        {
            bool adaFile = false;
            try
            {
                BinaryReader reader = new BinaryReader(tcp.GetStream());
                int jenis;
                // End of stream is accepted only between records; one connection can carry any mix
                // of file and frame records.
                while ((jenis = reader.BaseStream.ReadByte()) != -1)
                {
                    if (jenis == 'S')
                    {
                        // Example: an 'S' record with length 1024 is followed by 1024 image bytes,
                        // raised as one OnPesanTCPbaruReceived.
                        int panjang = reader.ReadInt32();
                        byte[] frame = reader.ReadBytes(panjang);
                        // ReadBytes returns fewer bytes at end of stream instead of throwing, so a
                        // cut frame is turned into an error here.
                        if (frame.Length < panjang) throw new EndOfStreamException();
                        OnPesanTCPbaruReceived?.Invoke(this, new PesanTCPbaruArgs(frame));
                    }
                    else if (jenis == 'F')
                    {
                        // Opening the window, clearing the log and the "not all transferred" state
                        // are signalled once per connection, at its first file.
                        if (!adaFile)
                        {
                            adaFile = true;
                            OnAdaFileTerimaReceived?.Invoke(this, EventArgs.Empty);
                            OnClearLogTerimaReceived?.Invoke(this, EventArgs.Empty);
                            OnSetSudahOrBelumTransferSemuaReceived?.Invoke(this, false);
                        }
                        TerimaFile(reader);
                    }
                    else
                    {
                        // Any other type byte ends the connection through the catch below.
                        throw new InvalidDataException("unknown record " + jenis);
                    }
                }
                // "All transferred" is signalled only when the sender closed cleanly after at
                // least one file.
                if (adaFile) OnSetSudahOrBelumTransferSemuaReceived?.Invoke(this, true);
            }
            catch (Exception e)
            {
                Console.WriteLine("p2p receiver: " + e.Message);
                // Any failure, including a cut file or frame, is reported as a broken receiving
                // link.
                OnPenerimaP2PPutus?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                tcp.Close();
                lock (koneksiPenerima) koneksiPenerima.Remove(tcp);
            }
        }

        private void TerimaFile(BinaryReader reader)
        {
            long ukuran = reader.ReadInt64();
            // Only the file name is kept, so a sent path cannot leave the receive folder.
            string nama = Path.GetFileName(reader.ReadString());
            OnClearProgressTerimaReceive?.Invoke(this, EventArgs.Empty);
            OnTambahLogTerimaReceived?.Invoke(this, new MyEventArgs("> Receiving \"" + nama + "\" (" + ukuran + " bytes)"));
            int persenLama = -1;
            // File.Create overwrites a file of the same name; if the folder is missing it throws,
            // and the connection ends through TerimaData's catch.
            using (FileStream file = File.Create(Path.Combine(FolderTerima, nama)))
            {
                byte[] buffer = new byte[32768];
                long diterima = 0;
                while (diterima < ukuran)
                {
                    // Never asks for more than what is left of this file, so the next record's
                    // bytes stay in the stream.
                    int n = reader.Read(buffer, 0, (int)Math.Min(buffer.Length, ukuran - diterima));
                    if (n == 0) throw new EndOfStreamException();
                    file.Write(buffer, 0, n);
                    diterima += n;
                    // 50,000 bytes arriving as 32,768 and then 17,232 give 65% and then 100%.
                    int persen = (int)(diterima * 100 / ukuran);
                    // Progress is raised only when the whole percentage changes.
                    if (persen == persenLama) continue;
                    persenLama = persen;
                    OnProgressTerimaReceived?.Invoke(this, new ProgressTerimaArgs(nama, persen));
                }
            }
            // A zero-length file skips the loop and its division by ukuran, so this line reports
            // its single 100%.
            if (persenLama != 100) OnProgressTerimaReceived?.Invoke(this, new ProgressTerimaArgs(nama, 100));
        }
    }
}
