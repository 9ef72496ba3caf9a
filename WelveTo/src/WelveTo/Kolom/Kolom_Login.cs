/*
 * Plain holder of ten string properties with no constructor, checks or behaviour. Values are null
 * until assigned, and callers must handle that.
 */
namespace WelveTo.Kolom
{
    public class Kolom_Login
    {
        public string NamaPengguna { get; set; }
        public string UserID { get; set; }
        public string StatusProfil { get; set; }
        public string Pekerjaan { get; set; }
        public string Pendidikan { get; set; }
        public string Alamat { get; set; }
        public string ELSAUser { get; set; }
        public string ELSANetwork { get; set; }
        public string ELSAInstance { get; set; }
        public string ELSANamaDB { get; set; }
    }
}
