/*
 * Event data with two settable strings, TransID and Paket.
 */
using System;

namespace ChatClient
{
    public class AdaPaketACKAPROVSTATDR_Utama_Args : EventArgs
    {
        public String TransID { get; set; }
        public String Paket { get; set; }
    }
}
