/*
 * Lets the signed-in user find other users and handle friend requests. A name search or an email
 * invite builds a SQL query, posts it to the configured server and reads a JSON list of users who
 * are neither the current user nor already friends. Search results fill a collection bound to the
 * list. The row buttons there send REQ, ACP or DEC packets through Setting_variabel.KoneksiUtama,
 * then write the new status back into the matching rows. An email invite sends REQ at once to the
 * matched user.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using ChatClient.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelveTo;

namespace ChatClient
{
    public partial class Window_AddFriend : MetroWindow
    {
        /// <summary>
        /// Bound as the list's ItemsSource in the constructor, so adding or clearing here changes
        /// what the list shows. Each search replaces its contents, and the Update methods edit rows
        /// in place.
        /// </summary>
        private ObservableCollection<Model_Search_User> list_daftar_user_search = new ObservableCollection<Model_Search_User>();
        public Window_AddFriend()
        {
            InitializeComponent();
            list_daftar.ItemsSource = list_daftar_user_search;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside one quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null gives an empty string.
        /// </summary>
        private static String EscapeSql(String value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Replaces the list with up to four users whose full name contains input, each with the
        /// status of any request already sent to them or received from them. The network calls
        /// block; only the dialogs are awaited.
        /// </summary>
        private async void TampilDaftarSearch(String input)
        {
            
            Boolean ada = false;
            // Cleared before the request, so a failed search leaves the list empty.
            list_daftar_user_search.Clear();
            try
            {
                // Subqueries fetch the friend row and the request status in each direction. Rows
                // with a friend entry are dropped, and isnull turns a missing request into an
                // empty string. LIKE with %input% matches anywhere in the name. Only quotes are
                // altered, so % or _ typed by the user still act as wildcards.
                String query = "declare @userid as varchar(MAX) set @userid='" + Setting_variabel.UserID + "' " +
	            "select top 4 a.UserID as UserID,a.Email as Email,a.NamaLengkap as Nama,isnull(a.tmpcekudasent,'')as StatusKirimRequest,isnull(a.tmpcekdapatreq,'')as StatusTerimaRequest from( " +
                "select mp.UserID,mp.Email,mp.NamaLengkap," +
                "(select dt.TemanID from DetailTeman dt where dt.userid=@userid and dt.TemanID=mp.UserID) tmpcekfriend," +
                "(select pr.StatusRequest from PendingRequest pr where pr.SourceID=@userid and pr.DestinationID=mp.UserID) tmpcekudasent," +
                "(select pr.StatusRequest from PendingRequest pr where pr.SourceID=mp.UserID and pr.DestinationID=@userid) tmpcekdapatreq " +
                "from MasterPengguna mp where mp.NamaLengkap like '%" + EscapeSql(input) + "%' and mp.userid!=@userid)a where a.tmpcekfriend is null";

                // The SQL text goes through getFormatSELECTPOST and is sent as the UTF-8 form
                // body.
                String postData = Setting_variabel.getFormatSELECTPOST(query) + "";
                byte[] data = Encoding.UTF8.GetBytes(postData);

                HttpWebRequest myRequest;

                // IsTestLokal picks between the local and online addresses stored in
                // Setting_variabel; both are reached over plain http.
                if (!Setting_variabel.IsTestLokal)
                {
                    myRequest = WebRequest.CreateHttp("http://" + Setting_variabel.url_online);
                }
                else
                {
                    myRequest = WebRequest.CreateHttp("http://" + Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + Setting_variabel.url_lokal);
                }

                myRequest.Method = "POST";
                myRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be the byte count, not the character count: a name with é
                // takes two bytes in UTF-8.
                myRequest.ContentLength = data.Length;

                using (Stream stream = myRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (WebResponse theResponse = myRequest.GetResponse())
                {
                    Stream dataStream = theResponse.GetResponseStream();
                    StreamReader reader = new StreamReader(dataStream);
                    String responseText = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + responseText);

                    // The response must be a JSON array. A body that is not one, or that
                    // deserializes to null, throws at this line or at the foreach and lands in the
                    // general catch below.
                    List<WelveTo.Kolom.Kolom_Search_User> list_data = JsonConvert.DeserializeObject<List<WelveTo.Kolom.Kolom_Search_User>>(responseText);
                    foreach (WelveTo.Kolom.Kolom_Search_User datanya in list_data)
                    {
                        Model_Search_User item = new Model_Search_User();
                        item.UserID = datanya.UserID;
                        item.Email = datanya.Email;
                        item.Nama = datanya.Nama;
                        item.StatusKirimRequest = datanya.StatusKirimRequest;
                        item.StatusTerimaRequest = datanya.StatusTerimaRequest;
                        
                        // Setting ada skips the not-found message; rows added before a later
                        // failure stay in the list.
                        list_daftar_user_search.Add(item);
                        ada = true;
                    }                    

                    dataStream.Close();
                    theResponse.Close();
                }
            }
            catch (WebException e)
            {
                // The server could not be reached or answered with an error: say so, not "not found".
                await this.ShowMessageAsync("Error", e.Message);
                // Returning here skips the not-found message, which would otherwise also appear
                // because ada is still false.
                return;
            }
            catch (Exception e)
            {
                // Other failures, such as a malformed response, are only logged; if no row was
                // added, the user then sees the not-found message.
                Console.WriteLine(e.Message + " " + e.StackTrace);
            }

            if (!ada)
            {
                await this.ShowMessageAsync("Information", "Could not found \"" + input + "\"");
            }
        }

        /// <summary>
        /// Looks up the user whose email equals the input exactly, leaving out the current user and
        /// existing friends, and sends a REQ packet for each returned row. Unlike the search, every
        /// exception here, network errors included, is only logged and then reported as could not
        /// invite.
        /// </summary>
        private async void InviteByEmail(String email)
        {

            Boolean ada = false;
            try
            {
                // Same query as the name search, but matched on Email with no top limit. The
                // status columns are still selected, yet this method reads only UserID.
                String query = "declare @userid as varchar(MAX) set @userid='" + Setting_variabel.UserID + "' " +
	            "select a.UserID as UserID,a.Email,a.NamaLengkap,isnull(a.tmpcekudasent,'')as KirimStatus,isnull(a.tmpcekdapatreq,'')as TerimaStatus from( " +
                "select mp.UserID,mp.Email,mp.NamaLengkap," +
                "(select dt.TemanID from DetailTeman dt where dt.userid=@userid and dt.TemanID=mp.UserID) tmpcekfriend," +
                "(select pr.StatusRequest from PendingRequest pr where pr.SourceID=@userid and pr.DestinationID=mp.UserID) tmpcekudasent," +
                "(select pr.StatusRequest from PendingRequest pr where pr.SourceID=mp.UserID and pr.DestinationID=@userid) tmpcekdapatreq " +
                "from MasterPengguna mp where mp.Email='" + EscapeSql(email) + "' and mp.userid!=@userid)a where a.tmpcekfriend is null";

                String postData = Setting_variabel.getFormatSELECTPOST(query) + "";
                byte[] data = Encoding.UTF8.GetBytes(postData);

                HttpWebRequest myRequest;
                if (!Setting_variabel.IsTestLokal)
                {
                    myRequest = WebRequest.CreateHttp("http://" + Setting_variabel.url_online);
                }
                else
                {
                    myRequest = WebRequest.CreateHttp("http://" + Setting_variabel.url_lokal);
                    Console.WriteLine("http://" + Setting_variabel.url_lokal);
                }

                myRequest.Method = "POST";
                myRequest.ContentType = "application/x-www-form-urlencoded";
                myRequest.ContentLength = data.Length;

                using (Stream stream = myRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }

                using (WebResponse theResponse = myRequest.GetResponse())
                {
                    Stream dataStream = theResponse.GetResponseStream();
                    StreamReader reader = new StreamReader(dataStream);
                    String responseText = reader.ReadToEnd();
                    Console.WriteLine("Pesan:" + responseText);

                    List<WelveTo.Kolom.Kolom_Search_User> list_data = JsonConvert.DeserializeObject<List<WelveTo.Kolom.Kolom_Search_User>>(responseText);
                    
                    foreach (WelveTo.Kolom.Kolom_Search_User datanya in list_data)
                    {
                        String userid = datanya.UserID;
                        // Sends the request, then marks the matching search row as sent if that
                        // user is currently listed.
                        Setting_variabel.KoneksiUtama.KirimPaketFREQ(userid, Setting_variabel.UserID, userid, "REQ", Setting_variabel.NamaPengguna);
                        UpdateStatusKirim(userid, "REQ");
                        ada = true;
                    }

                    dataStream.Close();
                    theResponse.Close();

                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + " " + e.StackTrace);
            }

            // ada is true once at least one row was processed, even if a later step threw.
            if (!ada)
            {
                await this.ShowMessageAsync("Information", "Could not invite \"" + email + "\"");
            }
            else
            {
                await this.ShowMessageAsync("Information", "Your request has been sent to \"" + email + "\"");
            }
        }

        private void btn_search_Click(object sender, RoutedEventArgs e)
        {
            eksek_search_id();
        }

        /// <summary>
        /// Trims the name box; empty input does nothing and leaves the box as it is. Input of 1 or
        /// 2 characters, e.g. " ab " trimmed to "ab", only shows a warning, while 3 or more starts
        /// the search.
        /// </summary>
        private async void eksek_search_id()
        {
            String input = textbox_inputid.Text;
            input = input.Trim();
            if (!input.Equals(""))
            {
                if (input.Length >= 3)
                {
                    // Not awaited: the search runs on its own and the box is cleared straight
                    // away.
                    TampilDaftarSearch(input);
                }
                else
                {
                    await this.ShowMessageAsync("Information", "You must enter min 3 character");
                }
                // Cleared for any non-empty input, including input that was too short.
                textbox_inputid.Text = "";
            }
        }

        /// <summary>
        /// Any non-empty trimmed text is sent as the email, with no length or format check, and the
        /// box is then cleared.
        /// </summary>
        private void eksek_invite_email()
        {
            String input = textbox_inputemail.Text;
            input = input.Trim();
            if (!input.Equals(""))
            {
                InviteByEmail(input);
                textbox_inputemail.Text = "";
            }
        }

        private void list_daftar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears each selection at once so rows never stay selected; the row buttons act
            // through their DataContext instead.
            list_daftar.SelectedItem = null;
        }

        private void textbox_inputemail_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the email box does the same as the invite button.
                eksek_invite_email();
            }
        }

        private void textbox_inputid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the name box does the same as the search button.
                eksek_search_id();
            }
        }

        /// <summary>
        /// The button's DataContext is taken as the row's Model_Search_User. A REQ packet is sent
        /// and the row's sent status set to REQ before the dialog appears.
        /// </summary>
        private async void btn_add_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            Model_Search_User item = button.DataContext as Model_Search_User;
            Console.WriteLine("KLIK VIEW: " + item.UserID + " - " + item.Nama);
            Setting_variabel.KoneksiUtama.KirimPaketFREQ(item.UserID, Setting_variabel.UserID, item.UserID, "REQ", Setting_variabel.NamaPengguna);
            UpdateStatusKirim(item.UserID, "REQ");
            await this.ShowMessageAsync("Information", "Your request has been sent to " + item.Nama);
        }

        /// <summary>
        /// Asks for confirmation first. Only Yes sends a DEC packet and records DEC as the row's
        /// received-request status; any other result changes nothing.
        /// </summary>
        private async void btn_decline_Click(object sender, RoutedEventArgs e)
        {
            var mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Yes",
                NegativeButtonText = "No",
                AnimateShow = true,
                AnimateHide = false
            };

            var result = await this.ShowMessageAsync("Confirmation", "Do you want to decline this request?",
                MessageDialogStyle.AffirmativeAndNegative, mySettings);

            if (result == MessageDialogResult.Affirmative)
            {
                Button button = sender as Button;
                Model_Search_User item = button.DataContext as Model_Search_User;
                Console.WriteLine("KLIK VIEW: " + item.UserID + " - " + item.Nama);
                Setting_variabel.KoneksiUtama.KirimPaketFREQ(item.UserID, Setting_variabel.UserID, item.UserID, "DEC", Setting_variabel.NamaPengguna);
                UpdateStatusTerima(item.UserID, "DEC");
            }
        }

        /// <summary>
        /// Same flow as decline, using ACP; the row stays in the list because only its status field
        /// changes.
        /// </summary>
        private async void btn_accept_Click(object sender, RoutedEventArgs e)
        {
            var mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Yes",
                NegativeButtonText = "No",
                AnimateShow = true,
                AnimateHide = false
            };

            var result = await this.ShowMessageAsync("Confirmation", "Do you want to accept this request?",
                MessageDialogStyle.AffirmativeAndNegative, mySettings);

            if (result == MessageDialogResult.Affirmative)
            {
                Button button = sender as Button;
                Model_Search_User item = button.DataContext as Model_Search_User;
                Console.WriteLine("KLIK VIEW: " + item.UserID + " - " + item.Nama);
                Setting_variabel.KoneksiUtama.KirimPaketFREQ(item.UserID, Setting_variabel.UserID, item.UserID, "ACP", Setting_variabel.NamaPengguna);
                UpdateStatusTerima(item.UserID, "ACP");
            }
        }

        /// <summary>
        /// Sets the sent-request status on every row with that UserID. ToList takes the matches
        /// before writing, and an ID that is not listed changes nothing.
        /// </summary>
        private void UpdateStatusKirim(String userid,String status)
        {
            IEnumerable<Model_Search_User> filteredList = list_daftar_user_search.Where(z => z.UserID == userid);
            if (filteredList != null)
            {
                if(filteredList.ToList().Count>0)
                {
                    foreach (var q in filteredList.ToList())
                    {
                        q.StatusKirimRequest=status;
                        Console.WriteLine("update status kirim " + userid + " = " + status);
                    }
                }
            }
        }

        /// <summary>
        /// Same as UpdateStatusKirim but for the received-request status, used by accept and
        /// decline.
        /// </summary>
        private void UpdateStatusTerima(String userid, String status)
        {
            IEnumerable<Model_Search_User> filteredList = list_daftar_user_search.Where(z => z.UserID == userid);
            if (filteredList != null)
            {
                if (filteredList.ToList().Count > 0)
                {
                    foreach (var q in filteredList.ToList())
                    {
                        q.StatusTerimaRequest = status;
                    }
                }
            }
        }

        /// <summary>
        /// The invite button and Enter in the email box share eksek_invite_email.
        /// </summary>
        private void btn_invite_Click(object sender, RoutedEventArgs e)
        {
            eksek_invite_email();
        }

    }
}
