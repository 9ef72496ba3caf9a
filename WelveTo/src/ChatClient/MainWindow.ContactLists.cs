/*
 * Fetches the signed-in user's contact data (the four most-hit public accounts, the user's groups
 * and the user's friends) from a remote endpoint and caches it in local SQLite tables. Each fetch
 * builds a SQL Server SELECT, wraps it with Setting_variabel.getFormatSELECTPOST and POSTs it as a
 * form body. It then deserializes the JSON array reply into Kolom_* rows and maps each row onto a
 * Model_* object. For every row it writes SQLite through EksekusiCommandSQLite as an
 * insert-if-absent followed by an update, so each key ends up with one row holding the newest
 * values. Ambil_ methods block; AmbilTask_ wrappers move them onto the thread pool, and ASYNC
 * entry points start them without blocking the caller. list_daftar_teman is the shared state:
 * TampilDaftarTeman appends to it directly, and the ByID path reads it through the WPF dispatcher
 * before adding a friend.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using WelveTo;
using WelveTo.Kolom;

namespace ChatClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region skip
        /// <summary>
        /// Returns the mapped public accounts and caches each one in PublicAccount. Any exception
        /// (network, HTTP status, JSON) is caught and logged, and the method returns only the rows
        /// mapped before the failure, so an empty list can mean either no accounts or a failed
        /// call.
        /// </summary>
        public List<Model.Model_Public_Account> Ambil_TampilDaftarPublicAccount()
        {
            List<Model.Model_Public_Account> list_isi = new List<Model.Model_Public_Account>();
            try
            {
                // Runs on the server, not in SQLite: "top 4 … order by hit desc" keeps the four
                // channels with the highest hit value. The correlated subquery counts
                // DetailTalkCenterMember rows per company, and isnull makes a missing logo arrive
                // as an empty string.
                string strSQL = "select top 4 " +
                        "t.KodeChannel as KodeAccount," +
                        "t.NamaCompany as NamaAccount," +
                        "t.KodeCompany as KodeCompany," +
                        "t.OwnerID as OwnerID," +
                        "isnull(t.LinkLogo,'') Foto, (select COUNT(d.MemberID) from DetailTalkCenterMember d where d.KodeCompany=t.KodeCompany) JumlahCustService from TalkCenterChannel t " +
                        " order by hit desc";
                // Concatenating "" turns a null result into an empty string, so GetBytes never
                // receives null.
                string dataPost = Setting_variabel.getFormatSELECTPOST(strSQL) + "";
                // ContentLength must be the UTF-8 byte count rather than the character count,
                // because non-ASCII characters take more than one byte (an "é" takes two).
                byte[] dataStream = Encoding.UTF8.GetBytes(dataPost);
                HttpWebRequest request;
                // IsTestLokal chooses between the two configured hosts; only the local URL is
                // echoed to the console.
                if (!Setting_variabel.IsTestLokal)
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_online);
                }
                else
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + WelveTo.Setting_variabel.url_lokal);
                }
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // HttpWebRequest needs ContentLength before GetRequestStream is called, and the
                // body written below must match it exactly.
                request.ContentLength = dataStream.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(dataStream, 0, dataStream.Length);
                    stream.Close();
                }

                // GetResponse throws a WebException for error status codes, which lands in the
                // catch below and ends the whole fetch.
                using (WebResponse response = request.GetResponse())
                {
                    Stream dataStreamResponse = response.GetResponseStream();

                    StreamReader reader = new StreamReader(dataStreamResponse);

                    var hasil = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + hasil);

                    // The reply is expected to be a JSON array whose property names match the
                    // column aliases in the query. A literal null reply deserializes to null, and
                    // the foreach then throws, which the outer catch logs.
                    var deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Kolom_PublicAccount>>(hasil);

                    foreach (Kolom_PublicAccount item in deserialized)
                    {
                        Model.Model_Public_Account isi = new Model.Model_Public_Account();
                        isi.KodeAccount = item.KodeAccount;
                        isi.NamaAccount = item.NamaAccount;
                        isi.KodeCompany = item.KodeCompany;
                        isi.OwnerID = item.OwnerID;
                        isi.Foto = item.Foto;
                        isi.JumlahCustService = (int)item.JumlahCustService;

                        list_isi.Add(isi);

                        // Inserts a row only when no row with this KodeCompany exists; the
                        // select-from-subquery with "where not exists" lets a plain INSERT be
                        // conditional. String values pass through SqlText, and the integer count
                        // is concatenated unquoted.
                        EksekusiCommandSQLite("insert into PublicAccount (KodeAccount,NamaAccount,KodeCompany,OwnerID,Foto,JumlahCustService)  select * from (select '" + SqlText(isi.KodeAccount) + "','" + SqlText(isi.NamaAccount) + "','" + SqlText(isi.KodeCompany) + "','" + SqlText(isi.OwnerID) + "','" + SqlText(isi.Foto) + "'," + isi.JumlahCustService + ") as tmp  where not exists (select * from PublicAccount where KodeCompany='" + SqlText(isi.KodeCompany) + "' )  ");

                        // Runs after the conditional insert, so a new row is written twice with
                        // the same values while an existing row gets refreshed. KodeAccount is not
                        // in the SET list, so an existing row keeps the KodeAccount it was first
                        // inserted with.
                        EksekusiCommandSQLite("update PublicAccount set NamaAccount='" + SqlText(isi.NamaAccount) + "',OwnerID='" + SqlText(isi.OwnerID) + "',Foto='" + SqlText(isi.Foto) + "',JumlahCustService=" + isi.JumlahCustService + "  where KodeCompany='" + SqlText(isi.KodeCompany) + "' ");
                    }
                    dataStreamResponse.Close();
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                // Logging is the only error handling; the caller gets the partial list with no
                // sign that a failure happened.
                Console.WriteLine(ex.Message + " " + ex.StackTrace);
            }
            return list_isi;
        }

        /// <summary>
        /// Task.Run moves the blocking HTTP round trip and the SQLite writes off the calling
        /// thread, so a UI-thread caller stays responsive while awaiting.
        /// </summary>
        public async Task<List<Model.Model_Public_Account>> AmbilTask_TampilDaftarPublicAccount()
        {
            var result = await Task.Run(() => Ambil_TampilDaftarPublicAccount());
            return result;
        }
        /// <summary>
        /// Fire-and-forget entry point: control returns to the caller at the first await, and the
        /// fetch, including its SQLite caching, finishes on the thread pool. Being async void, it
        /// gives the caller nothing to await or observe.
        /// </summary>
        public async void ASYNCTampilDaftarPublicAccount()
        {
            List<Model.Model_Public_Account> list_public_account = await AmbilTask_TampilDaftarPublicAccount();

            await Task.Factory.StartNew(() =>
            {



            });
        }
        /// <summary>
        /// Returns the groups the current user belongs to and caches each in MasterGrup keyed by
        /// KodeGrup. Exceptions are logged, and the list built so far is returned.
        /// </summary>
        public List<Model.Model_Grup> Ambil_TampilDaftarGrup()
        {
            List<Model.Model_Grup> list_isi = new List<Model.Model_Grup>();
            try
            {
                // Starts from the user's membership rows in detailgroupmember. With the LEFT OUTER
                // JOIN, a membership whose group is absent from mastergroup still comes back, with
                // a null name and owner; isnull covers only the description and the logo.
                string strSQL = "select " +
                        "d.kodegroup as KodeGrup," +
                        "m.namagroup as NamaGrup," +
                        "isnull(m.Deskripsi,'') Deskripsi," +
                        "isnull(m.linklogo,'') Foto," +
                        "m.ownerid as OwnerID " +
                        "from detailgroupmember d LEFT OUTER JOIN mastergroup m " +
                        " on m.kodegroup = d.kodegroup where d.userid='" + SqlText(Setting_variabel.UserID) + "' ";
                string dataPost = Setting_variabel.getFormatSELECTPOST(strSQL) + "";
                byte[] dataStream = Encoding.UTF8.GetBytes(dataPost);
                HttpWebRequest request;
                if (!Setting_variabel.IsTestLokal)
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_online);
                }
                else
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + WelveTo.Setting_variabel.url_lokal);
                }
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = dataStream.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(dataStream, 0, dataStream.Length);
                    stream.Close();
                }

                using (WebResponse response = request.GetResponse())
                {
                    Stream dataStreamResponse = response.GetResponseStream();

                    StreamReader reader = new StreamReader(dataStreamResponse);

                    var hasil = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + hasil);

                    var deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Kolom_Grup>>(hasil);

                    foreach (Kolom_Grup item in deserialized)
                    {
                        Model.Model_Grup isi = new Model.Model_Grup();
                        isi.KodeGrup = item.KodeGrup;
                        isi.NamaGrup = item.NamaGrup;
                        isi.Deskripsi = item.Deskripsi;
                        isi.Foto = item.Foto;
                        isi.OwnerID = item.OwnerID;


                        list_isi.Add(isi);
                        // Conditional insert keyed on KodeGrup: a group already cached gets no
                        // second row.
                        EksekusiCommandSQLite("insert into MasterGrup (KodeGrup,NamaGrup,Deskripsi,Foto,OwnerID)  select * from (select '" + SqlText(isi.KodeGrup) + "','" + SqlText(isi.NamaGrup) + "','" + SqlText(isi.Deskripsi) + "','" + SqlText(isi.Foto) + "','" + SqlText(isi.OwnerID) + "') as tmp  where not exists (select * from MasterGrup where KodeGrup='" + SqlText(isi.KodeGrup) + "' )  ");
                        // Overwrites every cached column except the KodeGrup key, so local data
                        // follows the server on each fetch.
                        EksekusiCommandSQLite("update MasterGrup set NamaGrup='" + SqlText(isi.NamaGrup) + "',Deskripsi='" + SqlText(isi.Deskripsi) + "',Foto='" + SqlText(isi.Foto) + "',OwnerID='" + SqlText(isi.OwnerID) + "'  where KodeGrup='" + SqlText(isi.KodeGrup) + "' ");
                    }
                    dataStreamResponse.Close();
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + " " + ex.StackTrace);
            }
            return list_isi;
        }

        public async Task<List<Model.Model_Grup>> AmbilTask_TampilDaftarGrup()
        {
            var result = await Task.Run(() => Ambil_TampilDaftarGrup());
            return result;
        }
        public async void ASYNCTampilDaftarGrup()
        {
            List<Model.Model_Grup> list_grup = await AmbilTask_TampilDaftarGrup();

            await Task.Factory.StartNew(() =>
            {

            });
        }
        /// <summary>
        /// Returns the current user's friends and writes each into both MasterTeman and
        /// MasterDaftarPengguna. Unlike TampilDaftarTeman, it leaves list_daftar_teman untouched
        /// and does not set TipeAkun, KodeCompany or KodeGrup.
        /// </summary>
        public List<Model.Model_Teman> Ambil_TampilDaftarTeman()
        {
            List<Model.Model_Teman> list_isi = new List<Model.Model_Teman>();
            try
            {
                // Implicit join from detailteman (the user's friend links) to masterpengguna on
                // temanid. The photo URL is assembled on the server from each UserID, and
                // coordinates come back under Str* aliases because they are parsed on the client.
                string strSQL = "select " +
                        "m.userid as UserID," +
                        "m.namalengkap as NamaTeman," +
                        "m.statusprofil as StatusProfil," +
                        "'http://profiles.example/images/profpic/'+m.UserID+'.jpg' as Foto," +
                        "m.email as Email," +
                        "isnull(m.gender,0) as Gender," +
                        "isnull(m.statusonline,0) as IsOnline," +
                        "m.latitude as StrLatitude," +
                        "m.longitude as StrLongitude," +
                        "isnull(m.alamat,'') as Alamat " +
                        "from detailteman d, masterpengguna m where d.userid='" + SqlText(Setting_variabel.UserID) + "' and m.userid=d.temanid order by NamaLengkap asc";
                string dataPost = Setting_variabel.getFormatSELECTPOST(strSQL) + "";
                byte[] dataStream = Encoding.UTF8.GetBytes(dataPost);
                HttpWebRequest request;
                if (!Setting_variabel.IsTestLokal)
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_online);
                }
                else
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + WelveTo.Setting_variabel.url_lokal);
                }
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = dataStream.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(dataStream, 0, dataStream.Length);
                    stream.Close();
                }

                using (WebResponse response = request.GetResponse())
                {
                    Stream dataStreamResponse = response.GetResponseStream();

                    StreamReader reader = new StreamReader(dataStreamResponse);

                    var hasil = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + hasil);
                    
                    var deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Kolom_Teman>>(hasil);

                    foreach (Kolom_Teman item in deserialized)
                    {
                        Model.Model_Teman isi = new Model.Model_Teman();
                        isi.UserID = item.UserID;
                        isi.NamaTeman = item.NamaTeman;
                        isi.StatusProfil = item.StatusProfil;
                        isi.Foto = item.Foto;
                        isi.Email = item.Email;
                        // The server sends gender as a flag defaulting to 0 through isnull, so
                        // true becomes "Female", while false, including a missing value, becomes
                        // "Male".
                        if (item.Gender)
                            isi.Gender = "Female";
                        else
                            isi.Gender = "Male";
                        isi.IsOnline = item.IsOnline;
                        // A null coordinate becomes "0" and so 0.0. InvariantCulture makes "-6.2"
                        // parse as minus six point two whatever the machine locale. Text that is
                        // not a number throws FormatException, which stops the loop, and the rows
                        // already mapped are returned.
                        isi.Latitude = double.Parse(item.StrLatitude ?? "0", CultureInfo.InvariantCulture);
                        isi.Longitude = double.Parse(item.StrLongitude ?? "0", CultureInfo.InvariantCulture);
                        isi.Alamat = item.Alamat;

                        list_isi.Add(isi);
                        // Coordinates are written unquoted with InvariantCulture, so the decimal
                        // separator is always '.'. Under a locale using ',' the value 1.5 would
                        // become "1,5" and split into two values in the SELECT list, shifting
                        // every column after it.
                        EksekusiCommandSQLite("insert into MasterTeman (UserID,Email,Nama,StatusProfil,Foto,Gender,Alamat,Latitude,Longitude)  select * from (select '" + SqlText(isi.UserID) + "','" + SqlText(isi.Email) + "','" + SqlText(isi.NamaTeman) + "','" + SqlText(isi.StatusProfil) + "','" + SqlText(isi.Foto) + "','" + SqlText(isi.Gender) + "','" + SqlText(isi.Alamat) + "'," + isi.Latitude.ToString(CultureInfo.InvariantCulture) + "," + isi.Longitude.ToString(CultureInfo.InvariantCulture) + ") as tmp  where not exists (select * from MasterTeman where UserID='" + SqlText(isi.UserID) + "' )  ");
                        EksekusiCommandSQLite("update MasterTeman set Nama='" + SqlText(isi.NamaTeman) + "',StatusProfil='" + SqlText(isi.StatusProfil) + "',Foto='" + SqlText(isi.Foto) + "',Gender='" + SqlText(isi.Gender) + "',Alamat='" + SqlText(isi.Alamat) + "',Latitude=" + isi.Latitude.ToString(CultureInfo.InvariantCulture) + ",Longitude=" + isi.Longitude.ToString(CultureInfo.InvariantCulture) + "  where UserID='" + SqlText(isi.UserID) + "' ");

                        // Mirrors the same friend into MasterDaftarPengguna with the same
                        // insert-if-absent then update pair, keyed on UserID.
                        EksekusiCommandSQLite("insert into MasterDaftarPengguna (UserID,Email,Nama,StatusProfil,Foto,Gender,Alamat,Latitude,Longitude)  select * from (select '" + SqlText(isi.UserID) + "','" + SqlText(isi.Email) + "','" + SqlText(isi.NamaTeman) + "','" + SqlText(isi.StatusProfil) + "','" + SqlText(isi.Foto) + "','" + SqlText(isi.Gender) + "','" + SqlText(isi.Alamat) + "'," + isi.Latitude.ToString(CultureInfo.InvariantCulture) + "," + isi.Longitude.ToString(CultureInfo.InvariantCulture) + ") as tmp  where not exists (select * from MasterDaftarPengguna where UserID='" + SqlText(isi.UserID) + "' )  ");
                        EksekusiCommandSQLite("update MasterDaftarPengguna set Nama='" + SqlText(isi.NamaTeman) + "',StatusProfil='" + SqlText(isi.StatusProfil) + "',Foto='" + SqlText(isi.Foto) + "',Gender='" + SqlText(isi.Gender) + "',Alamat='" + SqlText(isi.Alamat) + "',Latitude=" + isi.Latitude.ToString(CultureInfo.InvariantCulture) + ",Longitude=" + isi.Longitude.ToString(CultureInfo.InvariantCulture) + "  where UserID='" + SqlText(isi.UserID) + "' ");
                    }
                    dataStreamResponse.Close();
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + " " + ex.StackTrace);
            }
            return list_isi;
        }

        /// <summary>
        /// Runs the blocking friend fetch on the thread pool and hands back its list.
        /// </summary>
        public async Task<List<Model.Model_Teman>> AmbilTask_TampilDaftarTeman()
        {
            var result = await Task.Run(() => Ambil_TampilDaftarTeman());
            return result;
        }
        /// <summary>
        /// Ordering: the chat home list is loaded only after the friend fetch has finished, so the
        /// friend rows are already cached in SQLite when it runs.
        /// </summary>
        public async void ASYNCTampilDaftarTeman()
        {
            List<Model.Model_Teman> list_teman = await AmbilTask_TampilDaftarTeman();
            await Task.Factory.StartNew(() =>
            {
             
            });
            ASYNCAmbil_Daftar_Chat_Home();
        }

        /// <summary>
        /// Synchronous friend load that appends straight into the shared list_daftar_teman and
        /// caches only into MasterTeman, not MasterDaftarPengguna. Every loaded entry is tagged as
        /// TipeAkun "FRIEND", with empty company and group codes.
        /// </summary>
        private void TampilDaftarTeman()
        {
            try
            {

                // The same query as Ambil_TampilDaftarTeman, so both paths see the same columns
                // and aliases for Kolom_Teman.
                string strSQL = "select " +
                    "m.userid as UserID," +
                    "m.namalengkap as NamaTeman," +
                    "m.statusprofil as StatusProfil," +
                    "'http://profiles.example/images/profpic/'+m.UserID+'.jpg' as Foto," +
                    "m.email as Email," +
                    "isnull(m.gender,0) as Gender," +
                    "isnull(m.statusonline,0) as IsOnline," +
                    "m.latitude as StrLatitude," +
                    "m.longitude as StrLongitude," +
                    "isnull(m.alamat,'') as Alamat " +
                    "from detailteman d, masterpengguna m where d.userid='" + SqlText(Setting_variabel.UserID) + "' and m.userid=d.temanid order by NamaLengkap asc";
                string dataPost = Setting_variabel.getFormatSELECTPOST(strSQL) + "";
                byte[] dataStream = Encoding.UTF8.GetBytes(dataPost);
                HttpWebRequest request;
                if (!Setting_variabel.IsTestLokal)
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_online);
                }
                else
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + WelveTo.Setting_variabel.url_lokal);
                }
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = dataStream.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(dataStream, 0, dataStream.Length);
                    stream.Close();
                }

                using (WebResponse response = request.GetResponse())
                {
                    Stream dataStreamResponse = response.GetResponseStream();

                    StreamReader reader = new StreamReader(dataStreamResponse);

                    var hasil = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + hasil);

                    var deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Kolom_Teman>>(hasil);
                    foreach (Kolom_Teman item in deserialized)
                    {
                        Model.Model_Teman isi = new Model.Model_Teman();
                        isi.UserID = item.UserID;
                        isi.NamaTeman = item.NamaTeman;
                        isi.StatusProfil = item.StatusProfil;
                        isi.Foto = item.Foto;
                        isi.Email = item.Email;
                        if (item.Gender)
                            isi.Gender = "Female";
                        else
                            isi.Gender = "Male";
                        isi.IsOnline = item.IsOnline;
                        isi.Latitude = double.Parse(item.StrLatitude ?? "0", CultureInfo.InvariantCulture);
                        isi.Longitude = double.Parse(item.StrLongitude ?? "0", CultureInfo.InvariantCulture);
                        isi.Alamat = item.Alamat;
                        // These markers tell friend entries apart in list_daftar_teman; companies
                        // or groups would carry a KodeCompany or KodeGrup instead.
                        isi.TipeAkun = "FRIEND";
                        isi.KodeCompany = "";
                        isi.KodeGrup = "";

                        // Adds to list_daftar_teman on the calling thread, with no dispatcher call
                        // and no duplicate check, so calling this twice lists each friend twice.
                        list_daftar_teman.Add(isi);
                        EksekusiCommandSQLite("insert into MasterTeman (UserID,Email,Nama,StatusProfil,Foto,Gender,Alamat,Latitude,Longitude)  select * from (select '" + SqlText(isi.UserID) + "','" + SqlText(isi.Email) + "','" + SqlText(isi.NamaTeman) + "','" + SqlText(isi.StatusProfil) + "','" + SqlText(isi.Foto) + "','" + SqlText(isi.Gender) + "','" + SqlText(isi.Alamat) + "'," + isi.Latitude.ToString(CultureInfo.InvariantCulture) + "," + isi.Longitude.ToString(CultureInfo.InvariantCulture) + ") as tmp  where not exists (select * from MasterTeman where UserID='" + SqlText(isi.UserID) + "' )  ");
                        EksekusiCommandSQLite("update MasterTeman set Nama='" + SqlText(isi.NamaTeman) + "',StatusProfil='" + SqlText(isi.StatusProfil) + "',Foto='" + SqlText(isi.Foto) + "',Gender='" + SqlText(isi.Gender) + "',Alamat='" + SqlText(isi.Alamat) + "',Latitude=" + isi.Latitude.ToString(CultureInfo.InvariantCulture) + ",Longitude=" + isi.Longitude.ToString(CultureInfo.InvariantCulture) + "  where UserID='" + SqlText(isi.UserID) + "' ");
                    }

                    dataStreamResponse.Close();
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + " " + ex.StackTrace);
            }
            // Sits after the try/catch, so the chat home list is loaded even when the friend fetch
            // failed or returned nothing.
            Ambil_Daftar_Chat_Home();
        }

        /// <summary>
        /// Fetches one friend by userid and returns that friend only when list_daftar_teman does
        /// not already hold the id. In that case it also caches the friend in MasterTeman and
        /// MasterDaftarPengguna; otherwise it returns an empty list and writes nothing.
        /// </summary>
        public List<Model.Model_Teman> Ambil_TampilDaftarTemanByID(string userid)
        {
            List<Model.Model_Teman> list_isi = new List<Model.Model_Teman>();
            try
            {
                // Adds m.userid = userid to the friend query, so rows come back only if userid is
                // one of the current user's friends; for anyone else the result is empty.
                string strSQL = "select " +
                    "m.userid as UserID," +
                    "m.namalengkap as NamaTeman," +
                    "m.statusprofil as StatusProfil," +
                    "'http://profiles.example/images/profpic/'+m.UserID+'.jpg' as Foto," +
                    "m.email as Email," +
                    "isnull(m.gender,0) as Gender," +
                    "isnull(m.statusonline,0) as IsOnline," +
                    "m.latitude as StrLatitude," +
                    "m.longitude as StrLongitude," +
                    "isnull(m.alamat,'') as Alamat " +
                    "from detailteman d, masterpengguna m where d.userid='" + SqlText(Setting_variabel.UserID) + "' and m.userid=d.temanid and m.userid='" + SqlText(userid) + "' order by NamaLengkap asc";
                string dataPost = Setting_variabel.getFormatSELECTPOST(strSQL) + "";
                byte[] dataStream = Encoding.UTF8.GetBytes(dataPost);
                HttpWebRequest request;
                if (!Setting_variabel.IsTestLokal)
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_online);
                }
                else
                {
                    request = WebRequest.CreateHttp("http://" + WelveTo.Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + WelveTo.Setting_variabel.url_lokal);
                }
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = dataStream.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(dataStream, 0, dataStream.Length);
                    stream.Close();
                }

                using (WebResponse response = request.GetResponse())
                {
                    Stream dataStreamResponse = response.GetResponseStream();

                    StreamReader reader = new StreamReader(dataStreamResponse);

                    var hasil = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + hasil);

                    var deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Kolom_Teman>>(hasil);
                    foreach (Kolom_Teman item in deserialized)
                    {
                        // Dispatcher.Invoke runs the lookup on the UI thread and blocks this pool
                        // thread until it returns. ToList takes a snapshot, so the check reads
                        // list_daftar_teman on its owning thread and never hands back a live
                        // query. The match uses the userid parameter, which the server filter
                        // makes equal to item.UserID.
                        var cekdaftar = System.Windows.Application.Current.Dispatcher.Invoke(() => (from z in list_daftar_teman where z.UserID == userid select z).ToList());
                        if (cekdaftar != null)
                        {
                            // A count of zero means the friend is not displayed yet; a friend
                            // already listed is skipped entirely, including the SQLite refresh.
                            if (cekdaftar.Count == 0) {
                                Model.Model_Teman isi = new Model.Model_Teman();
                                isi.UserID = item.UserID;
                                isi.NamaTeman = item.NamaTeman;
                                isi.StatusProfil = item.StatusProfil;
                                isi.Foto = item.Foto;
                                isi.Email = item.Email;
                                if (item.Gender)
                                    isi.Gender = "Female";
                                else
                                    isi.Gender = "Male";
                                isi.IsOnline = item.IsOnline;
                                isi.Latitude = double.Parse(item.StrLatitude ?? "0", CultureInfo.InvariantCulture);
                                isi.Longitude = double.Parse(item.StrLongitude ?? "0", CultureInfo.InvariantCulture);
                                isi.Alamat = item.Alamat;

                                list_isi.Add(isi);
                                // Same insert-if-absent then update pair as the full friend load,
                                // keyed on UserID, so the cached row matches what the bulk load
                                // would write.
                                EksekusiCommandSQLite("insert into MasterTeman (UserID,Email,Nama,StatusProfil,Foto,Gender,Alamat,Latitude,Longitude)  select * from (select '" + SqlText(isi.UserID) + "','" + SqlText(isi.Email) + "','" + SqlText(isi.NamaTeman) + "','" + SqlText(isi.StatusProfil) + "','" + SqlText(isi.Foto) + "','" + SqlText(isi.Gender) + "','" + SqlText(isi.Alamat) + "'," + isi.Latitude.ToString(CultureInfo.InvariantCulture) + "," + isi.Longitude.ToString(CultureInfo.InvariantCulture) + ") as tmp  where not exists (select * from MasterTeman where UserID='" + SqlText(isi.UserID) + "' )  ");
                                EksekusiCommandSQLite("update MasterTeman set Nama='" + SqlText(isi.NamaTeman) + "',StatusProfil='" + SqlText(isi.StatusProfil) + "',Foto='" + SqlText(isi.Foto) + "',Gender='" + SqlText(isi.Gender) + "',Alamat='" + SqlText(isi.Alamat) + "',Latitude=" + isi.Latitude.ToString(CultureInfo.InvariantCulture) + ",Longitude=" + isi.Longitude.ToString(CultureInfo.InvariantCulture) + "  where UserID='" + SqlText(isi.UserID) + "' ");

                                EksekusiCommandSQLite("insert into MasterDaftarPengguna (UserID,Email,Nama,StatusProfil,Foto,Gender,Alamat,Latitude,Longitude)  select * from (select '" + SqlText(isi.UserID) + "','" + SqlText(isi.Email) + "','" + SqlText(isi.NamaTeman) + "','" + SqlText(isi.StatusProfil) + "','" + SqlText(isi.Foto) + "','" + SqlText(isi.Gender) + "','" + SqlText(isi.Alamat) + "'," + isi.Latitude.ToString(CultureInfo.InvariantCulture) + "," + isi.Longitude.ToString(CultureInfo.InvariantCulture) + ") as tmp  where not exists (select * from MasterDaftarPengguna where UserID='" + SqlText(isi.UserID) + "' )  ");
                                EksekusiCommandSQLite("update MasterDaftarPengguna set Nama='" + SqlText(isi.NamaTeman) + "',StatusProfil='" + SqlText(isi.StatusProfil) + "',Foto='" + SqlText(isi.Foto) + "',Gender='" + SqlText(isi.Gender) + "',Alamat='" + SqlText(isi.Alamat) + "',Latitude=" + isi.Latitude.ToString(CultureInfo.InvariantCulture) + ",Longitude=" + isi.Longitude.ToString(CultureInfo.InvariantCulture) + "  where UserID='" + SqlText(isi.UserID) + "' ");

                            }
                        }
                    }

                    dataStreamResponse.Close();
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + " " + ex.StackTrace);
            }

            return list_isi;
        }

        /// <summary>
        /// Thread-pool wrapper, so the blocking HTTP call and the dispatcher round trip inside it
        /// never run on the UI thread itself.
        /// </summary>
        public async Task<List<Model.Model_Teman>> AmbilTask_TampilDaftarTemanByID(string userid)
        {
            var result = await Task.Run(() => Ambil_TampilDaftarTemanByID(userid));
            return result;
        }
        /// <summary>
        /// Three steps run in order: fetch the friend (empty when already listed or not a friend),
        /// pass the result and id to updateListTemanUserTeman on the thread pool, and then re-sort
        /// list_daftar_teman by FlagSorting on the UI thread. Awaiting the update first means the
        /// sort sees its changes.
        /// </summary>
        public async void ASYNCTampilDaftarTemanByID(string userid)
        {
            List<Model.Model_Teman> list_teman = await AmbilTask_TampilDaftarTemanByID(userid);
            await Task.Factory.StartNew(() =>
            {
                updateListTemanUserTeman(list_teman, userid);
            });

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Sorting runs through the dispatcher because list_daftar_teman is read and sorted
                // on the UI thread in this file.
                list_daftar_teman.Sort(teman => teman.FlagSorting, true);
            });
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL string literal: null becomes an empty
        /// string, and each single quote is doubled, so it's becomes it''s. Only quoted values go
        /// through it; numbers such as counts and coordinates are concatenated directly.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
        #endregion
    }
}
