using System.Net;

namespace Shared
{
    /// <summary>
    /// A client of the p2p link as the p2p server lists it. EndPoint is where its UDP socket is
    /// reached; it is null for the local client.
    /// </summary>
    public class ClientInfo
    {
        public string Name { get; set; }
        public long ID { get; set; }
        public IPEndPoint EndPoint { get; set; }
    }
}
