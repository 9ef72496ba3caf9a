/*
 * Event data holding two long ids, a status, an int value and a name.
 */
using System;

namespace WelveTo.p2p
{
    public class RequestKonekHourArgs : EventArgs
    {
        public long ID { get; set; }
        public long ID_tujuan { get; set; }
        public string Status { get; set; }
        public int Jam { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Fills all five properties in parameter order; any of them can still be reassigned
        /// afterwards.
        /// </summary>
        public RequestKonekHourArgs(long id, long id_tujuan, string status, int jam, string name)
        {
            this.ID = id;
            this.ID_tujuan = id_tujuan;
            this.Status = status;
            this.Jam = jam;
            this.Name = name;
        }
    }
}
