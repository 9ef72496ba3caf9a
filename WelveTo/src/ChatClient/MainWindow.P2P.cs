/*
 * Binds the main window to the peer-to-peer Client. It tracks whether the p2p server link is up
 * and routes incoming messages, remote-session hour requests and answers, screen frames and
 * received-file progress to the windows that show them, logging everything else.
 * Client_OnMessageReceived stores the latest sender's name and endpoints in fields that the hour
 * handlers and the session timer read later. An accepted hour answer starts a one-minute timer;
 * when the hours run out it sends "#QUIT#" and calls TutupSesiRemote, the same cleanup a peer's
 * "#QUIT#" or "#QUIT_KILL#" triggers. The static retry callback reconnects only while
 * IS_SUKSES_KONEK_REMOTE is false, and the connect and disconnect handlers keep that flag in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Timers;
using System.Windows;
using MahApps.Metro.Controls;
using Shared;
using WelveTo;
using WelveTo.Model;
using WelveTo.p2p;

namespace ChatClient {
    /// <summary>
    /// The peer-to-peer link's side of the main window: its fields, the retry timer and the
    /// handlers of Setting_variabel.ClientRemote's events. The events arrive on the Client's
    /// threads, so everything that touches a window goes through the dispatcher.
    /// </summary>
    public partial class MainWindow : MetroWindow {

        /// <summary>
        /// Client_OnMessageReceived sets these from each incoming message from any peer, so they
        /// describe the most recent sender.
        /// </summary>
        IPEndPoint ipendpoint_p2p, client_endpoint;
        string client_name;
        static System.Timers.Timer timer_restart_konek_remote_awal;
        /// <summary>
        /// timer_remote_penerima stays null until the first accepted hour answer creates it, and it
        /// is then reused for later sessions.
        /// </summary>
        System.Timers.Timer timer_restart_konek_remote, timer_remote_penerima, timer_antrian;
        /// <summary>
        /// Static so the static retry callback can read it; the connect and disconnect handlers
        /// write it from the Client's threads.
        /// </summary>
        static bool IS_SUKSES_KONEK_REMOTE = false;

        /// <summary>
        /// ConnectOrDisconnect is a toggle, so it is called only while the link is down.
        /// </summary>
        private static void _timer_restart_konek_remote_awal_Elapsed(object sender, ElapsedEventArgs e) {
            // Reconnect attempts stop once the link is up; if it later drops,
            // Client_OnServerDisconnect clears the flag and the next tick retries.
            if (IS_SUKSES_KONEK_REMOTE) {
                return;
            }
            Console.WriteLine("Restart koneksi remote");
            Setting_variabel.ClientRemote.ConnectOrDisconnect();
        }

        /// <summary>
        /// Nothing in this client starts a capture; this only marks it stopped.
        /// </summary>
        void StopCapture() {
            IsCapture = false;
        }

        private void Client_OnServerConnect(object sender, EventArgs e) {
            // Set directly on the Client's thread, before the label update is queued to the
            // dispatcher, so the retry callback sees it without waiting for the UI.
            IS_SUKSES_KONEK_REMOTE = true;
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                label_status_koneksi.Content = "Connected";
            }));
        }

        private void Client_OnServerDisconnect(object sender, EventArgs e) {
            // Also cleared when a connect attempt fails, because ConnectOrDisconnect raises
            // OnServerDisconnect in that case too, which lets the retry callback try again.
            IS_SUKSES_KONEK_REMOTE = false;
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                label_status_koneksi.Content = "Disconnected";
            }));
        }

        private void Client_OnResultsUpdate(object sender, string e) {
            Console.WriteLine("p2p: " + e);
        }

        private void Client_OnClientAdded(object sender, ClientInfo e) {
            Console.WriteLine("p2p client added: " + e.Name + " (" + e.ID + ")");
        }

        private void Client_OnClientUpdated(object sender, ClientInfo e) {
            Console.WriteLine("p2p client updated: " + e.Name + " (" + e.ID + ")");
        }

        private void Client_OnClientRemoved(object sender, ClientInfo e) {
            Console.WriteLine("p2p client removed: " + e.Name + " (" + e.ID + ")");
        }

        private void Client_OnClientConnection(object sender, ClientInfo e) {
            Console.WriteLine("p2p client connection: " + e.Name + " (" + e.ID + ")");
        }

        /// <summary>
        /// The sender is recorded here, on the Client's thread, before the Client raises
        /// OnReqHourREQ/RES for the same message, so those handlers find its endpoint.
        /// </summary>
        private void Client_OnMessageReceived(object sender, MessageReceivedEventArgs e) {
            // These three are written on the Client's receive thread, and the hour handlers raised
            // right after for the same datagram read them.
            client_name = e.message.From;
            client_endpoint = e.EstablishedEP;
            // Prefers the endpoint the p2p server listed for this peer and falls back to
            // EstablishedEP when the info carries none.
            ipendpoint_p2p = e.clientInfo.EndPoint ?? e.EstablishedEP;

            string pesan = e.message.Text;
            // Both markers end the session in the same way here; TutupSesiRemote touches windows,
            // so it is queued to the dispatcher.
            if (pesan.Equals("#QUIT#") || pesan.Equals("#QUIT_KILL#")) {
                Application.Current.Dispatcher.BeginInvoke(new Action(TutupSesiRemote));
            }
            else if (pesan.StartsWith("#DIR#")) {
                // The text after the marker is split at line breaks with empty entries dropped:
                // "#DIR#a.txt\nb.txt\n" gives ["a.txt", "b.txt"], and a bare "#DIR#" gives an
                // empty list.
                List<string> daftar = pesan.Substring("#DIR#".Length).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    foreach (Window_FileTransfer window in Application.Current.Windows.OfType<Window_FileTransfer>()) {
                        // Every open file-transfer window for this sender's ID gets the listing;
                        // when none is open, the listing is discarded.
                        if (window.ID == e.clientInfo.ID) {
                            window.foldersItem_remote.ItemsSource = daftar;
                        }
                    }
                }));
            }
            else {
                Console.WriteLine("p2p message from " + e.message.From + ": " + pesan);
            }
        }

        /// <summary>
        /// Ends the remote session on this side: the time limit stops, the session state resets
        /// and the remote windows close.
        /// </summary>
        private void TutupSesiRemote() {
            if (timer_remote_penerima != null) { timer_remote_penerima.Enabled = false; }
            IS_SUDAH_STATUS_REMOTE = false;
            IS_STATUS_REMOTE_ACCEPT = false;
            StopCapture();
            // Iterates over a copy because each Close fires the Closed handler added in
            // Client_OnPesanTCPbaruReceived, which removes the window from list_window_remote
            // during the loop.
            foreach (Window_Remote window in list_window_remote.ToList()) {
                window.Close();
            }
        }

        private void Client_OnClientConnectionGagal(object sender, ClientElapsedEventArgs e) {
            Console.WriteLine("p2p connection failed: " + e.Name + " " + e.RemoteEP);
        }

        private void Client_OnClientConnectionSukses(object sender, ClientElapsedEventArgs e) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                // Keeps at most one file-transfer window per peer ID: a repeated successful
                // connection only brings the open one to the front.
                Window_FileTransfer terbuka = Application.Current.Windows.OfType<Window_FileTransfer>().FirstOrDefault(w => w.ID == e.ID);
                if (terbuka != null) {
                    terbuka.Activate();
                    return;
                }
                new Window_FileTransfer(e.client, e.Name, e.RemoteEP, e.ID).Show();
            }));
        }

        private void Client_OnPackageReceived(object sender, RequestDIRArgs e) {
            Console.WriteLine("p2p directory request " + e.Status + " from " + e.ID + " to " + e.ID_tujuan);
        }

        private void Client_OnPesanTCPbaruReceived(object sender, PesanTCPbaruArgs e) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                try {
                    // Only one Window_Remote exists at a time; the first frame creates it, and
                    // every frame goes to element 0.
                    if (list_window_remote.Count == 0) {
                        Window_Remote window = new Window_Remote();
                        // Keeps the list in step with the screen, so a frame that arrives after
                        // the user closes the window opens a new one.
                        window.Closed += (s, a) => list_window_remote.Remove(window);
                        list_window_remote.Add(window);
                        window.Show();
                    }
                    // A frame whose bytes are not an image makes TampilkanFrame throw; the catch
                    // logs it and the window keeps its previous frame.
                    list_window_remote[0].TampilkanFrame(e.Pesan);
                }
                catch (Exception ex) {
                    Console.WriteLine(ex.Message + " " + ex.StackTrace);
                }
            }));
        }

        private void Client_OnReqHourREQ(object sender, RequestKonekHourArgs e) {
            // Copied now, on the Client's thread, because a later message may overwrite
            // client_endpoint before the dispatcher runs the lambda.
            IPEndPoint endpoint_peminta = client_endpoint;
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                // A second request from an ID whose request window is still open is dropped;
                // Window_Request_Remote removes its entry when it closes, so a later request opens
                // a new window.
                if (Setting_variabel.list_window_request_remote.Exists(x => x.ID == e.ID)) {
                    return;
                }
                Window_Request_Remote window = new Window_Request_Remote(e, endpoint_peminta);
                Setting_variabel.list_window_request_remote.Add(new Model_Window_Request_Remote {
                    ID = e.ID, ID_tujuan = e.ID_tujuan, Status = e.Status, Jam = e.Jam, Window = window
                });
                window.Show();
            }));
        }

        /// <summary>
        /// An accepted answer starts the session's time limit: jam_remote hours, counted in
        /// minutes by timer_remote_penerima.
        /// </summary>
        private void Client_OnReqHourRES(object sender, RequestKonekHourArgs e) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                IS_SUDAH_STATUS_REMOTE = true;
                // Any status other than "ACCEPT", such as "DECLINE", records that an answer came
                // but leaves the session unaccepted and the timer untouched.
                IS_STATUS_REMOTE_ACCEPT = e.Status.Equals("ACCEPT");
                Console.WriteLine("p2p remote answer from " + e.Name + ": " + e.Status);
                if (!IS_STATUS_REMOTE_ACCEPT) {
                    return;
                }
                jam_remote = e.Jam;
                // Reset so each accepted answer gets its full time, even when the timer is still
                // running from an earlier session.
                timer_remote_penerima_tick = 0;
                // Created once and reused, so the Elapsed handler is attached only once and ticks
                // are not counted twice.
                if (timer_remote_penerima == null) {
                    timer_remote_penerima = new System.Timers.Timer(60000);
                    timer_remote_penerima.Elapsed += _timer_remote_penerima_Elapsed;
                }
                timer_remote_penerima.Enabled = true;
            }));
        }

        private void _timer_remote_penerima_Elapsed(object sender, ElapsedEventArgs e) {
            timer_remote_penerima_tick++;
            // The timer ticks once a minute, so the session ends on tick jam_remote × 60: with
            // jam_remote 2 that is the 120th minute, and with 0 the first tick already ends it.
            if (timer_remote_penerima_tick < jam_remote * 60) {
                return;
            }
            try {
                // Addressed to the peer recorded by the latest Client_OnMessageReceived.
                Message msg = new Message(Setting_variabel.ClientRemote.LocalClientInfo.Name, client_name, "#QUIT#");
                // SendMessageUDP throws when the Client's UDP socket is closed; the catch logs it,
                // and the session is still closed locally.
                Setting_variabel.ClientRemote.SendMessageUDP(msg, client_endpoint);
            }
            catch (Exception ex) {
                Console.WriteLine(ex.Message + " " + ex.StackTrace);
            }
            // TutupSesiRemote disables this timer, so no further quit messages follow once the
            // dispatcher has run it.
            Application.Current.Dispatcher.BeginInvoke(new Action(TutupSesiRemote));
        }

        private void Client_OnPenerimaP2PPutus(object sender, EventArgs e) {
            Console.WriteLine("p2p receiver link broken");
        }

        private void Client_OnPengirimP2PPutus(object sender, EventArgs e) {
            Console.WriteLine("p2p sender link broken");
        }

        private void Client_OnProgressKirimReceived(object sender, ProgressKirimArgs e) {
            Console.WriteLine("p2p sending " + e.NamaFile + " " + e.Progress + "%");
        }

        private void Client_OnAdaFileTerimaReceived(object sender, EventArgs e) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                // The Client raises this once per incoming connection that carries a file, before
                // that connection's progress and log events, so the window exists by the time
                // those queued updates run.
                if (list_window_remote_terimafile.Count == 0) {
                    Window_Remote_TerimaFileTransfer window = new Window_Remote_TerimaFileTransfer();
                    window.Closed += (s, a) => list_window_remote_terimafile.Remove(window);
                    list_window_remote_terimafile.Add(window);
                    window.Show();
                }
                // Brings the receive window forward for each new transfer, including when it is
                // already open.
                list_window_remote_terimafile[0].Activate();
            }));
        }

        private void Client_OnClearProgressTerimaReceive(object sender, EventArgs e) {
            // These progress and log handlers act on the first receive window only; when none is
            // open, the null-conditional call drops the update.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => list_window_remote_terimafile.FirstOrDefault()?.clearProgress()));
        }

        private void Client_OnProgressTerimaReceived(object sender, ProgressTerimaArgs e) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => list_window_remote_terimafile.FirstOrDefault()?.setProgress(e.NamaFile, e.Progress)));
        }

        private void Client_OnTambahLogTerimaReceived(object sender, MyEventArgs e) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => list_window_remote_terimafile.FirstOrDefault()?.tambahLog(e.GetInfo())));
        }

        private void Client_OnClearLogTerimaReceived(object sender, EventArgs e) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => list_window_remote_terimafile.FirstOrDefault()?.hapusLog()));
        }

        private void Client_OnSetSudahOrBelumTransferSemuaReceived(object sender, bool e) {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => list_window_remote_terimafile.FirstOrDefault()?.setSudahOrBelumTransferSemua(e)));
        }
    }
}
