/*
 * Plain holder of five string properties with no constructor or validation; unset values stay
 * null.
 */
namespace WelveTo.Kolom
{
    public class Kolom_Grup
    {
        public string KodeGrup { get; set; }
        public string NamaGrup { get; set; }
        public string Deskripsi { get; set; }
        public string Foto { get; set; }
        public string OwnerID { get; set; }
    }
}
