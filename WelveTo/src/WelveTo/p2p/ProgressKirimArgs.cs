/*
 * Event data naming a file and its int progress value during sending; neither value is validated.
 */
using System;

namespace WelveTo.p2p
{
    public class ProgressKirimArgs : EventArgs
    {
        public String NamaFile { get; set; }
        public int Progress { get; set; }

        public ProgressKirimArgs(string namafile, int progress)
        {
            NamaFile = namafile;
            Progress = progress;
        }
    }
}
