/*
 * Plain holder of four string properties with no logic; each starts as null.
 */
namespace WelveTo.Kolom
{
    public class Kolom_Friend_Request
    {
        public string UserID { get; set; }
        public string Email { get; set; }
        public string Nama { get; set; }
        public string StatusRequest { get; set; }
    }
}
