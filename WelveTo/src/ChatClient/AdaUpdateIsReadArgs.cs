/*
 * Event data carrying UserID, KodeCompany and KodeGrup strings for the handler.
 */
using System;

namespace ChatClient
{
    public class AdaUpdateIsReadArgs : EventArgs
    {
        public String UserID { get; set; }
        public String KodeCompany { get; set; }
        public String KodeGrup { get; set; }
    }
}
