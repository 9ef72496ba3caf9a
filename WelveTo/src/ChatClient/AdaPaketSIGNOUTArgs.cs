/*
 * Event data with one flag, IsSignout, which is false unless set.
 */
using System;

namespace ChatClient
{
    public class AdaPaketSIGNOUTArgs : EventArgs
    {
        public bool IsSignout { get; set; }
    }
}
