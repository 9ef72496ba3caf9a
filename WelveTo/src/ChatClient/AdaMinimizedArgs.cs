/*
 * Event data holding one flag, set only through the constructor and read back through
 * getMinimized.
 */
using System;

namespace ChatClient
{
    public class AdaMinimizedArgs : EventArgs
    {
        private bool IsMinimized;

        public AdaMinimizedArgs(bool minimize)
        {
            IsMinimized = minimize;
        }

        public bool getMinimized()
        {
            return IsMinimized;
        }
    }
}
