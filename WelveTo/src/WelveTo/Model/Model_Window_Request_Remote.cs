/*
 * Internal holder linking two ids, a status, an int and a Window_Request_Remote instance.
 */
namespace WelveTo.Model
{
    class Model_Window_Request_Remote
    {
        public long ID { get; set; }
        public long ID_tujuan { get; set; }
        public string Status { get; set; }
        public int Jam { get; set; }
        public Window_Request_Remote Window { get; set; }
    }
}
