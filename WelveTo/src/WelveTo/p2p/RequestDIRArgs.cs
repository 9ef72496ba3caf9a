/*
 * Event data holding two long ids and a status string. All three are set by the constructor and
 * stay writable.
 */
using System;

namespace WelveTo.p2p
{
    public class RequestDIRArgs : EventArgs
    {
        public long ID { get; set; }
        public long ID_tujuan { get; set; }
        public string Status { get; set; }

        public RequestDIRArgs(long id, long id_tujuan, string status)
        {
            this.ID = id;
            this.ID_tujuan = id_tujuan;
            this.Status = status;
        }
    }
}
