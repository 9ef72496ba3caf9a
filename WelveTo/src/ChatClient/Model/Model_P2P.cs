/*
 * Plain data holder of four string properties, with no logic or change notification.
 */
using SQLite;
using System.IO;

namespace ChatClient.Model
{
    class Model_P2P
    {
        public string Kode { get; set; }
        public string Path { get; set; }
        public string TujuanID { get; set; }
        public string Aksi { get; set; }
    }
}
