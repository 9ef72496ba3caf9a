using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using SQLite;
using ChatClient.Model;
using ChatClient.Tampilan;
using WelveTo;
using WelveTo.Kolom;

namespace ChatClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the fields and members the other parts of the main
    /// window use for signing in and out, closing, and the live updates of the lists.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        internal static MainWindow mainWindowStatic;
        internal MainWindow mainWindow;
        SQLiteConnection koneksi_sqlite;
        ListView listview_terpilih;
        System.Timers.Timer timer_splash;

        static bool IS_SUKSES_KONEK = false;
        static bool UDA_EKSEK_JALAN_KONEKSI = false;
        static System.Timers.Timer timer_jalankankoneksi;

        [DllImport("kernel32.dll")]
        static extern bool AllocConsole();

        private sealed partial class ListFiller
        {
            internal MainWindow window;
            internal List<Model_Public_Account> daftar_public_account;
            internal List<Model_Chat_Home> daftar_chat_home;
        }

        #region sign in

        /// <summary>
        /// Posts one SELECT to the route server, as every other request of the client does, and
        /// returns the JSON it answers.
        /// </summary>
        private static string KirimSELECT(string query)
        {
            byte[] data = Encoding.UTF8.GetBytes(Setting_variabel.getFormatSELECTPOST(query));
            HttpWebRequest request = WebRequest.CreateHttp("http://" + (Setting_variabel.IsTestLokal ? Setting_variabel.url_lokal : Setting_variabel.url_online));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string hasil = reader.ReadToEnd();
                Console.WriteLine("Pesan:" + hasil);
                return hasil;
            }
        }

        /// <summary>
        /// The default settings are there when the route server answers; this is remembered as
        /// the root file, so that a later sign-in without it can still go on (BacaRoot).
        /// </summary>
        public bool AmbilSettingTT_online()
        {
            try
            {
                if (JsonConvert.DeserializeObject<List<object>>(KirimSELECT("select getdate() as Tanggal")) == null)
                {
                    return false;
                }
                Setting_variabel.simpanSTRINGtoTXT("root", Setting_variabel.url_online);
                return true;
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message + " " + x.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// The stored root, or "" when none was ever stored.
        /// </summary>
        public string BacaRoot()
        {
            string root = Setting_variabel.bacaTXTfromFILE("root");
            return root.Equals("file tidak ada") ? "" : root;
        }

        /// <summary>
        /// Asks the route server for the user with this e-mail and password. suksesEksek tells
        /// whether the server answered at all. On success the profile goes into Setting_variabel
        /// and into the local MasterPengguna row that the next start signs in with.
        /// </summary>
        private bool cek_user(string usr, string pass)
        {
            Setting_variabel.suksesEksek = false;
            try
            {
                string query = "select m.userid as UserID,m.namalengkap as NamaPengguna,isnull(m.statusprofil,'') as StatusProfil," +
                    "isnull(m.pekerjaan,'') as Pekerjaan,isnull(m.pendidikan,'') as Pendidikan,isnull(m.alamat,'') as Alamat," +
                    "isnull(m.elsauser,'') as ELSAUser,isnull(m.elsanetwork,'') as ELSANetwork,isnull(m.elsainstance,'') as ELSAInstance,isnull(m.elsanamadb,'') as ELSANamaDB " +
                    "from masterpengguna m where m.email='" + EscapeSqlLiteral(usr) + "' and m.password='" + EscapeSqlLiteral(pass) + "'";
                List<Kolom_Login> hasil = JsonConvert.DeserializeObject<List<Kolom_Login>>(KirimSELECT(query));
                Setting_variabel.suksesEksek = true;
                if (hasil == null || hasil.Count == 0)
                {
                    return false;
                }

                Kolom_Login login = hasil[0];
                Setting_variabel.UserID = login.UserID;
                Setting_variabel.NamaPengguna = login.NamaPengguna;
                Setting_variabel.StatusProfil = login.StatusProfil;
                Setting_variabel.Pekerjaan = login.Pekerjaan;
                Setting_variabel.Pendidikan = login.Pendidikan;
                Setting_variabel.Alamat = login.Alamat;
                Setting_variabel.ELSA_user = login.ELSAUser;
                Setting_variabel.ELSA_network = login.ELSANetwork;
                Setting_variabel.ELSA_instance = login.ELSAInstance;
                Setting_variabel.ELSA_nama_db = login.ELSANamaDB;

                koneksi_sqlite.Execute("insert or replace into MasterPengguna (UserID,Email,Password,Nama,StatusProfil,Alamat,Pendidikan,Pekerjaan) values (?,?,?,?,?,?,?,?)",
                    login.UserID, usr, Setting_variabel.LindungiPassword(pass), login.NamaPengguna, login.StatusProfil, login.Alamat, login.Pendidikan, login.Pekerjaan);
                return true;
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message + " " + x.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Keeps the profile photo shown in img_foto in the local profile row.
        /// </summary>
        public void SetImageProfil()
        {
            koneksi_sqlite.Execute("update MasterPengguna set Foto=? where UserID=?", img_foto.ImageUrl, Setting_variabel.UserID);
        }

        /// <summary>
        /// The newest version the route server offers, 0 when it cannot be read.
        /// </summary>
        public double AmbilVersiWelveTo_online()
        {
            try
            {
                List<Dictionary<string, object>> hasil = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(
                    KirimSELECT("select top 1 Versi from MasterVersi where NamaAplikasi='WelveTo' order by Versi desc"));
                return hasil.Count == 0 ? 0 : Convert.ToDouble(hasil[0]["Versi"], System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception x)
            {
                Console.WriteLine(x.Message + " " + x.StackTrace);
                return 0;
            }
        }

        #endregion

        #region sign out and close

        /// <summary>
        /// Signs out from the menu, or after the server or a local app ended the session. It may
        /// run on the MQTT or the listener thread, so the window is changed through the dispatcher.
        /// </summary>
        public void EksekSignoutUdaDiputus()
        {
            Setting_variabel._IS_SIGNOUT = true;
            if (timer_jalankankoneksi != null)
            {
                timer_jalankankoneksi.Enabled = false;
            }
            if (Setting_variabel.KoneksiUtama != null)
            {
                Setting_variabel.KoneksiUtama.StopKoneksi();
            }
            // The saved session and the stored chats go too, so the next start shows the sign-in
            // form and the next user of this machine sees none of them.
            new Database_Total().HapusDB();
            new Database_Total();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                StopCapture();
                tabcontrol_utama.SelectedIndex = 0;
                tabcontrol_dalam.SelectedIndex = 0;
                ClearListAwal();
            }));
        }

        /// <summary>
        /// Stops every service, then ends the program; Closing is detached first so that the
        /// shutdown's own close is not cancelled again.
        /// </summary>
        private void EksekClose()
        {
            MatikanSemuaServiceVariabel();
            Closing -= MetroWindow_Closing_1;
            Application.Current.Shutdown();
        }

        #endregion

        #region lists

        /// <summary>
        /// Opens the chat list on a conversation whose partner was just downloaded: the partner
        /// joins the contacts and the conversation's entries are named namasebelum + partner.
        /// </summary>
        private void new_chat(TabControl tab, string userid, string kodetab, string useridtujuan, string namasebelum, string pesan, List<Model_Teman> list_teman, bool pilih, string kodecom, string kodegrup, Model_Chat_Home item)
        {
            Console.WriteLine("new_chat " + kodetab + " " + pesan);
            updateListTemanUserTeman(list_teman, useridtujuan);
            updateChatHomeTeman(list_teman, userid, kodecom, kodegrup, namasebelum);
            if (pilih)
            {
                tab.SelectedIndex = 1;
                list_daftar_chat.SelectedItem = item;
            }
        }

        /// <summary>
        /// Users are searched, invited and friend requests sent, accepted or declined there.
        /// </summary>
        private void btn_addfriend_Click(object sender, RoutedEventArgs e)
        {
            new Window_AddFriend().Show();
        }

        private Model_Chat_Home CariChatHome(string userid, string kodecompany, string kodegrup)
        {
            return list_daftar_chat_home.FirstOrDefault(z => z.UserID == userid && z.KodeCompany == (kodecompany ?? "") && z.KodeGrup == (kodegrup ?? ""));
        }

        /// <summary>
        /// A sent or received message becomes the last line of its conversation in the chat list;
        /// a received one counts as unread and, while the main window is in the background, shows
        /// a notification.
        /// </summary>
        public void AdaHandler_AdaUpdateChatBaru(object sender, AdaUpdateChatBaruArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Model_Chat_Home chat = CariChatHome(e.UserID, e.KodeCompany, e.KodeGrup);
                if (chat == null)
                {
                    Model_Teman teman = list_daftar_teman.FirstOrDefault(z => z.UserID == e.UserID);
                    chat = new Model_Chat_Home();
                    chat.UserID = e.UserID;
                    chat.KodeCompany = e.KodeCompany ?? "";
                    chat.KodeGrup = e.KodeGrup ?? "";
                    chat.Nama = teman != null ? teman.NamaTeman : e.Nama;
                    chat.Foto = teman != null ? teman.Foto : "";
                    list_daftar_chat_home.Add(chat);
                    label_jmlchataktif.Content = list_daftar_chat_home.Count + " active chat";
                }
                chat.KodeChat = e.KodeChat;
                chat.Pesan = e.Pesan;
                chat.SourceID = e.SourceID;
                chat.DestinationID = e.DestinationID;
                chat.DeliveredTime = e.DeliveredTime;
                chat.ReadTime = e.ReadTime;
                chat.CreateDate = e.CreateDate;
                chat.Status = e.Status;
                if (e.Status != "P")
                {
                    chat.JmlPesanBaru = chat.JmlPesanBaru + 1;
                    if (!IsActive)
                    {
                        FancyBalloon balloon = new FancyBalloon();
                        balloon.BalloonText = chat.Nama;
                        balloon.IsiText = e.Pesan;
                        MyNotifyIcon.ShowCustomBalloon(balloon, PopupAnimation.Slide, 4000);
                    }
                }
                ObservableCollection.Sort(list_daftar_chat_home, chm => chm.CreateDate, false);
            }));
        }

        public void AdaHandler_AdaUpdateStatusChat(object sender, AdaUpdateStatusChatArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (Model_Chat_Home chat in list_daftar_chat_home.Where(z => z.KodeChat == e.KodeChat))
                {
                    chat.Status = e.Status;
                }
            }));
        }

        /// <summary>
        /// Any friend request sent or received refreshes the list of pending requests; an
        /// accepted one brings the new friend into the contacts.
        /// </summary>
        public void AdaHandler_AdaUpdateFriendRequest(object sender, AdaUpdateFriendRequestArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TampilDaftarNotif();
                if (e.StatusRequest == "ACP")
                {
                    ASYNCTampilDaftarTemanByID(e.UserIDTujuanBuatRefreshAja ?? e.UserID);
                }
            }));
        }

        public void AdaHandler_AdaUpdateIsRead(object sender, AdaUpdateIsReadArgs e)
        {
            Model_Chat_Home chat = CariChatHome(e.UserID, e.KodeCompany, e.KodeGrup);
            if (chat != null)
            {
                chat.JmlPesanBaru = 0;
            }
        }

        #endregion
    }
}
