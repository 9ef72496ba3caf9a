using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Business_Layer
{
    /// <summary>
    /// Remoting contract of the file server at tcp://SERVER_TT_IP:18081/FTPServerAPP/ftpserver.svr.
    /// </summary>
    public interface IFTPServer
    {
        event PostedDataHandler PostedData;
        event UpdateHandler Update;
        void Connect(string ip);
        void Upload(string ip, List<UploadData> files);
    }

    public delegate void PostedDataHandler(string user, byte[] data);

    public delegate void UpdateHandler(string user);

    /// <summary>
    /// Callback object the server calls back through remoting; subclasses decide what to do.
    /// </summary>
    public abstract class PostedData : MarshalByRefObject
    {
        public void Server_PostData(string user, byte[] data)
        {
            ImplementedPostData(user, data);
        }

        public void Server_Update(string user)
        {
            ImplementedUpdate(user);
        }

        public abstract void ImplementedPostData(string user, byte[] data);

        public abstract void ImplementedUpdate(string user);
    }

    [Serializable]
    public class UploadData
    {
        public string Filename { get; set; }
        public byte[] File { get; set; }
    }

    public static class EventLogger
    {
        public static void Logger(Exception ex, string source)
        {
            Console.WriteLine(source + ": " + ex.Message + " " + ex.StackTrace);
        }
    }

    public static class MachineInfo
    {
        /// <summary>
        /// This machine's first IPv4 address, the name it is known by on the file server.
        /// </summary>
        public static string GetJustIP()
        {
            IPAddress ip = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return ip == null ? IPAddress.Loopback.ToString() : ip.ToString();
        }
    }
}
