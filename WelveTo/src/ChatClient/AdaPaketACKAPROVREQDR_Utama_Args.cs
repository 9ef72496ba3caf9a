/*
 * Event data carrying a TransID string and a Paket string.
 */
using System;

namespace ChatClient
{
    public class AdaPaketACKAPROVREQDR_Utama_Args : EventArgs
    {
        public String TransID { get; set; }
        public String Paket { get; set; }
    }
}
