/*
 * Event data carrying four strings: UserID, UserIDTujuanBuatRefreshAja, Nama and StatusRequest,
 * each null until assigned.
 */
using System;

namespace ChatClient
{
    public class AdaUpdateFriendRequestArgs : EventArgs
    {
        public String UserID { get; set; }
        public String UserIDTujuanBuatRefreshAja { get; set; }
        public String Nama { get; set; }
        public String StatusRequest { get; set; }
    }
}
