/*
 * Plain holder of five string properties, including two separate status strings, all null until
 * set.
 */
namespace WelveTo.Kolom
{
    public class Kolom_Search_User
    {
        public string UserID { get; set; }
        public string Email { get; set; }
        public string Nama { get; set; }
        public string StatusKirimRequest { get; set; }
        public string StatusTerimaRequest { get; set; }
    }
}
