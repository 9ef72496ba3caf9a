/*
 * Event data for a received message. It bundles the client info, the message and the endpoint it
 * arrived on. The constructor takes the client info before the message, which differs from the
 * property order.
 */
using Shared;
using System;

namespace WelveTo.p2p
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public Message message { get; set; }
        public ClientInfo clientInfo { get; set; }
        public System.Net.IPEndPoint EstablishedEP { get; set; }

        public MessageReceivedEventArgs(ClientInfo _clientInfo, Message _message, System.Net.IPEndPoint _establishedEP)
        {
            clientInfo = _clientInfo;            
            message = _message;
            EstablishedEP = _establishedEP;
        }
    }
}
