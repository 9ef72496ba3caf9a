/*
 * Plain holder of one contact's fields with no logic or checks.
 */
namespace WelveTo.Kolom
{
    public class Kolom_Teman
    {
        public string UserID { get; set; }
        public string NamaTeman { get; set; }
        public string StatusProfil { get; set; }
        public string Foto { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Gender and IsOnline default to false when a caller never assigns them.
        /// </summary>
        public bool Gender { get; set; }
        public bool IsOnline { get; set; }
        /// <summary>
        /// Coordinates are kept as raw strings; nothing here parses or range-checks them.
        /// </summary>
        public string StrLatitude { get; set; }
        public string StrLongitude { get; set; }
        public string Alamat { get; set; }
        public string KodeAccount { get; set; }
        public string OwnerID { get; set; }
        /// <summary>
        /// Stored as a double that defaults to 0.
        /// </summary>
        public double JumlahCustService { get; set; }
    }
}
