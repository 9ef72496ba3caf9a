/*
 * Event data carrying a Username, a Password and a StreamWriter to an event handler.
 */
using System;
using System.IO;

namespace ChatClient
{
    public class AdaLoginLemparan_Listener_Args : EventArgs
    {
        public String Username { get; set; }
        public String Password { get; set; }
        public StreamWriter streamWriter { get; set; }
    }
}
