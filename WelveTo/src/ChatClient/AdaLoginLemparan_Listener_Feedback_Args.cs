/*
 * Event data pairing a Feedback string with a StreamWriter for the event's handler.
 */
using System;
using System.IO;

namespace ChatClient
{
    public class AdaLoginLemparan_Listener_Feedback_Args : EventArgs
    {
        public String Feedback { get; set; }
        public StreamWriter streamWriter { get; set; }
    }
}
