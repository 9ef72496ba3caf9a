/*
 * Plain data holder for one row of the chat-home list with no behaviour of its own; unset DateTime
 * fields stay DateTime.MinValue and JmlPesanBaru stays 0.
 */
using System;

namespace ChatClient.Model
{
    /// <summary>
    /// Row of the chat-home query; the names are the query's column aliases.
    /// </summary>
    public class IsiDaftarChatHome
    {
        public string UserID { get; set; }
        public string Nama { get; set; }
        public string KodeChat { get; set; }
        public string Pesan { get; set; }
        public string SourceID { get; set; }
        public string DestinationID { get; set; }
        public DateTime DeliveredTime { get; set; }
        public DateTime ReadTime { get; set; }
        public DateTime CreateDate { get; set; }
        public string Status { get; set; }
        public string KodeCompanyX { get; set; }
        public string KodeGrupX { get; set; }
        public int JmlPesanBaru { get; set; }
        public string Foto { get; set; }
    }
}
