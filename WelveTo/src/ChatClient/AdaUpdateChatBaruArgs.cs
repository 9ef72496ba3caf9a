/*
 * Event data mirroring a chat row: identifiers, Pesan, Status and three DateTime values, plus
 * KodeCompany and KodeGrup.
 */
using System;

namespace ChatClient
{
    public class AdaUpdateChatBaruArgs : EventArgs
    {
        public String UserID { get; set; }
        public String Nama { get; set; }
        public String KodeChat { get; set; }
        public String Pesan { get; set; }
        public String SourceID { get; set; }
        public String DestinationID { get; set; }
        /// <summary>
        /// Unassigned DateTime properties hold DateTime.MinValue rather than null, since DateTime
        /// is a value type.
        /// </summary>
        public DateTime DeliveredTime { get; set; }
        public DateTime ReadTime { get; set; }
        public DateTime CreateDate { get; set; }

        public String Status { get; set; }

        public String KodeCompany { get; set; }
        public String KodeGrup { get; set; }

    }
}
