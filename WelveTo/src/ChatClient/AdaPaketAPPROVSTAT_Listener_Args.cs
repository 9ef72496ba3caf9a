/*
 * Event data carrying six strings, among them TransID, Status and EmailApprove; any property not
 * assigned stays null.
 */
using System;

namespace ChatClient
{
    public class AdaPaketAPPROVSTAT_Listener_Args : EventArgs
    {
        public String EmailAsal { get; set; }
        public String ListEmailTujuan { get; set; }
        public String TransID { get; set; }
        public String Status { get; set; }
        public String EmailApprove { get; set; }
        public String NamaApprove { get; set; }
    }
}
