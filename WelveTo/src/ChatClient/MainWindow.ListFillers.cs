/*
 * Fills and updates MainWindow's list_daftar_teman and list_daftar_chat_home from account, friend,
 * group and chat records. Every add or rename is posted to the application dispatcher at
 * Background priority, so these collections are changed on the UI thread. The duplicate checks
 * first read the list through a blocking Dispatcher.Invoke. The update methods run their loop in
 * Task.Run and return at once, while ListFiller's isi methods loop on the caller's thread over the
 * daftar_ sources. A chat-home entry gets its display name from its record, or from the local
 * SQLite PublicAccount or MasterGrup table when it is a public-account or group chat, and a Sort
 * extension reorders an ObservableCollection in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using System.Windows;
using ChatClient.Model;
using static ChatClient.Database_Total;
using Hardcodet.Wpf.TaskbarNotification;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using SQLite;
using WelveTo;
using System.Windows.Interop;
using System.Windows.Threading;


namespace ChatClient
{
    public partial class MainWindow : MetroWindow
    {
        private sealed partial class ListFiller
        {
            #region "ISI DAFTAR PUBLIC ACCOUNT"
            /// <summary>
            /// Adds one list entry per public account in daftar_public_account whose KodeCompany is not yet a UserID
            /// in window.list_daftar_teman; the first such account also gets a header row placed ahead
            /// of it.
            /// </summary>
            internal void isiDaftarPublicAccount()
            {
                // Every queued action below captures this one variable and is the only code that
                // reads or sets it. The header therefore goes ahead of the entry added by the
                // first queued action to run, not the first loop pass. 0 means no header yet and 1
                // means the header is in.
                int header_added = 0;

                // The duplicate check runs here, before any queued add has run, so a KodeCompany
                // that appears twice in daftar_public_account passes the check both times and gets two entries.
                foreach (var account in daftar_public_account)
                {
                    // Invoke blocks until the UI thread has run the query and returns the
                    // materialised matches, so this read of the collection happens on the UI
                    // thread.
                    var existing = Application.Current.Dispatcher.Invoke(() => window.list_daftar_teman.Where(z => z.UserID == account.KodeCompany).ToList());

                    if (existing != null)
                    {
                        // ToList returns an empty list, not null, when nothing matches, so only an
                        // account with no entry of that UserID yet gets an add queued.
                        if (existing.Count == 0)
                        {
                            // BeginInvoke does not wait, so this loop goes on while the add is
                            // still pending. Since C# 5 each pass of a foreach gets its own
                            // account variable, so each closure keeps the account of its own pass.
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                if (header_added == 0)
                                {
                                    // The header copies the account's code, name and photo and
                                    // sets IsHeader. Its FlagSorting "A_A" shares the "A_" prefix
                                    // of the entry keys, so an ascending string sort puts it ahead
                                    // of a key such as "A_Budi".
                                    Model_Teman header = new Model_Teman()
                                    {
                                        UserID = account.KodeCompany,
                                        NamaTeman = account.NamaAccount,
                                        StatusProfil = "Hello, Can I Help You? Let's Chat With Us",
                                        Foto = account.Foto,
                                        Email = "",
                                        Gender = "Verified",
                                        IsOnline = false,
                                        Latitude = 0,
                                        Longitude = 0,
                                        Alamat = "Indonesia",
                                        TipeAkun = "PUBLIC",
                                        KodeCompany = account.KodeCompany,
                                        KodeGrup = "",
                                        FlagSorting = "A_A",
                                        IsHeader = true
                                    };
                                    // The header carries the same UserID as the entry that follows
                                    // it, so a later UserID lookup on this list finds two items
                                    // for that code.
                                    window.list_daftar_teman.Add(header);
                                    header_added = 1;
                                }

                                Model_Teman z = new Model_Teman()
                                {
                                    UserID = account.KodeCompany,
                                    NamaTeman = account.NamaAccount,
                                    StatusProfil = "Hello, Can I Help You? Let's Chat With Us",
                                    Foto = account.Foto,
                                    Email = "",
                                    Gender = "Verified",
                                    IsOnline = false,
                                    Latitude = 0,
                                    Longitude = 0,
                                    Alamat = "Indonesia",
                                    TipeAkun = "PUBLIC",
                                    KodeCompany = account.KodeCompany,
                                    KodeGrup = ""
                                };
                                // The sort key is "A_" plus the display name, e.g. NamaAccount
                                // "Budi" gives "A_Budi".
                                z.FlagSorting = "A_" + z.NamaTeman;
                                z.IsHeader = false;
                                window.list_daftar_teman.Add(z);
                            }));
                        }
                    }
                }
            }
            #endregion

            #region "ISI DAFTAR CHAT HOME"
            /// <summary>
            /// Builds one chat-home entry for each row in daftar_chat_home, fills in the display name from the
            /// local database where the row calls for it, and updates the active-chat label after
            /// each add.
            /// </summary>
            internal void isiDaftarChatHome()
            {
                // Only queues one action per row and returns before any entry is built. All the
                // actions share Background priority, so the dispatcher adds the entries in row
                // order.
                foreach (var chat in daftar_chat_home)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Model_Chat_Home z = new Model_Chat_Home();
                        // Equals is called on chat.KodeGrup, so a null code throws inside the
                        // queued action. An empty code takes the user or public-account branch,
                        // and any other value takes the group branch.
                        if (chat.KodeGrup.Equals(""))
                        {
                            // A row whose UserID equals its KodeCompany, e.g. both "C01", takes
                            // its name from the PublicAccount table. Any other row keeps the Nama
                            // it carries.
                            if (!chat.UserID.Equals(chat.KodeCompany))
                            {
                                z.Nama = chat.Nama;
                            }
                            else
                            {
                                #region "Ambil Nama"
                                // The connection is opened inside the dispatcher action, so this
                                // lookup runs on the UI thread. The using block disposes the
                                // connection even if Query throws.
                                using (var ds = new SQLiteConnection(Setting_variabel.dbPath, false))
                                {
                                    // The code is bound to the ? parameter, and only NamaAccount
                                    // is selected, so the other PublicAccount fields stay at their
                                    // defaults. With several matches the loop leaves the last
                                    // name; with none, Nama is not set here.
                                    List<PublicAccount> total = ds.Query<PublicAccount>("select NamaAccount from PublicAccount where KodeCompany=?", chat.KodeCompany);
                                    foreach (var data in total)
                                    {
                                        try
                                        {
                                            z.Nama = data.NamaAccount;
                                        }
                                        catch (Exception e)
                                        {
                                            // A failure is only written to the console, and the
                                            // loop moves on to the next row.
                                            Console.WriteLine(e.Message + " " + e.StackTrace);
                                        }
                                    }
                                    ds.Close();
                                }
                                #endregion
                            }
                            // Both name branches take UserID and DestinationID from the row
                            // itself.
                            z.UserID = chat.UserID;
                            z.DestinationID = chat.DestinationID;
                        }
                        else
                        {
                            #region "Ambil Nama"
                            using (var ds = new SQLiteConnection(Setting_variabel.dbPath, false))
                            {
                                // Same lookup for groups, by KodeGrup against MasterGrup; the last
                                // matching NamaGrup wins.
                                List<MasterGrup> total = ds.Query<MasterGrup>("select NamaGrup from MasterGrup where KodeGrup=?", chat.KodeGrup);
                                foreach (var data in total)
                                {
                                    try
                                    {
                                        z.Nama = data.NamaGrup;
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e.Message + " " + e.StackTrace);
                                    }
                                }
                                ds.Close();
                            }
                            #endregion

                            // A group entry uses the group code as both UserID and DestinationID,
                            // so it is keyed by group rather than by sender.
                            z.UserID = chat.KodeGrup;
                            z.DestinationID = chat.KodeGrup;
                        }

                        // The remaining fields are copied unchanged from the row in both branches.
                        z.KodeChat = chat.KodeChat;
                        z.Pesan = chat.Pesan;
                        z.SourceID = chat.SourceID;
                        z.DeliveredTime = chat.DeliveredTime;
                        z.ReadTime = chat.ReadTime;
                        z.CreateDate = chat.CreateDate;
                        z.Status = chat.Status;
                        z.KodeCompany = chat.KodeCompany;
                        z.KodeGrup = chat.KodeGrup;
                        z.JmlPesanBaru = chat.JmlPesanBaru;
                        z.Foto = chat.Foto;

                        window.list_daftar_chat_home.Add(z);
                        // The label is set after each add and counts every entry in the list,
                        // including those present before this call. For example, three rows added
                        // to an empty list show "1 active chat", then "2 active chat", then "3
                        // active chat".
                        window.label_jmlchataktif.Content = window.list_daftar_chat_home.Count + " active chat";
                    }));
                }
            }
            #endregion
        }

        #region "UPDATE LIST TEMANS"
        /// <summary>
        /// Adds a PUBLIC entry for each account whose KodeCompany is not yet a UserID in
        /// list_daftar_teman. No header row is added here, and FlagSorting and IsHeader keep
        /// whatever Model_Teman sets. The method returns before the task finishes, so the caller
        /// cannot tell when the adds are done.
        /// </summary>
        public void updateListTeman(List<Model_Public_Account> list_public_account)
        {
            Task.Run(() =>
            {
                // The caller's list is enumerated on a pool thread, so it must not change until
                // the loop ends: a List<T> modified during foreach throws
                // InvalidOperationException.
                foreach (var account in list_public_account)
                {
                    // The collection is read on the UI thread, ahead of the adds still queued there,
                    // so a code that appears twice in list_public_account can be added twice.
                    var existing = Application.Current.Dispatcher.Invoke(() => list_daftar_teman.Where(z => z.UserID == account.KodeCompany).ToList());

                    if (existing != null)
                    {
                        if (existing.Count == 0)
                        {


                            // Each account without a match gets one queued add. The loop does not
                            // wait for it, so the next pass's check may run before this add lands.
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                               {
                                   Model_Teman z = new Model_Teman()
                                   {
                                       UserID = account.KodeCompany,
                                       NamaTeman = account.NamaAccount,
                                       StatusProfil = "Hello, Can I Help You? Let's Chat With Us",
                                       Foto = account.Foto,
                                       Email = "",
                                       Gender = "Verified",
                                       IsOnline = false,
                                       Latitude = 0,
                                       Longitude = 0,
                                       Alamat = "Indonesia",
                                       TipeAkun = "PUBLIC",
                                       KodeCompany = account.KodeCompany,
                                       KodeGrup = ""
                                   };
                                    list_daftar_teman.Add(z);
                               }));
                        }
                    }
                }
            });
        }
        #endregion

        #region "UPDATE LIST TEMANS - TEMAN"
        /// <summary>
        /// Adds a FRIEND entry for each friend whose UserID is not already listed, copying the
        /// profile fields and clearing KodeCompany and KodeGrup. No FlagSorting is set here, unlike
        /// updateListTemanUserTeman. The method returns before the task finishes.
        /// </summary>
        public void updateListTemanTeman(List<Model_Teman> list_teman)
        {
            Task.Run(() =>
            {
                foreach (var teman in list_teman)
                {
                    // The duplicate check uses the friend's own UserID, so every friend in
                    // list_teman is tested on its own.
                    var existing = Application.Current.Dispatcher.Invoke(() => list_daftar_teman.Where(z => z.UserID == teman.UserID).ToList());

                    if (existing != null)
                    {
                        if (existing.Count == 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                Model_Teman z = new Model_Teman()
                                {
                                    UserID = teman.UserID,
                                    NamaTeman = teman.NamaTeman,
                                    StatusProfil = teman.StatusProfil,
                                    Foto = teman.Foto,
                                    Email = teman.Email,
                                    Gender = teman.Gender,
                                    IsOnline = teman.IsOnline,
                                    Latitude = teman.Latitude,
                                    Longitude = teman.Longitude,
                                    Alamat = teman.Alamat,
                                    TipeAkun = "FRIEND",
                                    KodeCompany = "",
                                    KodeGrup = ""
                                };

                                list_daftar_teman.Add(z);
                            }));
                        }
                    }
                }
            });
        }
        #endregion

        #region "UPDATE LIST TEMANS - GRUP"
        /// <summary>
        /// Adds a GRUP entry for each group whose code is not yet a UserID in the list. The code
        /// goes into both UserID and KodeGrup, Deskripsi goes into StatusProfil, and Gender is
        /// "Active".
        /// </summary>
        public void updateListTemanGrup(List<Model_Grup> list_grup)
        {
            Task.Run(() =>
            {
                foreach (var grup in list_grup)
                {
                    // Groups are matched by KodeGrup against UserID, so a group whose code equals
                    // an existing friend or public-account UserID is skipped.
                    var existing = Application.Current.Dispatcher.Invoke(() => list_daftar_teman.Where(z => z.UserID == grup.KodeGrup).ToList());

                    if (existing != null)
                    {
                        if (existing.Count == 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                Model_Teman z = new Model_Teman()
                                {
                                    UserID = grup.KodeGrup,
                                    NamaTeman = grup.NamaGrup,
                                    StatusProfil = grup.Deskripsi,
                                    Foto = grup.Foto,
                                    Email = "",
                                    Gender = "Active",
                                    IsOnline = false,
                                    Latitude = 0,
                                    Longitude = 0,
                                    Alamat = "Indonesia",
                                    TipeAkun = "GRUP",
                                    KodeCompany = "",
                                    KodeGrup = grup.KodeGrup
                                };

                                list_daftar_teman.Add(z);
                            }));
                        }
                    }
                }
            });
        }
        #endregion

        #region "UPDATE LIST CHAT BODY - TEMAN"
        /// <summary>
        /// The check tests the userid argument, not each teman.UserID, so either every friend in list_teman is
        /// added or none is, depending on whether userid is already in the list.
        /// </summary>
        public void updateListTemanUserTeman(List<Model_Teman> list_teman, string userid)
        {
            // Runs in Task.Run, so the method returns before any friend is added.
            Task.Run(() =>
            {
                foreach (var teman in list_teman)
                {
                    var existing = Application.Current.Dispatcher.Invoke(() => list_daftar_teman.Where(z => z.UserID == userid).ToList());

                    if (existing != null)
                    {
                        if (existing.Count == 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                Model_Teman z = new Model_Teman()
                                {
                                    UserID = teman.UserID,
                                    NamaTeman = teman.NamaTeman,
                                    StatusProfil = teman.StatusProfil,
                                    Foto = teman.Foto,
                                    Email = teman.Email,
                                    Gender = teman.Gender,
                                    IsOnline = teman.IsOnline,
                                    Latitude = teman.Latitude,
                                    Longitude = teman.Longitude,
                                    Alamat = teman.Alamat,
                                    TipeAkun = "FRIEND",
                                    KodeCompany = "",
                                    KodeGrup = ""
                                };
                                // Friend keys start with "F_", e.g. "F_Budi". Next to the "A_"
                                // keys of public accounts, an ascending sort on FlagSorting puts
                                // public accounts ahead of friends.
                                z.FlagSorting = "F_" + z.NamaTeman;

                                list_daftar_teman.Add(z);
                            }));
                        }
                    }
                }
            });
        }
        #endregion

        #region "UPDATE LIST CHAT HOME-TEMAN"
        /// <summary>
        /// Renames chat-home entries in place and never adds one. An entry must match userid,
        /// kodecom and kodegrup exactly, and its new name is namasebelum followed by a friend's
        /// name, e.g. "X" and "Budi" give "XBudi". With no match or an empty list_teman, nothing
        /// changes.
        /// </summary>
        public void updateChatHomeTeman(List<Model_Teman> list_teman, string userid, string kodecom, string kodegrup, string namasebelum)
        {
            Task.Run(() =>
            {
                foreach (var teman in list_teman)
                {
                    // The matching entries are found on the UI thread, and the same objects are
                    // then renamed by the queued actions below.
                    var query_search_userid = Application.Current.Dispatcher.Invoke(() => list_daftar_chat_home.Where(z => z.UserID == userid && z.KodeCompany == kodecom && z.KodeGrup == kodegrup).ToList());
                    if (query_search_userid != null)
                    {
                        if (query_search_userid.Count > 0)
                        {
                            // Iterating over the copied matches changes only those objects, never
                            // the collection itself.
                            foreach (var data in query_search_userid.ToList())
                            {
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    // Each teman in list_teman queues its own rename, so the entry ends up
                                    // named after the last friend in list_teman.
                                    data.Nama = namasebelum + teman.NamaTeman;
                                    // Writes each new name to the console as it is set.
                                    System.Console.WriteLine("@@@ set "+data.Nama);
                                }));
                            }
                        }
                    }
                }
            });
        }
        #endregion

        #region "UPDATE LIST CHAT HOME"
        /// <summary>
        /// Builds chat-home entries exactly as isiDaftarChatHome does, but for the given list, from
        /// a Task.Run loop, and without updating label_jmlchataktif.
        /// </summary>
        public void updateListChatHome(List<Model_Chat_Home> list_chat_home)
        {
            Task.Run(() =>
            {
                foreach (var chat in list_chat_home)
                {
                    // Only the enumeration of list_chat_home runs on the pool thread. Building
                    // each entry, including the SQLite name lookups, runs in the queued action on
                    // the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            Model_Chat_Home z = new Model_Chat_Home();
                            // A null KodeGrup throws here as well. An empty code takes the user or
                            // public-account name path, and any other code takes the group path.
                            if (chat.KodeGrup.Equals(""))
                            {
                                if (!chat.UserID.Equals(chat.KodeCompany))
                                {
                                    z.Nama = chat.Nama;
                                }
                                else
                                {
                                    #region "Ambil Nama"
                                    using (var ds = new SQLiteConnection(Setting_variabel.dbPath, false))
                                    {
                                        List<PublicAccount> total = ds.Query<PublicAccount>("select NamaAccount from PublicAccount where KodeCompany=?", chat.KodeCompany);
                                        foreach (var data in total)
                                        {
                                            try
                                            {
                                                z.Nama = data.NamaAccount;
                                            }
                                            catch (Exception e)
                                            {
                                                Console.WriteLine(e.Message + " " + e.StackTrace);
                                            }
                                        }
                                        ds.Close();
                                    }
                                    #endregion
                                }
                                z.UserID = chat.UserID;
                                z.DestinationID = chat.DestinationID;

                            }
                            else
                            {
                                #region "Ambil Nama"
                                using (var ds = new SQLiteConnection(Setting_variabel.dbPath, false))
                                {
                                    List<MasterGrup> total = ds.Query<MasterGrup>("select NamaGrup from MasterGrup where KodeGrup=?", chat.KodeGrup);
                                    foreach (var data in total)
                                    {
                                        try
                                        {
                                            z.Nama = data.NamaGrup;
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e.Message + " " + e.StackTrace);
                                        }
                                    }
                                    ds.Close();
                                }
                                #endregion

                                z.UserID = chat.KodeGrup;
                                z.DestinationID = chat.KodeGrup;
                            }

                            z.KodeChat = chat.KodeChat;
                            z.Pesan = chat.Pesan;
                            z.SourceID = chat.SourceID;
                            z.DeliveredTime = chat.DeliveredTime;
                            z.ReadTime = chat.ReadTime;
                            z.CreateDate = chat.CreateDate;
                            z.Status = chat.Status;
                            z.KodeCompany = chat.KodeCompany;
                            z.KodeGrup = chat.KodeGrup;
                            z.JmlPesanBaru = chat.JmlPesanBaru;
                            z.Foto = chat.Foto;

                            // The entry is appended with no duplicate check, so passing the same
                            // rows again adds them again.
                            list_daftar_chat_home.Add(z);
                        }));
                }
            });
        }
        #endregion
    }

    public static class ObservableCollection
    {
        /// <summary>
        /// Reorders source in place by keySelector: ascending when isAZ is true, descending
        /// otherwise. OrderBy and OrderByDescending are stable, so equal keys keep their current
        /// order. For example, keys "F_Ani", "A_A", "A_Budi" sorted ascending become "A_A",
        /// "A_Budi", "F_Ani".
        /// </summary>
        public static void Sort<TSource, TKey>(this ObservableCollection<TSource> source, Func<TSource, TKey> keySelector, Boolean isAZ)
        {
            if (isAZ)
            {
                // ToList materialises the sorted items before Clear. OrderBy is deferred, so
                // without it the sort would run over a collection that is already empty.
                var sortedList = source.OrderBy(keySelector).ToList();
                // Clear raises a Reset notification and each Add raises its own Add notification,
                // so bound views see the list emptied and then refilled item by item.
                source.Clear();
                foreach (var sortedItem in sortedList)
                    source.Add(sortedItem);
            }
            else
            {
                // Same rebuild as the ascending branch, with the keys in descending order.
                var sortedList = source.OrderByDescending(keySelector).ToList();
                source.Clear();
                foreach (var sortedItem in sortedList)
                    source.Add(sortedItem);
            }
        }
    }
}
