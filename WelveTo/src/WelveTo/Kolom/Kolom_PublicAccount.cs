/*
 * Plain holder of five strings and one double. JumlahCustService starts at 0 and the strings start
 * at null.
 */
namespace WelveTo.Kolom
{
    public class Kolom_PublicAccount
    {
        public string KodeAccount { get; set; }
        public string NamaAccount { get; set; }
        public string KodeCompany { get; set; }
        public string OwnerID { get; set; }
        public string Foto { get; set; }
        public double JumlahCustService { get; set; }
    }
}
