using System;
using System.Net;
using System.Windows;
using MahApps.Metro.Controls;
using Shared;
using WelveTo.p2p;

namespace WelveTo
{
    /// <summary>
    /// Asks the user whether a peer may open a remote session for the hours it requested, and
    /// sends the answer back to that peer.
    /// </summary>
    public partial class Window_Request_Remote : MetroWindow
    {
        private RequestKonekHourArgs request;
        private IPEndPoint endpoint_peminta;

        public Window_Request_Remote(RequestKonekHourArgs _request, IPEndPoint _endpoint_peminta)
        {
            InitializeComponent();
            request = _request;
            endpoint_peminta = _endpoint_peminta;
            textblock_pesan.Text = request.Name + " asks for a remote session of " + request.Jam + " hour(s).";
        }

        private void btn_accept_Click(object sender, RoutedEventArgs e)
        {
            Jawab("ACCEPT");
        }

        private void btn_decline_Click(object sender, RoutedEventArgs e)
        {
            Jawab("DECLINE");
        }

        /// <summary>
        /// The answer is a "#HOUR#" message as the request was, with this client's ID first and
        /// the requester's second.
        /// </summary>
        private void Jawab(string status)
        {
            try
            {
                ClientInfo lokal = Setting_variabel.ClientRemote.LocalClientInfo;
                string jawaban = "#HOUR#" + lokal.ID + "|" + request.ID + "|" + status + "|" + request.Jam + "|" + lokal.Name;
                Setting_variabel.ClientRemote.SendMessageUDP(new Message(lokal.Name, request.Name, jawaban), endpoint_peminta);
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message + " " + x.StackTrace);
            }
            Close();
        }

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            Setting_variabel.list_window_request_remote.RemoveAll(x => x.Window == this);
        }
    }
}
