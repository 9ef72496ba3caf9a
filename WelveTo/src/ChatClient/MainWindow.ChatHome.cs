/*
 * Loads user profiles from a remote query endpoint and builds the chat-home conversation list from
 * the local SQLite chat history. Download_PenggunaByID and TampilDaftarTemanByID each send a SQL
 * SELECT text, wrapped by Setting_variabel.getFormatSELECTPOST, as a form-encoded POST to either
 * the online or the local server. They deserialize the JSON reply into Kolom_Teman rows and mirror
 * each row into a local table with an insert-if-absent followed by an update.
 * Ambil_Ambil_Daftar_Chat_Home resolves a display name, photo and unread count for each
 * conversation in HistoryChat; ASYNCAmbil_Daftar_Chat_Home runs it on the thread pool and refills
 * list_daftar_chat_home through the dispatcher. The remaining methods rotate the main tab
 * selection and forward sign-out.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using SQLite;
using System.Windows.Controls;
using System.Windows.Documents;
using ChatClient.Model;
using Shared;
using System.Collections.ObjectModel;
using WelveTo;
using WelveTo.Kolom;
using static ChatClient.Database_Total;

namespace ChatClient
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Fetches the profile of one user id from the server, returns it as Model_Teman entries
        /// and caches each entry in the local MasterDaftarPengguna table. It blocks on network I/O,
        /// so callers run it through AmbilTask_Download_PenggunaByID. Any exception is logged and
        /// swallowed, so the caller gets whatever rows were added before the failure, possibly
        /// none.
        /// </summary>
        public List<Model_Teman> Download_PenggunaByID(string userid)
        {
            List<Model_Teman> list_output = new List<Model_Teman>();
            try
            {

                // The photo URL is built by appending the user id and ".jpg" to a fixed path. The
                // isnull defaults make a missing gender read as 0 (Male), a missing online flag
                // read as false, and a missing address read as an empty string.
                String strSQL = "select m.userid as UserID,"
                    + "m.namalengkap as NamaTeman,"
                    + "m.statusprofil as StatusProfil,"
                    + "'http://media.example/images/profpic/'+m.UserID+'.jpg' as Foto,"
                    + "m.email as Email,isnull(m.gender,0) as Gender,isnull(m.statusonline,0) as IsOnline,"
                    + "m.latitude as StrLatitude,"
                    + "m.longitude as StrLongitude,"
                    + "isnull(m.alamat,'') as Alamat from masterpengguna m where m.userid='" + EscapeSqlLiteral(userid) + "'";

                // getFormatSELECTPOST is evaluated twice; a null result is sent as an empty body
                // instead of failing in GetBytes.
                String kirim = Setting_variabel.getFormatSELECTPOST(strSQL) == null ? "" : Setting_variabel.getFormatSELECTPOST(strSQL);
                byte[] buff = System.Text.Encoding.UTF8.GetBytes(kirim);


                System.Net.HttpWebRequest webRequest;

                // IsTestLokal chooses between the local and the online host; only the local choice
                // logs the address.
                if (Setting_variabel.IsTestLokal == false)
                {
                    webRequest = (HttpWebRequest)WebRequest.Create("http://" + Setting_variabel.url_online);
                }
                else
                {
                    webRequest = (HttpWebRequest)WebRequest.Create("http://" + Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + Setting_variabel.url_lokal);
                }
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is the UTF-8 byte count, not the string length, so query text with
                // non-ASCII characters still matches the body that is written.
                webRequest.ContentLength = buff.Length;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(buff, 0, buff.Length);
                    stream.Close();
                }
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    Stream dataStream = webResponse.GetResponseStream();
                    StreamReader sr = new StreamReader(dataStream);
                    string hasil = sr.ReadToEnd();

                    Console.WriteLine("Pesan:" + hasil);

                    // A reply of "null" deserializes to null, and the foreach then throws; the
                    // outer catch handles it and an empty list is returned.
                    List<Kolom_Teman> deserialize_pesan_JSON = JsonConvert.DeserializeObject<List<Kolom_Teman>>(hasil);
                    foreach (Kolom_Teman kol in deserialize_pesan_JSON)
                    {
                        Model_Teman sel = new Model_Teman();
                        sel.UserID = kol.UserID;
                        sel.NamaTeman = kol.NamaTeman;
                        sel.StatusProfil = kol.StatusProfil;
                        sel.Foto = kol.Foto;
                        sel.Email = kol.Email;
                        // Only a true Gender maps to "Female"; false maps to "Male". This text is
                        // later written unescaped into SQL, which works because it is always one
                        // of these two literals.
                        if (kol.Gender == true)
                        {
                            sel.Gender = "Female";
                        }
                        else
                        {
                            sel.Gender = "Male";
                        }

                        sel.IsOnline = kol.IsOnline;
                        // Null coordinates become 0. Parsing with the invariant culture reads
                        // "-7.25" with a dot separator on any system locale. A non-numeric string
                        // throws FormatException, which ends the loop and keeps only the rows
                        // added before it.
                        sel.Latitude = Double.Parse(kol.StrLatitude ?? "0", CultureInfo.InvariantCulture);
                        sel.Longitude = Double.Parse(kol.StrLongitude ?? "0", CultureInfo.InvariantCulture);
                        sel.Alamat = kol.Alamat;

                        Console.WriteLine("DOWNLOAD >>>> " + sel.NamaTeman + " - " + sel.UserID);

                        list_output.Add(sel);

                        // This is a two-step upsert. The insert runs only when no row with this
                        // UserID exists, and the update then always runs. A new user is inserted
                        // and immediately updated with the same values, while an existing user is
                        // only updated. Email is written only by the insert, so a changed email
                        // never reaches an existing row. Coordinates are formatted with the
                        // invariant culture so the SQL keeps a dot as the decimal separator.
                        EksekusiCommandSQLite("insert into MasterDaftarPengguna (UserID,Email,Nama,StatusProfil,Foto,Gender,Alamat,Latitude,Longitude)  select * from (select '" + EscapeSqlLiteral(sel.UserID) + "','" + EscapeSqlLiteral(sel.Email) + "','" + EscapeSqlLiteral(sel.NamaTeman) + "','" + EscapeSqlLiteral(sel.StatusProfil) + "','" + EscapeSqlLiteral(sel.Foto) + "','" + sel.Gender + "','" + EscapeSqlLiteral(sel.Alamat) + "'," + sel.Latitude.ToString(CultureInfo.InvariantCulture) + "," + sel.Longitude.ToString(CultureInfo.InvariantCulture) + ") as tmp  where not exists (select * from MasterDaftarPengguna where UserID='" + EscapeSqlLiteral(sel.UserID) + "' )  ");
                        EksekusiCommandSQLite("update MasterDaftarPengguna set Nama='" + EscapeSqlLiteral(sel.NamaTeman) + "',StatusProfil='" + EscapeSqlLiteral(sel.StatusProfil) + "',Foto='" + EscapeSqlLiteral(sel.Foto) + "',Gender='" + sel.Gender + "',Alamat='" + EscapeSqlLiteral(sel.Alamat) + "',Latitude=" + sel.Latitude.ToString(CultureInfo.InvariantCulture) + ",Longitude=" + sel.Longitude.ToString(CultureInfo.InvariantCulture) + "  where UserID='" + EscapeSqlLiteral(sel.UserID) + "' ");
                    }
                    dataStream.Close();
                    webResponse.Close();
                }
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.Message + " " + e1.StackTrace);
            }

            // Rows already added are returned even when a later row or the request failed.
            return list_output;
        }

        /// <summary>
        /// Runs the blocking download on the thread pool so the awaiting UI caller is not frozen.
        /// </summary>
        public async Task<List<Model_Teman>> AmbilTask_Download_PenggunaByID(string userid)
        {
            List<Model_Teman> list = await Task.Run<List<Model_Teman>>(() => Download_PenggunaByID(userid));
            return list;
        }

        /// <summary>
        /// Downloads the profile and then, on the UI thread, opens a chat in tabcontrol_dalam. It
        /// passes the downloaded list and a tab key shaped as userid_split_kodecom_split_kodegrup;
        /// for example, user "u1", company "C9" and an empty group give "u1_split_C9_split_". Both
        /// friend-list toggle buttons are then unchecked.
        /// </summary>
        public async void EKSEK_Download_PenggunaByID(string userid,string kodecom,string kodegrup,string namasebelum)
        {
            List<Model_Teman> list_pengguna = await AmbilTask_Download_PenggunaByID(userid);
            Application.Current.Dispatcher.Invoke(() =>
            {
                new_chat(tabcontrol_dalam, userid, userid + "_split_" + kodecom+"_split_"+kodegrup, userid,namasebelum,"", list_pengguna,true,kodecom,kodegrup, null);

                btn_daftar_teman.IsChecked = false;
                btn_daftar_teman_umum.IsChecked = false;
            });
        }
        /// <summary>
        /// Uses the same request flow as Download_PenggunaByID, but the query joins detailteman so
        /// that the user is returned only when they are a friend of the signed-in
        /// Setting_variabel.UserID. Results go into list_daftar_teman and the MasterTeman table
        /// instead of being returned. Failures are only logged.
        /// </summary>
        private void TampilDaftarTemanByID(string userid)
        {
        
       
            try
            {

                String strSQL = "select m.userid as UserID,m.namalengkap as NamaTeman,m.statusprofil as StatusProfil,'http://media.example/images/profpic/'+m.UserID+'.jpg' as Foto,m.email as Email,isnull(m.gender,0) as Gender,isnull(m.statusonline,0) as IsOnline,m.latitude as StrLatitude,m.longitude as StrLongitude,isnull(m.alamat,'') as Alamat from detailteman d, masterpengguna m where d.userid='" + Setting_variabel.UserID + "' and m.userid=d.temanid and m.userid='" + EscapeSqlLiteral(userid) + "' order by NamaLengkap asc";
                String kirim = Setting_variabel.getFormatSELECTPOST(strSQL) == null ? "" : Setting_variabel.getFormatSELECTPOST(strSQL);
                byte[] buff = System.Text.Encoding.UTF8.GetBytes(kirim);

                
                System.Net.HttpWebRequest webRequest;

                if (Setting_variabel.IsTestLokal == false)
                {
                    webRequest = (HttpWebRequest)WebRequest.Create("http://" + Setting_variabel.url_online);
                }
                else
                {
                    webRequest = (HttpWebRequest)WebRequest.Create("http://" + Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + Setting_variabel.url_lokal);
                }
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = buff.Length;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    stream.Write(buff, 0, buff.Length);
                    stream.Close();
                }
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    Stream dataStream = webResponse.GetResponseStream();
                    StreamReader sr = new StreamReader(dataStream);
                    string hasil = sr.ReadToEnd();

                    Console.WriteLine("Pesan:" + hasil);

                    List<Kolom_Teman> deserialize_pesan_JSON = JsonConvert.DeserializeObject<List<Kolom_Teman>>(hasil);
                    foreach (Kolom_Teman kol in deserialize_pesan_JSON)
                    {
                        // The duplicate check compares against the requested userid, not the id in
                        // the returned row. When list_daftar_teman already holds that id, the row
                        // is skipped entirely, so neither the in-memory list nor MasterTeman is
                        // refreshed.
                        IEnumerable<Model_Teman> cekdaftar = list_daftar_teman.Where(z => z.UserID == userid);
                        if (cekdaftar != null)
                        {
                            if (cekdaftar.ToList().Count == 0)
                            {
                                Model_Teman sel = new Model_Teman();
                                sel.UserID = kol.UserID;
                                sel.NamaTeman = kol.NamaTeman;
                                sel.StatusProfil = kol.StatusProfil;
                                sel.Foto = kol.Foto;
                                sel.Email = kol.Email;
                                if (kol.Gender == true)
                                {
                                    sel.Gender = "Female";
                                }
                                else
                                {
                                    sel.Gender = "Male";
                                }

                                sel.IsOnline = kol.IsOnline;
                                sel.Latitude = Double.Parse(kol.StrLatitude ?? "0", CultureInfo.InvariantCulture);
                                sel.Longitude = Double.Parse(kol.StrLongitude ?? "0", CultureInfo.InvariantCulture);
                                sel.Alamat = kol.Alamat;
                                // Tags the entry as a friend with empty company and group codes.
                                sel.TipeAkun = "FRIEND";
                                sel.KodeCompany = "";
                                sel.KodeGrup = "";

                                list_daftar_teman.Add(sel);
                                // Uses the same insert-if-absent and then update pattern as in
                                // Download_PenggunaByID, applied to MasterTeman. Here too, Email
                                // is set only by the insert.
                                EksekusiCommandSQLite("insert into MasterTeman (UserID,Email,Nama,StatusProfil,Foto,Gender,Alamat,Latitude,Longitude)  select * from (select '" + EscapeSqlLiteral(sel.UserID) + "','" + EscapeSqlLiteral(sel.Email) + "','" + EscapeSqlLiteral(sel.NamaTeman) + "','" + EscapeSqlLiteral(sel.StatusProfil) + "','" + EscapeSqlLiteral(sel.Foto) + "','" + sel.Gender + "','" + EscapeSqlLiteral(sel.Alamat) + "'," + sel.Latitude.ToString(CultureInfo.InvariantCulture) + "," + sel.Longitude.ToString(CultureInfo.InvariantCulture) + ") as tmp  where not exists (select * from MasterTeman where UserID='" + EscapeSqlLiteral(sel.UserID) + "' )  ");
                                EksekusiCommandSQLite("update MasterTeman set Nama='" + EscapeSqlLiteral(sel.NamaTeman) + "',StatusProfil='" + EscapeSqlLiteral(sel.StatusProfil) + "',Foto='" + EscapeSqlLiteral(sel.Foto) + "',Gender='" + sel.Gender + "',Alamat='" + EscapeSqlLiteral(sel.Alamat) + "',Latitude=" + sel.Latitude.ToString(CultureInfo.InvariantCulture) + ",Longitude=" + sel.Longitude.ToString(CultureInfo.InvariantCulture) + "  where UserID='" + EscapeSqlLiteral(sel.UserID) + "' ");
                            }
                        }
                    }
                    dataStream.Close();
                    webResponse.Close();
                }
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.Message + " " + e1.StackTrace);
            }

        }

        /// <summary>
        /// Builds one Model_Chat_Home per conversation from the local HistoryChat table. It opens
        /// its own SQLite connection and lets a failure of the main query propagate, while a
        /// failure in converting a single row is logged and only that row is skipped.
        /// </summary>
        public List<Model_Chat_Home> Ambil_Ambil_Daftar_Chat_Home()
        {

            List<Model_Chat_Home> list_output = new List<Model_Chat_Home>();
            
            using (SQLiteConnection conn = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                // The conversation key (UserID) is the group code when one is present. Otherwise
                // it is the other party: DestinationID when SourceID is the current user or ends
                // with that id, SourceID when DestinationID ends with it, else whichever side is
                // not the company code, else a fixed literal. Nama comes from MasterTeman, then
                // MasterDaftarPengguna, else 'Someone' for personal chats. Company chats use the
                // account name, then " | ", then the person's name, or 'Public Account'. Group
                // chats use the group name or 'Grup'. Grouping on UserID, company and group gives
                // one row per conversation.
                String strSQL = "select * from (select case when h.KodeGrup is NULL or h.KodeGrup='' then (case when h.SourceID='" + Setting_variabel.UserID + "' or h.SourceID like '%" + Setting_variabel.UserID + "' then h.DestinationID  else (case when h.DestinationID like '%" + Setting_variabel.UserID + "' then h.SourceID else (case when h.SourceID=h.KodeCompany then h.DestinationID when h.DestinationID=h.KodeCompany then h.SourceID else 'jancok' end) end) end) else h.KodeGrup end as UserID, " +
                        " case when ((h.KodeCompany is NULL or h.KodeCompany='') and (h.KodeGrup is NULL or h.KodeGrup=''))" +
                    " then ( case when (select Nama from MasterTeman where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end)) is NULL" +
                    " then (case when (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end)) is NULL " +
                    " then  'Someone' else (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end)) end) else (select Nama from MasterTeman where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end))  end)  " +
                    " when ((h.KodeCompany is not NULL or h.KodeCompany<>'')and (h.KodeGrup is NULL or h.KodeGrup=''))" +
                    " then (case when (select p.NamaAccount from publicaccount p where kodecompany=h.kodeCompany) is NULL then 'Public Account' else (select  p.NamaAccount ||' | '|| ( case when (select Nama from MasterTeman where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end)) is NULL" +
                    " then (case when (select Nama from MasterDaftarPengguna where UserID=( case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end)) is NULL then 'Someone' else (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end)) end) else (select Nama from MasterTeman where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end))  end) from publicaccount p where kodecompany=h.kodeCompany) end) " +
                    " when ((h.KodeCompany is NULL or h.KodeCompany='')and (h.KodeGrup is not NULL or h.KodeGrup<>''))" +
                    " then case when(select NamaGrup from MasterGrup where KodeGrup=h.kodegrup) is NULL then 'Grup' else  (select NamaGrup from MasterGrup where KodeGrup=h.kodegrup) end " +
                    " end as Nama,h.KodeChat,h.Pesan,h.SourceID,h.DestinationID, h.DeliveredTime, h.ReadTime ,h.CreateDate,h.Status,(case when h.KodeCompany is NULL then '' else h.KodeCompany end) as KodeCompanyX, " +
                    " (case when h.KodeGrup is NULL then '' else h.KodeGrup end) as KodeGrupX,(select count(pesan) from historychat where kodechat like '%'||(select case when h.KodeGrup is NULL or h.KodeGrup='' then (case when h.SourceID='" + Setting_variabel.UserID + "' or h.SourceID like '%" + Setting_variabel.UserID + "' then h.DestinationID  else (case when h.DestinationID like '%" + Setting_variabel.UserID + "' then h.SourceID else (case when h.SourceID=h.KodeCompany then h.DestinationID when h.DestinationID=h.KodeCompany then h.SourceID else 'jancok' end) end) end) else h.KodeGrup end )||'/%' and kodechat like '%'||h.KodeCompany ||'/%' and IsRead=0 and KodeGrup=h.KodeGrup and KodeCompany=h.KodeCompany  ) as JmlPesanBaru, " +
                     " (case when ((h.KodeCompany is NULL or h.KodeCompany='') and (h.KodeGrup is NULL or h.KodeGrup=''))" +
                        " then (select Foto from MasterDaftarPengguna mp where mp.UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else h.SourceID end)) " +
                        " when ((h.KodeCompany is NOT NULL or h.KodeCompany!='') and (h.KodeGrup is NULL or h.KodeGrup=''))" +
                        " then (select Foto from PublicAccount pa where pa.KodeCompany=h.KodeCompany)  else (select Foto from MasterGrup pa where pa.KodeGrup=h.KodeGrup) " +
                        " end) as Foto " +

                        " from HistoryChat h  order by  h.CreateDateText  asc ) as a " +
                        " group by a.UserID,a.KodeCompanyX,a.KodeGrupX";

                // Each row also carries JmlPesanBaru and Foto. JmlPesanBaru counts the HistoryChat
                // rows with IsRead=0 whose KodeChat contains the conversation key and the company
                // code, each followed by "/", and whose group and company codes match. Foto is
                // looked up in MasterDaftarPengguna, PublicAccount or MasterGrup according to the
                // kind of chat.
                List<IsiDaftarChatHome> query_list = conn.Query<IsiDaftarChatHome>(strSQL);

                Console.WriteLine("JML:" + query_list.Count);

                foreach (var row_db in query_list)
                {
                    try
                    {
                        Model_Chat_Home model_chat_home = new Model_Chat_Home();
                        model_chat_home.UserID = row_db.UserID;
                        model_chat_home.Nama = row_db.Nama;
                        model_chat_home.KodeChat = row_db.KodeChat;
                        model_chat_home.Pesan = row_db.Pesan;
                        model_chat_home.SourceID = row_db.SourceID;
                        model_chat_home.DestinationID = row_db.DestinationID;
                        model_chat_home.DeliveredTime = row_db.DeliveredTime;
                        model_chat_home.ReadTime = row_db.ReadTime;
                        model_chat_home.CreateDate = row_db.CreateDate;
                        model_chat_home.Status = row_db.Status;
                        model_chat_home.KodeCompany = row_db.KodeCompanyX;
                        model_chat_home.KodeGrup = row_db.KodeGrupX;
                        model_chat_home.JmlPesanBaru = row_db.JmlPesanBaru;

                        // A null photo becomes an empty string, so the model never holds null
                        // there.
                        if(row_db.Foto==null) row_db.Foto = "";
                        model_chat_home.Foto = row_db.Foto;

                        try
                        {
                            // The greedy prefix makes the group capture whatever follows the last
                            // "_split_". For example, "x_split_u7" yields "u7", and
                            // "a_split_b_split_c" yields "c". A null UserID makes Match throw, and
                            // the empty catch below lets the row be added unchanged.
                            Regex uip = new Regex(@"[\w\W]*_split_([\w\W]*)");
                            Match uim = uip.Match(model_chat_home.UserID);

                            if (uim.Success)
                            {
                                String userid = uim.Groups[1].Value;
                                String nama = "Someone";
                                using (SQLiteConnection conn2 = new SQLiteConnection(Setting_variabel.dbPath, false))
                                {
                                    // This lookup uses a bound parameter, and it opens a second
                                    // connection for each matching row.
                                    List<MasterDaftarPengguna> list_pengguna = conn2.Query<MasterDaftarPengguna>("select "

                                     + " Nama from MasterDaftarPengguna where UserID=?", userid);
                                    foreach (var item in list_pengguna)
                                    {
                                        try
                                        {
                                            nama = item.Nama;
                                            // The replace turns the 'Someone' placeholder into the
                                            // looked-up name, for example "Acct | Someone" into
                                            // "Acct | Dina". After the first replacement no
                                            // placeholder remains, so later rows for the same id
                                            // change nothing.
                                            model_chat_home.Nama = model_chat_home.Nama.Replace("Someone",nama );
                                        }
                                        catch (Exception e2)
                                        {
                                            Console.WriteLine(e2.Message + " " + e2.StackTrace);
                                        }
                                    }
                                    conn2.Close();

                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                      

                        // This point is reached only when the mapping above did not throw;
                        // otherwise the row is logged and omitted.
                        list_output.Add(model_chat_home);
                        Console.WriteLine("## UserID:" + model_chat_home.UserID);
                        Console.WriteLine("## Nama:" + model_chat_home.Nama);
                        Console.WriteLine("## KodeCompany:" + model_chat_home.KodeCompany);
                        Console.WriteLine("## KodeGrup:" + model_chat_home.KodeGrup);
                        Console.WriteLine("## JmlPesanBaru:" + model_chat_home.JmlPesanBaru);

                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine(e1.Message + " " + e1.StackTrace);
                    }
                }

                conn.Close();
            }
            return list_output;
        }
        /// <summary>
        /// Runs the blocking SQLite read on the thread pool.
        /// </summary>
        public async Task<List<Model_Chat_Home>> AmbilTask_Ambil_Daftar_Chat_Home()
        {
            List<Model_Chat_Home> list = await Task.Run<List<Model_Chat_Home>>(() => Ambil_Ambil_Daftar_Chat_Home());
            return list;
        }

        /// <summary>
        /// Clears the bound list on the UI thread before loading, so the list stays empty while the
        /// query runs. It then adds each item through its own dispatcher Invoke from a background
        /// task and finally sorts by CreateDate. The method is async void, so callers cannot await
        /// it.
        /// </summary>
        public async void ASYNCAmbil_Daftar_Chat_Home()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    list_daftar_chat_home.Clear();
                }
                catch (Exception)
                {

                }
            }));

            // The collection is filled only after the whole query result is built, never row by
            // row from the database.
            var list_daftar_chat_home_2 = await AmbilTask_Ambil_Daftar_Chat_Home();
            await Task.Factory.StartNew(() =>
            {
                foreach (var item in list_daftar_chat_home_2)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        list_daftar_chat_home.Add(item);
                    }));
                }
            });
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The sort runs once, after all items are added, using the
                // ObservableCollection.Sort helper with CreateDate as the key and false as its
                // flag.
                ObservableCollection.Sort(list_daftar_chat_home, chm => chm.CreateDate, false);
            }));
        }

    
    /// <summary>
    /// A simpler synchronous variant. The key is only the other party, with no group or company
    /// rules, the name comes only from MasterTeman, then MasterDaftarPengguna, else 'Someone', and
    /// neither photo nor unread count is set. Rows are appended to list_daftar_chat_home without
    /// clearing it first, so any earlier content stays.
    /// </summary>
    public void Ambil_Daftar_Chat_Home()
        {
            using (SQLiteConnection conn = new SQLiteConnection(Setting_variabel.dbPath, false))
            {
                // Grouping here runs before the descending CreateDateText ordering, so the order
                // applies to the grouped rows, not to which history row represents each
                // conversation.
                String strSQL = "select (case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else h.SourceID end) as UserID, case when (select Nama from MasterTeman where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end)) is NULL" +
                   " then (case when (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end)) is NULL " +
                   "  then 'Someone' else (select Nama from MasterDaftarPengguna where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end)) end) " +
                   "  else (select Nama from MasterTeman where UserID=(case when h.SourceID='" + Setting_variabel.UserID + "' then h.DestinationID  else  h.SourceID end))  end as Nama ," +
                    " h.KodeChat,h.Pesan,h.SourceID,h.DestinationID, h.DeliveredTime, h.ReadTime ,h.CreateDate,h.Status,(case when h.KodeCompany is NULL then '' else h.KodeCompany end) as KodeCompanyX, (case when h.KodeGrup is NULL then '' else h.KodeGrup end) as KodeGrupX from HistoryChat h"
                    +" group by UserID,KodeCompanyX,KodeGrupX order by  h.CreateDateText  desc";

                List<IsiDaftarChatHome> query_list = conn.Query<IsiDaftarChatHome>(strSQL);
                foreach (var row_db in query_list)
                {
                    try
                    {
                        Model_Chat_Home model_chat_home = new Model_Chat_Home();
                        model_chat_home.UserID = row_db.UserID;
                        model_chat_home.Nama = row_db.Nama;
                        model_chat_home.KodeChat = row_db.KodeChat;
                        model_chat_home.Pesan = row_db.Pesan;
                        model_chat_home.SourceID = row_db.SourceID;
                        model_chat_home.DestinationID = row_db.DestinationID;
                        model_chat_home.DeliveredTime = row_db.DeliveredTime;
                        model_chat_home.ReadTime = row_db.ReadTime;
                        model_chat_home.CreateDate = row_db.CreateDate;
                        model_chat_home.Status = row_db.Status;
                        model_chat_home.KodeCompany = row_db.KodeCompanyX;
                        model_chat_home.KodeGrup = row_db.KodeGrupX;
                        list_daftar_chat_home.Add(model_chat_home);
                        Console.WriteLine("## UserID:" + model_chat_home.UserID);
                        Console.WriteLine("## Nama:" + model_chat_home.Nama);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine(e1.Message + " " + e1.StackTrace);
                    }
                }

                conn.Close();
            }
        }



        /// <summary>
        /// Moves the selection one tab to the left and wraps around. With 3 tabs, index 0 becomes 2
        /// and index 2 becomes 1.
        /// </summary>
        private void NextTab()
        {
            int curIndex = (tabcontrol_utama.SelectedIndex - 1);
            if (curIndex < 0) curIndex = (tabcontrol_utama.Items.Count - 1);
            tabcontrol_utama.SelectedIndex = curIndex;
        }

        /// <summary>
        /// Moves the selection one tab to the right and wraps around. With 3 tabs, index 2 becomes
        /// 0 and index 0 becomes 1.
        /// </summary>
        private void BackTab()
        {
            int curIndex = (tabcontrol_utama.SelectedIndex + 1);
            if (curIndex >= tabcontrol_utama.Items.Count) curIndex = 0;
            tabcontrol_utama.SelectedIndex = curIndex;
        }


        /// <summary>
        /// The sign-out menu item only delegates to EksekSignoutUdaDiputus.
        /// </summary>
        private void menu_singout_Click(object sender, RoutedEventArgs e)
        {
            EksekSignoutUdaDiputus();
        }
    }
}
