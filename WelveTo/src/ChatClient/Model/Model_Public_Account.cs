/*
 * Plain data holder for one public account; JumlahCustService stays 0 unless set.
 */
namespace ChatClient.Model
{
    public class Model_Public_Account
    {
        public string KodeAccount { get; set; }
        public string NamaAccount { get; set; }
        public string KodeCompany { get; set; }
        public string OwnerID { get; set; }
        public string Foto { get; set; }
        public int JumlahCustService { get; set; }
    }
}
