/*
 * Event data naming a file and its int progress value during receiving; neither value is
 * validated.
 */
using System;

namespace WelveTo.p2p
{
    public class ProgressTerimaArgs : EventArgs
    {
        public String NamaFile { get; set; }
        public int Progress { get; set; }

        public ProgressTerimaArgs(string namafile, int progress)
        {
            NamaFile = namafile;
            Progress = progress;
        }
    }
}
