/*
 * Event data pairing a KodeACP string with a Paket string.
 */
using System;

namespace ChatClient
{
    public class AdaPaketACP_Utama_Args : EventArgs
    {
        public String KodeACP { get; set; }
        public String Paket { get; set; }
    }
}
