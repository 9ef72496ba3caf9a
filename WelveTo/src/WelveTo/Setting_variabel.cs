/*
 * Holds process-wide state and helpers for a chat client: static fields keep the login identity,
 * open chat windows, client connections, P2P and image queues, and SQL connection strings, all
 * read and written directly by other code. Helpers turn SQL text into request query strings
 * through CompressString.Compress, encrypt and decrypt strings with Rijndael-256 in CBC mode, and
 * build identifiers from a timestamp plus a random 15-character code. Small text files under the
 * user's Personal folder keep the saved login in userx.txt and the device code in xcod.txt, which
 * bacaDATAkodeunik creates on its first read. CekDisposedAndSTARTSQL_OPC replaces the OPC
 * connection list with one new connection only when none in it is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using WelveTo.Pelengkap;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using WelveTo.p2p;
using ChatClient;
using ChatClient.Model;

namespace WelveTo
{
    /// <summary>
    /// Wraps a SqlConnection so it can be kept in Setting_variabel.ListKoneksiSQL; it adds no
    /// behaviour of its own.
    /// </summary>
    class ListKoneksiSQL
    {
        public ListKoneksiSQL(SqlConnection sql)
        {
            koneksiSQL = sql;
        }
        public SqlConnection koneksiSQL { get; set; }
    }

    /// <summary>
    /// Same wrapper for the OPC connections; CekDisposedAndSTARTSQL_OPC is what fills and clears
    /// the list of these.
    /// </summary>
    class ListKoneksiSQLOPC
    {
        public ListKoneksiSQLOPC(SqlConnection sql)
        {
            koneksiSQL = sql;
        }
        public SqlConnection koneksiSQL { get; set; }
    }

    class Setting_variabel
    {
        public static double WELVETO_VERSION = 1.02;
        public static Boolean IsTestLokal = false;
        public static string alamat_ip_lokal = "192.168.11.23";
        public static string url_lokal = "localhost/smsbulk/welvetoroute2.php";
        public static string url_online = "chat-route.example/download/welvetoroute2.php";

        public static String TGL_LOGIN = "";

        public static List<Model.Model_Window_Request_Remote> list_window_request_remote = new List<Model.Model_Window_Request_Remote>();
        public static List<Model_Window_Chat> list_window_chat = new List<Model_Window_Chat>();
        public static List<Model_Window_Chat_PublicAccount> list_window_chat_publicaccount = new List<Model_Window_Chat_PublicAccount>();
        public static List<Model_Window_Chat_PublicAccount_V2> list_window_chat_publicaccount_V2 = new List<Model_Window_Chat_PublicAccount_V2>();
        public static List<Model_Window_Chat_Grup> list_window_chat_grup = new List<Model_Window_Chat_Grup>();

        public static ChatClient.Koneksi_client_utama KoneksiUtama;

        //========LISTENER
        public static ChatClient.Koneksi_client_listener_utama KoneksiListenerUtama;

        public static p2p.Client ClientRemote;

        public static List<ChatClient.Model.Model_P2P> list_antrian_P2P = new List<ChatClient.Model.Model_P2P>();
        public static List<ChatClient.Model.Model_Antrian_Gambar> list_antrian_gambar = new List<ChatClient.Model.Model_Antrian_Gambar>();
        public static SqlConnection connection;
        public static SqlConnection connectionOPC;

        public static String _DIRECT = "0";
        public static String _INDIRECT = "1";
        /// <summary>
        /// Talk.db sits in the same Personal folder as the userx.txt and xcod.txt files handled
        /// below.
        /// </summary>
        public static String dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Talk.db");
        public static String userlogin;
        public static String passlogin;
        public static String UserID;
        public static String NamaPengguna;
        public static String StatusProfil;
        public static String kodeunik;
        public static String Pekerjaan;
        public static String Pendidikan;
        public static String Alamat;

        public static bool _IS_SIGNOUT = true;
        public static bool _IS_PROSES_LOGIN = false;

        /// <summary>
        /// Both strings are turned into bytes with ASCII, and a 256-bit key and block need exactly
        /// 32 bytes each, so both must stay 32 ASCII characters long or CreateEncryptor and
        /// CreateDecryptor will throw.
        /// </summary>
        private const string prm_key = "REPLACE_WITH_32_CHAR_SECRET_KEY!";
        private const string prm_iv = "REPLACE_WITH_32_CHAR_SECRET_IV!!";

        public static int counterElsa = 0;
        public static string ELSA_enable = "0";
        public static string ELSA_alamat_ip = "127.0.0.1";
        public static string ELSA_network = "alc";
        public static string ELSA_user = "elsa_user";
        public static int ELSA_port = 1433;
        public static string ELSA_instance = "gss";
        public static string ELSA_nama_db = "";

        public static Boolean sudahPernahKonekELSA = false;
        public static Boolean UDPPernahKonek = false;
        public static Boolean UdaDapatUDP = false;
        public static Boolean KonekInternet = false;
        public static Boolean sudahKonekKoneksiku = false;

        public static string SERVER_TT_IP = "127.0.0.1";

        /// <summary>
        /// Default connection string; Update_mykoneksi_sql replaces it as a whole. SqlConnection
        /// objects created earlier keep the string they were built with.
        /// </summary>
        public static string mykoneksi_sql = "Server=127.0.0.1,6237; Initial Catalog=MimelinChat; Trusted_Connection=true; user id=sa; password=<password>; Integrated Security=false; Connect Timeout=10; MultipleActiveResultSets=true";
        public static string mykoneksi_sql_opc = "Server=203.0.113.147,50180;Initial Catalog=BelvaVel; Trusted_Connection=true; user id=opc_user; password=<password>; Integrated Security=false";

        public static Boolean suksesEksek = false;



        public static Boolean TimerMenuSlide_ON = true;

        public static Boolean dapatKodeUnik = false;

        public static Boolean IsBalasanPermisi_ACPQuickorder = false;
        public static Boolean IsKillPermisi_ACPQuickorder = false;

        public static string AksiPermisi_ACPQuickorder;
        public static string KodenotaPermisi_ACPQuickorder;
        public static string NoAcakPermisi_ACPQuickorder;

        public static TCP_client_utama soket_TT;

        public static int NoItem_QuickOrder = 0;


        public static List<ListKoneksiSQL> ListKoneksiSQL = new List<ListKoneksiSQL>();
        public static List<ListKoneksiSQLOPC> ListKoneksiSQLOPC = new List<ListKoneksiSQLOPC>();

        /// <summary>
        /// Reverses EncryptRJ256 with the same key, IV, mode and padding. Convert.FromBase64String
        /// throws FormatException on text that is not Base64. The trailing '\0' trim at the end
        /// removes the zero padding, and with it any NUL characters the original text itself ended
        /// with.
        /// </summary>
        public static string DecryptRJ256(string prm_text_to_decrypt)
        {
            string sEncryptedString = prm_text_to_decrypt;

            RijndaelManaged myRijndael = new RijndaelManaged();
            // Zeros padding must match EncryptRJ256. With a 256-bit block every ciphertext is a
            // multiple of 32 bytes: a 5-byte UTF-8 text becomes 32 bytes, or 44 Base64 characters.
            myRijndael.Padding = PaddingMode.Zeros;
            myRijndael.Mode = CipherMode.CBC;
            myRijndael.KeySize = 256;
            myRijndael.BlockSize = 256;

            byte[] key = System.Text.Encoding.ASCII.GetBytes(prm_key);
            byte[] IV = System.Text.Encoding.ASCII.GetBytes(prm_iv);

            ICryptoTransform decryptor = myRijndael.CreateDecryptor(key, IV);

            byte[] sEncrypted = Convert.FromBase64String(sEncryptedString);

            // Zero padding never makes the plain text longer than the ciphertext, so a buffer of
            // the ciphertext's length holds it; bytes not filled stay zero and are trimmed at the
            // return.
            byte[] fromEncrypt = new byte[sEncrypted.Length];

            MemoryStream msDecrypt = new MemoryStream(sEncrypted);
            CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);

            csDecrypt.Read(fromEncrypt, 0, fromEncrypt.Length);

            return System.Text.Encoding.UTF8.GetString(fromEncrypt).TrimEnd('\0');
        }

        /// <summary>
        /// Encodes the text as UTF-8, encrypts it through a CryptoStream into memory and returns
        /// the bytes as Base64 for DecryptRJ256 to read back.
        /// </summary>
        public static string EncryptRJ256(string prm_text_to_encrypt)
        {
            string sToEncrypt = prm_text_to_encrypt;

            RijndaelManaged myRijndael = new RijndaelManaged();
            myRijndael.Padding = PaddingMode.Zeros;
            myRijndael.Mode = CipherMode.CBC;
            myRijndael.KeySize = 256;
            myRijndael.BlockSize = 256;

            byte[] key = System.Text.Encoding.ASCII.GetBytes(prm_key);
            byte[] IV = System.Text.Encoding.ASCII.GetBytes(prm_iv);

            ICryptoTransform encryptor = myRijndael.CreateEncryptor(key, IV);

            MemoryStream msEncrypt = new MemoryStream();
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);

            byte[] toEncrypt = System.Text.Encoding.UTF8.GetBytes(sToEncrypt);

            csEncrypt.Write(toEncrypt, 0, toEncrypt.Length);
            // FlushFinalBlock pads and writes the last partial block; without it msEncrypt would
            // lack the final 32 bytes.
            csEncrypt.FlushFinalBlock();

            byte[] encrypted = msEncrypt.ToArray();

            return (Convert.ToBase64String(encrypted));
        }

        /// <summary>
        /// Wraps the query in &lt;select&gt; tags, compresses it, then swaps '=' and '+' for marker
        /// words, because in a query string '+' reads as a space and '=' splits key from value. The
        /// result starts with "?data=/data/" and ends with "&amp;mode=0", ready to append to a URL.
        /// </summary>
        public static string getFormatSELECT(string query)
        {
            string ret = "";
            ret = "?data=/data/" + CompressString.Compress("<select>" + query + "</select>").Replace("=", "/SAMADENGAN/").Replace("+", "/PLUS/") + "&mode=0";
            return ret;
        }

        /// <summary>
        /// Same as getFormatSELECT, but the &lt;insertupdate&gt; tag marks the query as a write.
        /// </summary>
        public static string getFormatINSERTUPDATE(string query)
        {
            string ret = "";
            ret = "?data=/data/" + CompressString.Compress("<insertupdate>" + query + "</insertupdate>").Replace("=", "/SAMADENGAN/").Replace("+", "/PLUS/") + "&mode=0";
            return ret;
        }

        /// <summary>
        /// POST-body form of getFormatSELECT: identical except that it has no leading '?'.
        /// </summary>
        public static string getFormatSELECTPOST(string query)
        {
            string ret = "";
            ret = "data=/data/" + CompressString.Compress("<select>" + query + "</select>").Replace("=", "/SAMADENGAN/").Replace("+", "/PLUS/") + "&mode=0";
            return ret;
        }

        /// <summary>
        /// POST-body form of getFormatINSERTUPDATE, with no leading '?'.
        /// </summary>
        public static string getFormatINSERTUPDATEPOST(string query)
        {
            string ret = "";
            ret = "data=/data/" + CompressString.Compress("<insertupdate>" + query + "</insertupdate>").Replace("=", "/SAMADENGAN/").Replace("+", "/PLUS/") + "&mode=0";
            return ret;
        }

        /// <summary>
        /// The userID is put into the URL as it is, with no escaping.
        /// </summary>
        public static string getFotobyID(string userID)
        {
            return "http://profile-photos.example/images/profpic/" + userID + ".jpg";
        }

        
        /// <summary>
        /// Rebuilds the whole string from its parts. Values go in unquoted, so a ';' inside any of
        /// them would begin a new key.
        /// </summary>
        public static void Update_mykoneksi_sql(string alamatip,string port, string database, string user, string pass)
        {
            mykoneksi_sql = "Server=" + alamatip + "," + port + "; Initial Catalog=" + database + "; Trusted_Connection=true; user id=" + user + "; password=" + pass + "; Integrated Security=false; Connect Timeout=10; MultipleActiveResultSets=true";
        }

        /// <summary>
        /// Only the address and port change; the catalog and credentials stay fixed.
        /// </summary>
        public static void Update_mykoneksi_sql_opc(string alamatip, string port)
        {
            mykoneksi_sql_opc = "Server=" + alamatip + "," + port + ";Initial Catalog=BelvaVel; Trusted_Connection=true; user id=opc_user; password=<password>; Integrated Security=false";
        }

        /// <summary>
        /// Returns false and changes nothing if any listed connection is Open. Otherwise, including
        /// when the list is empty, it clears the list, adds one connection built from the current
        /// mykoneksi_sql_opc and tries to open it, then returns true. An open failure is only
        /// logged, so a closed connection may be left in the list.
        /// </summary>
        public static bool CekDisposedAndSTARTSQL_OPC()
        {
            bool hasil = true;
            for (int i = 0; i < ListKoneksiSQLOPC.Count; i++)
            {
                // An exception while reading an entry, such as a null entry, is swallowed, so that
                // entry counts as not open.
                try
                {
                    if (ListKoneksiSQLOPC[i].koneksiSQL.State == ConnectionState.Open)
                    {
                        hasil = false;
                    }
                }
                catch (Exception ex)
                {

                }
            }
            if (hasil)
            {
                Console.WriteLine("ALL DISPOSE . START KONEKSI SQL OPC LAGI");
                ListKoneksiSQLOPC.Clear();
                ListKoneksiSQLOPC.Add(new ListKoneksiSQLOPC(new SqlConnection(mykoneksi_sql_opc)));

                try
                {
                    ListKoneksiSQLOPC[ListKoneksiSQLOPC.Count - 1].koneksiSQL.Open();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message + ex.StackTrace);
                }
            }
            return hasil;
        }

        /// <summary>
        /// Compares against DateTime.Now, so dt should be local time. Units are tried from largest
        /// to smallest and rounded half up: 400 days gives 1 year (400 % 365 = 35 &lt; 183), 548
        /// gives 2 years, 45 gives 2 months (45 % 30 = 15). Exactly 365 days falls into months: 12.
        /// A future dt yields a negative span and returns "just now".
        /// </summary>
        public static string TimeAgo(DateTime dt)
        {
            TimeSpan span = DateTime.Now - dt;
            if (span.Days > 365)
            {
                int years = (span.Days / 365);
                if (span.Days % 365 >= 183)
                    years += 1;
                return String.Format("about {0} {1} ago",
                years, years == 1 ? "year" : "years");
            }
            if (span.Days > 30)
            {
                int months = (span.Days / 30);
                if (span.Days % 30 >= 15)
                    months += 1;
                return String.Format("about {0} {1} ago",
                months, months == 1 ? "month" : "months");
            }
            if (span.Days > 0)
                return String.Format("about {0} {1} ago",
                span.Days, span.Days == 1 ? "day" : "days");
            // Hours, Minutes and Seconds are the span's components, not totals, but every larger
            // unit is already zero when they are reached.
            if (span.Hours > 0)
                return String.Format("about {0} {1} ago",
                span.Hours, span.Hours == 1 ? "hour" : "hours");
            if (span.Minutes > 0)
                return String.Format("about {0} {1} ago",
                span.Minutes, span.Minutes == 1 ? "minute" : "minutes");
            if (span.Seconds > 5)
                return String.Format("about {0} seconds ago", span.Seconds);
            return "just now";
        }

        /// <summary>
        /// Splits on single spaces only and upper-cases the first character of each word, leaving
        /// the rest unchanged, so "hELLO wORLD" becomes "HELLO WORLD". Empty pieces from repeated
        /// spaces are kept, so spacing survives. Null or empty input is returned as given.
        /// </summary>
        public static string ToTitleCase(string str)
        {
            string tStr = str;
            if (!String.IsNullOrEmpty(str))
            {
                string[] words = str.Split(new char[] { ' ' });

                for (int i = 0; i < words.Length; i++)
                {
                    var s = words[i];

                    if (s.Length > 0)
                    {
                        words[i] = s[0].ToString().ToUpper() + s.Substring(1);
                    }
                }
                tStr = String.Join(" ", words);
            }
            return tStr;
        }

        /// <summary>
        /// Creates the folder and any missing parents under Personal; an existing folder causes no
        /// error.
        /// </summary>
        public static void CreateDirektori(string nama)
        {
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string newPath = Path.Combine(docPath, nama);
            Directory.CreateDirectory(newPath);
        }

        /// <summary>
        /// Overwrites label + ".txt" in the Personal folder; bacaTXTfromFILE reads the same file.
        /// </summary>
        public static void simpanSTRINGtoTXT(string label, string isi)
        {

            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string tulis = Path.Combine(docPath, label + ".txt");

            File.WriteAllText(tulis, isi);
        }

        /// <summary>
        /// Returns the text "file tidak ada" when the file is missing, the same value a file
        /// holding exactly that text would give.
        /// </summary>
        public static string bacaTXTfromFILE(string label)
        {
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string baca = Path.Combine(docPath, label + ".txt");

            if (System.IO.File.Exists(baca))
            {
                string readText = File.ReadAllText(baca);
                Console.WriteLine(readText);
                return readText;
            }
            else
            {
                Console.WriteLine("file tidak ada");
                return "file tidak ada";
            }
        }

        /// <summary>
        /// Unlike the two methods above, label is used as the full file name, with no ".txt" added.
        /// </summary>
        public static string CekFile(string label)
        {
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string baca = Path.Combine(docPath, label);

            if (System.IO.File.Exists(baca))
            {
                return "file ada";
            }
            else
            {
                return "file tidak ada";
            }
        }

        /// <summary>
        /// A password kept on this machine is readable only by the same Windows user (DPAPI).
        /// </summary>
        public static string LindungiPassword(string pass)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(pass), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Reads back a password kept by LindungiPassword. One saved in plain text before is
        /// returned as it is, and is kept protected the next time it is saved.
        /// </summary>
        public static string BukaPassword(string simpanan)
        {
            try
            {
                // Any failure, whether bad Base64 or Unprotect failing, hands back the stored text
                // unchanged; data protected under another Windows user is therefore returned as
                // its Base64 form.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(simpanan), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return simpanan;
            }
        }

        /// <summary>
        /// Overwrites userx.txt with user, protected password and code joined by the
        /// "&lt;ttx#$%&gt;" marker; bacaDATAuserx splits on that marker, so a value containing it
        /// makes the file unreadable there.
        /// </summary>
        public static void simpanDATAuserx(string user, string pass, string kodeunik)
        {
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string tulis = Path.Combine(docPath, "userx.txt");

            File.WriteAllText(tulis, user + "<ttx#$%>" + LindungiPassword(pass) + "<ttx#$%>" + kodeunik);
        }

        /// <summary>
        /// File.Delete raises no error when the file is already gone.
        /// </summary>
        public static void hapusDATAuserx()
        {
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string tulis = Path.Combine(docPath, "userx.txt");

            File.Delete(tulis);
        }

        /// <summary>
        /// Sets userlogin and passlogin only when the file splits into exactly three pieces; the
        /// stored third piece is not used. kodeunik is always taken from xcod.txt, whether or not
        /// userx.txt exists.
        /// </summary>
        public static void bacaDATAuserx()
        {
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string baca = Path.Combine(docPath, "userx.txt");
            if (System.IO.File.Exists(baca))
            {
                string readText = File.ReadAllText(baca);
                // Regex.Escape is needed because '$' in the marker is a regex anchor.
                Regex rgx = new Regex(Regex.Escape("<ttx#$%>"));
                string[] pecah = rgx.Split(readText);
                if (pecah.Length == 3)
                {
                    userlogin = pecah[0];
                    passlogin = BukaPassword(pecah[1]);
                }
            }
            else
            {
                Console.WriteLine("file tidak ada");
            }
            kodeunik = bacaDATAkodeunik();
        }

        public static void simpanDATAkodeunik(string kodeunik)
        {
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string tulis = Path.Combine(docPath, "xcod.txt");

            File.WriteAllText(tulis, kodeunik);
        }

        public static void hapusDATAkodeunik()
        {
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string tulis = Path.Combine(docPath, "xcod.txt");

            File.Delete(tulis);
        }

        /// <summary>
        /// Returns the content of xcod.txt as is, any trailing newline included. When the file is
        /// missing, a new 15-character code is made and saved, so later calls return that same code
        /// until hapusDATAkodeunik deletes the file.
        /// </summary>
        public static string bacaDATAkodeunik()
        {
            string kode = "xxx";
            string docPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            string baca = Path.Combine(docPath, "xcod.txt");
            if (System.IO.File.Exists(baca))
            {
                string readText = File.ReadAllText(baca);
                kode = readText;
            }
            else
            {
                Console.WriteLine("file tidak ada");
                kode = GetKodeUnik(15);
                simpanDATAkodeunik(kode);
            }
            return kode;
        }

        /// <summary>
        /// Maps each cryptographic random byte onto the 62 allowed characters: byte 200 gives 200 %
        /// 62 = 14, which is 'O'. Bytes 248 to 255 wrap to indices 0 to 7, so 'A' to 'H' each come
        /// from five byte values and every other character from four. A size of 0 gives an empty
        /// string.
        /// </summary>
        public static String GetKodeUnik(int size)
        {
            String chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            string hasil = "";
            char[] stringChars = new char[size];
            byte[] randomBytes = new byte[size];
            using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(randomBytes);
            }

            for (int i = 0; i < stringChars.Length; i++)
            {
                stringChars[i] = chars[randomBytes[i] % chars.Length];
            }
            hasil = new String(stringChars);
            return hasil;
        }

        /// <summary>
        /// Builds "S" + idasal + "/D" + idtujuan + "/" + an 18-digit timestamp down to
        /// ten-thousandths of a second + "/" + 15 random characters, so two calls in the same
        /// instant still differ by their random part.
        /// </summary>
        public static string generate_kodepesan(string idasal, string idtujuan)
        {
            string datet = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string datem = DateTime.Now.ToString("yyMM");
            string dated = DateTime.Now.ToString("dd");
            string kodeacak = GetKodeUnik(15);

            string isi = "S" + idasal + "/D" + idtujuan + "/" + datet + "/" + kodeacak;
            return isi;
        }

        /// <summary>
        /// Same layout as generate_kodepesan, with "P2P_" in front.
        /// </summary>
        public static string generate_kodeP2P(string idasal, string idtujuan)
        {
            string datet = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string datem = DateTime.Now.ToString("yyMM");
            string dated = DateTime.Now.ToString("dd");
            string kodeacak = GetKodeUnik(15);

            string isi = "P2P_S" + idasal + "/D" + idtujuan + "/" + datet + "/" + kodeacak;
            return isi;
        }

        /// <summary>
        /// Joins the sender, the 18-digit timestamp and a random code with hyphens; there is no
        /// destination part.
        /// </summary>
        public static string generate_kodeImage(string idasal)
        {
            string datet = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string datem = DateTime.Now.ToString("yyMM");
            string dated = DateTime.Now.ToString("dd");
            string kodeacak = GetKodeUnik(15);

            string isi = idasal+"-" + datet + "-" + kodeacak;
            return isi;
        }

        /// <summary>
        /// Gives "Screenshot " + date and time to the second + " " + NamaPengguna; the result has
        /// no random part, so two names made in the same second by the same user are equal.
        /// </summary>
        public static string generate_namascreenshot()
        {
            string datet = DateTime.Now.ToString("yyyy-MM-dd HHmmss");
            string datem = DateTime.Now.ToString("yyMM");
            string dated = DateTime.Now.ToString("dd");
            string kodeacak = GetKodeUnik(15);

            string isi = "Screenshot " + datet + " "+ NamaPengguna;
            return isi;
        }

        /// <summary>
        /// Builds "R" + nouser + "/" + the 18-digit timestamp + "/" + 15 random characters.
        /// </summary>
        public static string generate_kodeACP(string nouser)
        {
            string datet = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            string kodeacak = GetKodeUnik(15);

            string isi = "R" + nouser + "/" + datet + "/" + kodeacak;
            return isi;
        }
    }

    /// <summary>
    /// Carries a single string, set only by the constructor and read back through GetInfo.
    /// </summary>
    public class MyEventArgs : EventArgs
    {
        private string EventInfo;
        public MyEventArgs(string Text)
        {
            EventInfo = Text;
        }
        public string GetInfo()
        {
            return EventInfo;
        }
    }
}
