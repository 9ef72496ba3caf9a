/*
 * Plain data holder for one chat group, with no behaviour of its own.
 */
namespace ChatClient.Model
{
    public class Model_Grup
    {
        public string KodeGrup { get; set; }
        public string NamaGrup { get; set; }
        public string Deskripsi { get; set; }
        public string Foto { get; set; }
        public string OwnerID { get; set; }
    }
}
