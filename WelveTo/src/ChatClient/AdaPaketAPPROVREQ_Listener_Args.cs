/*
 * Event data carrying five strings, EmailAsal, ListEmailTujuan, TransID, Message and Keterangan,
 * each null until assigned.
 */
using System;

namespace ChatClient
{
    public class AdaPaketAPPROVREQ_Listener_Args : EventArgs
    {
        public String EmailAsal { get; set; }
        public String ListEmailTujuan { get; set; }
        public String TransID { get; set; }
        public String Message { get; set; }
        public String Keterangan { get; set; }
    }
}
