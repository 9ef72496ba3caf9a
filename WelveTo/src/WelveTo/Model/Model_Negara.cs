/*
 * Pairs two strings. The only constructor requires both values, so no instance exists without
 * them.
 */
namespace WelveTo.Model
{
    public class Model_Negara
    {
        public string Negara { get; set; }
        public string Kode { get; set; }

        public Model_Negara(string negara, string kode)
        {
            this.Negara = negara;
            this.Kode = kode;
        }
    }
}
