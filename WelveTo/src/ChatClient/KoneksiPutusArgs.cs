using System;

namespace ChatClient
{
    /// <summary>
    /// Event data with one flag, IsPutus, which is false unless set.
    /// </summary>
    public class KoneksiPutusArgs : EventArgs
    {
        public bool IsPutus { get; set; }
    }
}
