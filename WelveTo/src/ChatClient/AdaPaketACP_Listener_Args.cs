/*
 * Event data carrying six strings, from EmailAsal and ListEmailTujuan to Paket, each null until
 * assigned.
 */
using System;

namespace ChatClient
{
    public class AdaPaketACP_Listener_Args : EventArgs
    {
        public String EmailAsal { get; set; }
        public String ListEmailTujuan { get; set; }
        public String AppTujuan { get; set; }
        public String Tipe { get; set; }
        public String Deskripsi { get; set; }
        public String Paket { get; set; }
    }
}
