/*
 * Event data carrying KodeApproval, SourceID, DestinationID and Status, plus the Email and Nama
 * strings as a separate group.
 */
using System;

namespace ChatClient
{
    public class AdaPaketApproval_Utama_Args : EventArgs
    {
        public String KodeApproval { get; set; }
        public String SourceID { get; set; }
        public String DestinationID { get; set; }
        public String Status { get; set; }

        public String Email { get; set; }
        public String Nama { get; set; }
    }
}
