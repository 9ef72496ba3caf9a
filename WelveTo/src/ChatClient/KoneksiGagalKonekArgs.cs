/*
 * Event data with one flag, IsGagal, which is false unless set.
 */
using System;

namespace ChatClient
{
    public class KoneksiGagalKonekArgs : EventArgs
    {
        public bool IsGagal { get; set; }
    }
}
