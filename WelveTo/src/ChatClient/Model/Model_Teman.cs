namespace ChatClient.Model
{
    /// <summary>
    /// One entry of the contact list: a friend, a public account or a group (TipeAkun).
    /// </summary>
    public class Model_Teman
    {
        public string UserID { get; set; }
        public string NamaTeman { get; set; }
        public string StatusProfil { get; set; }
        public string Foto { get; set; }
        public string Email { get; set; }
        public string Gender { get; set; }
        public bool IsOnline { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Alamat { get; set; }
        public string TipeAkun { get; set; }
        public string KodeCompany { get; set; }
        public string KodeGrup { get; set; }
        public string FlagSorting { get; set; }
        public bool IsHeader { get; set; }
    }
}
