/*
 * Connects p2p Client objects to a loopback TcpListener that plays the server, then checks three
 * things: the TCP registration line, a UDP message between two clients, and a directory request
 * round trip. Sambung is the shared first step. It points a client at the listener, toggles it on
 * and reads its REG line. Tests wait up to five seconds for client events, then toggle each client
 * off before stopping the listener.
 */
using Shared;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelveTo.p2p;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The p2p server is played by a TcpListener on 127.0.0.1; the peers are Clients on the same
    /// machine.
    /// </summary>
    public class P2PClientTests
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port. xUnit builds a new instance for each test, so each
        /// test has its own listener, whose address is read back through LocalEndpoint.
        /// </summary>
        private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);

        public P2PClientTests()
        {
            server.Start();
        }

        /// <summary>
        /// Connects the client and returns the server's side of its link and its REG line.
        /// </summary>
        private string[] Sambung(Client client, out TcpClient link)
        {
            client.ServerEndpoint = (IPEndPoint)server.LocalEndpoint;
            client.ConnectOrDisconnect();
            // Blocks until the client's TCP connect arrives, which ConnectOrDisconnect starts. The
            // first line on that socket is then read as the REG line.
            link = server.AcceptTcpClient();
            return new StreamReader(link.GetStream()).ReadLine().Split('|');
        }

        [Fact]
        public void ConnectOrDisconnectRegistersThenDisconnects()
        {
            Client client = new Client();
            ManualResetEvent connected = new ManualResetEvent(false);
            ManualResetEvent disconnected = new ManualResetEvent(false);
            client.OnServerConnect += (s, e) => connected.Set();
            client.OnServerDisconnect += (s, e) => disconnected.Set();

            TcpClient link;
            string[] registrasi = Sambung(client, out link);

            Assert.Equal(new[] { "REG", client.LocalClientInfo.ID.ToString(), client.LocalClientInfo.Name }, new[] { registrasi[0], registrasi[1], registrasi[2] });
            // Fields 3 and 4 must be positive numbers. The UDP test treats field 3 as the port on
            // which that client receives.
            Assert.True(int.Parse(registrasi[3]) > 0 && int.Parse(registrasi[4]) > 0);
            Assert.True(connected.WaitOne(5000));
            Assert.False(disconnected.WaitOne(0));

            // The same call toggles: on a connected client it disconnects and raises
            // OnServerDisconnect.
            client.ConnectOrDisconnect();

            Assert.True(disconnected.WaitOne(5000));
            // A null line means the client closed its end of the TCP link.
            Assert.Null(new StreamReader(link.GetStream()).ReadLine());
            server.Stop();
        }

        [Fact]
        public void MessageSentByUdpArrivesAtThePeer()
        {
            Client pengirim = new Client(), penerima = new Client();
            TcpClient link1, link2;
            Sambung(pengirim, out link1);
            int portPenerima = int.Parse(Sambung(penerima, out link2)[3]);
            MessageReceivedEventArgs diterima = null;
            ManualResetEvent masuk = new ManualResetEvent(false);
            penerima.OnMessageReceived += (s, e) => { diterima = e; masuk.Set(); };

            // The text holds the '|' separator and a newline, so this checks that neither one
            // splits the message on the way.
            pengirim.SendMessageUDP(new Message("alice", "bob", "halo | two\nlines"), new IPEndPoint(IPAddress.Loopback, portPenerima));

            Assert.True(masuk.WaitOne(5000));
            Assert.Equal(new[] { "alice", "bob", "halo | two\nlines" }, new[] { diterima.message.From, diterima.message.To, diterima.message.Text });
            Assert.Equal(pengirim.LocalClientInfo.ID, diterima.clientInfo.ID);
            pengirim.ConnectOrDisconnect();
            penerima.ConnectOrDisconnect();
            server.Stop();
        }

        [Fact]
        public void DirectoryRequestReachesThePeerAndIsAnswered()
        {
            Client peminta = new Client(), peer = new Client();
            CountdownEvent daftarMasuk = new CountdownEvent(1);
            peminta.OnClientAdded += (s, e) => daftarMasuk.Signal();
            TcpClient link1, link2;
            Sambung(peminta, out link1);
            string[] registrasiPeer = Sambung(peer, out link2);
            // Announces the peer as the server would, in the form ADD|ID|Name|IP|port. It uses the
            // peer's own REG fields so the requester can reach it over loopback.
            new StreamWriter(link1.GetStream()) { AutoFlush = true }.WriteLine("ADD|" + registrasiPeer[1] + "|" + registrasiPeer[2] + "|127.0.0.1|" + registrasiPeer[3]);
            Assert.True(daftarMasuk.Wait(5000));
            RequestDIRArgs request = null;
            ManualResetEvent requestMasuk = new ManualResetEvent(false);
            peer.PackageReceived += (s, e) => { request = e; requestMasuk.Set(); };
            List<string> jawaban = new List<string>();
            ManualResetEvent jawabanMasuk = new ManualResetEvent(false);
            peminta.OnMessageReceived += (s, e) => { jawaban.Add(e.message.Text); jawabanMasuk.Set(); };

            // The peer must raise PackageReceived with both IDs and the status, then answer. Its
            // reply reaches the requester as a message whose text starts with #DIR#.
            peminta.KirimReqAmbilDirektory(peminta.LocalClientInfo.ID, peer.LocalClientInfo.ID, "REQ");

            Assert.True(requestMasuk.WaitOne(5000));
            Assert.Equal(peminta.LocalClientInfo.ID, request.ID);
            Assert.Equal(peer.LocalClientInfo.ID, request.ID_tujuan);
            Assert.Equal("REQ", request.Status);
            Assert.True(jawabanMasuk.WaitOne(5000));
            Assert.StartsWith("#DIR#", jawaban[0]);
            peminta.ConnectOrDisconnect();
            peer.ConnectOrDisconnect();
            server.Stop();
        }
    }
}
