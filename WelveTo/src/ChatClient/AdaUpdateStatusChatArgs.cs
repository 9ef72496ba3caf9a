/*
 * Event data pairing a KodeChat string with a Status string.
 */
using System;

namespace ChatClient
{
    public class AdaUpdateStatusChatArgs : EventArgs
    {
        public String KodeChat { get; set; }
        public String Status { get; set; }
    }
}
