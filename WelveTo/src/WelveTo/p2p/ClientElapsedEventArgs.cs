/*
 * Event data for a client timer event.
 */
using System;

namespace WelveTo.p2p
{
    public class ClientElapsedEventArgs : EventArgs
    {
        /// <summary>
        /// Get-only, so the time is fixed by the constructor. The client, name, endpoint and id can
        /// still be reassigned by handlers afterwards.
        /// </summary>
        public DateTime SignalTime { get; }
        public Client client { get; set; }
        public string Name { get; set; }
        public System.Net.IPEndPoint RemoteEP { get; set; }
        public long ID { get; set; }

        public ClientElapsedEventArgs(DateTime signaltime, Client client, string name, System.Net.IPEndPoint remoteEp, long id)
        {
            this.SignalTime = signaltime;
            this.client = client;
            this.Name = name;
            this.RemoteEP = remoteEp;
            this.ID = id;
        }
    }

    /// <summary>
    /// Signature that subscribers to the timer event must match.
    /// </summary>
    public delegate void ClientElapsedEventHandler(object sender, ClientElapsedEventArgs e);
}
