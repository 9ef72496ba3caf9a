/*
 * Event data for an incoming payload that is either raw bytes or a bitmap. Each constructor sets
 * only one of them and leaves the other null, so handlers must check which one is present.
 */
using System;

namespace WelveTo.p2p
{
    public class PesanTCPbaruArgs : EventArgs
    {
        public byte[] Pesan { get; set; }
        public System.Drawing.Bitmap Bitmap { get; set; }

        public PesanTCPbaruArgs(byte[] _pesan)
        {
            Pesan = _pesan;
        }

        public PesanTCPbaruArgs(System.Drawing.Bitmap _bitmap)
        {
            Bitmap = _bitmap;
        }
    }
}
