/*
 * Opens or brings forward chat windows when the user double-clicks the chat list or the contact
 * list, and shuts down timers, network links and the tracked chat windows. BukaChat sorts a target
 * by comparing its UserID with KodeCompany and KodeGrup, and by whether UserID contains "_split_".
 * It then searches the matching shared Setting_variabel window list: a window found there is
 * restored or activated, and otherwise a new one is built from the in-memory friend list or from
 * rows in the local SQLite database. Each new window's Closed handler removes its own entry, so
 * the lists follow the open windows, and MatikanSemuaServiceVariabel relies on that when it closes
 * them by walking each list backwards. Every close request on the main window is cancelled and
 * passed to EksekClose.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using SQLite;
using Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelveTo;
using static ChatClient.Database_Total;
using ChatClient.Model;
using System.Net.Sockets;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using System.Windows.Markup;
using System.Net.NetworkInformation;

namespace ChatClient {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : MetroWindow {
		
		private void list_daftar_chat_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			// The selected row is passed as it is, so with nothing selected the model is null and
			// BukaChat does nothing. The selection is then cleared so the row does not stay
			// highlighted.
			BukaChat((Model_Chat_Home)list_daftar_chat.SelectedItem);
			list_daftar_chat.SelectedItem = null;
		}

		/// <summary>
		/// A contact, public account or group opens its conversation whether or not the chat list
		/// has an entry for it yet; the public accounts heading opens nothing.
		/// </summary>
		private void list_kontak_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			// The as-cast yields null when nothing is selected or the item is not a Model_Teman,
			// and the double-click is then ignored.
			Model_Teman teman = list_kontak.SelectedItem as Model_Teman;
			if (teman == null || teman.IsHeader) { return; }
			// The new entry carries only the name and the three fields BukaChat routes on. Photo,
			// status and gender are looked up again from list_daftar_teman or the database.
			BukaChat(new Model_Chat_Home { UserID = teman.UserID, Nama = teman.NamaTeman, KodeCompany = teman.KodeCompany, KodeGrup = teman.KodeGrup });
		}

		/// <summary>
		/// Routes a target to one of three window kinds. If UserID equals neither code, it opens a
		/// personal chat, or a public account window when UserID contains "_split_". If it equals
		/// KodeCompany only, it opens a public account window, and if it equals KodeGrup only, a
		/// group window. When UserID equals both codes no branch matches and nothing opens. Each
		/// kind first looks for an open window with the same UserIDTujuan, KodeCompany and
		/// KodeGrup. Every exception is swallowed, so a failure leaves the screen unchanged with no
		/// message.
		/// </summary>
		private void BukaChat(Model_Chat_Home model) {
			try {
				// When nothing is selected the model is null and reading Nama throws. The outer
				// catch swallows that, so the double-click does nothing.
				System.Console.WriteLine("klik " + model.Nama);

				// Example: UserID "u1", KodeCompany "c1", KodeGrup "g1" takes this branch.
				// string.Equals returns false for a null argument, so targets with null codes also
				// land here.
				if (!model.UserID.Equals(model.KodeCompany) && (!model.UserID.Equals(model.KodeGrup))) {

					#region chat personal atau pribadi


					bool cek = false;
					// An ArgumentException thrown anywhere in this block is swallowed by the
					// matching catch below, leaving the click with no effect. Other exceptions
					// fall through to the outer catch.
					try {

						// The pattern [\w\W]* matches any characters, so this is true whenever
						// "_split_" appears anywhere in UserID, as in "a_split_b". Such ids open a
						// public account window in the else part below instead of a personal chat.
						cek = Regex.IsMatch(model.UserID, @"[\w\W]*_split_[\w\W]*");

						if (!cek) {
							//jika window chat nya sudah ada
							Model_Window_Chat win_chat = Setting_variabel.list_window_chat.Find(delegate(Model_Window_Chat win) {
								return win.UserIDTujuan == model.UserID && win.KodeCompany == model.KodeCompany && win.KodeGrup == model.KodeGrup;
							});
							if (win_chat != null) {
								// A minimized window is restored through Win32.UnminimizeMetro. In
								// any other state it is only activated.
								if (win_chat.Window.WindowState == WindowState.Minimized) {                                    
                                    Win32.UnminimizeMetro(win_chat.Window);                                    
								} else {
									win_chat.Window.Activate();
								}
							} else {

                                // A friend entry already in memory supplies the StatusProfil, Foto
                                // and Gender given to the window, without a database read.
                                IEnumerable<Model_Teman> find = from z in list_daftar_teman
                                                                where z.UserID == model.UserID
                                                                select z;
                                if (find != null) {
                                    #region 1 - 2

									if(find.ToList().Count > 0) {                                        
                                        // Each matching friend entry opens its own window and adds
                                        // its own list entry.
                                        foreach (var teman in find.ToList()) {

                                            Model_Window_Chat model_window_chat = new Model_Window_Chat();
                                            model_window_chat.Window = new Window_Chat(model.UserID, model.Nama, teman.StatusProfil, teman.Foto, teman.Gender, model.KodeCompany, model.KodeGrup);
                                            model_window_chat.UserIDTujuan = model.UserID;
                                            model_window_chat.KodeCompany = model.KodeCompany;
                                            model_window_chat.KodeGrup = model.KodeGrup;
                                            // The handler captures this model_window_chat, so it
                                            // drops exactly this entry and detaches the
                                            // read-status handler. A later double-click then
                                            // builds a fresh window instead of finding a closed
                                            // one.
                                            model_window_chat.Window.Closed += delegate(object sender1, EventArgs e1) {
                                                model_window_chat.Window.AdaUpdateIsRead -= new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
                                                Setting_variabel.list_window_chat.Remove(model_window_chat);
                                                GC.Collect();
                                            };
                                            // The same AdaHandler_AdaUpdateIsRead is attached to
                                            // every window kind opened in this method. The Closed
                                            // handler above removes it again.
                                            model_window_chat.Window.AdaUpdateIsRead += new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
                                            Setting_variabel.list_window_chat.Add(model_window_chat);

                                            // The entry just added is the last in the list, so
                                            // this shows the new window. Show is non-modal, so
                                            // BukaChat returns while the window stays open.
                                            Setting_variabel.list_window_chat[Setting_variabel.list_window_chat.Count - 1].Window.Show();
                                        }

									} else {

										// For someone who is not a friend, details come from the
										// masterdaftarpengguna table in the local database. If no
										// row matches the UserID, the loop does not run and no
										// window opens.
										using (var tht_database = new SQLiteConnection(Setting_variabel.dbPath, false)) {
											List<MasterDaftarPengguna> hasil = tht_database.Query<MasterDaftarPengguna>("select userid,nama,statusprofil,foto,gender from masterdaftarpengguna where userid=? ", model.UserID);
											foreach (var pengguna in hasil) {
												// The per-row try stops a failure while building one
												// window from aborting the remaining rows. The
												// failure is only written to the console.
												try {

													Model_Window_Chat model_window_chat = new Model_Window_Chat();
													// Window content comes from the database row, while
													// the list entry's key fields still come from model,
													// so later lookups match the clicked target.
													model_window_chat.Window = new Window_Chat(pengguna.UserID, pengguna.Nama, pengguna.StatusProfil, pengguna.Foto, pengguna.Gender, model.KodeCompany, model.KodeGrup);
													model_window_chat.UserIDTujuan = model.UserID;
													model_window_chat.KodeCompany = model.KodeCompany;
													model_window_chat.KodeGrup = model.KodeGrup;
													model_window_chat.Window.Closed += delegate(object sender1, EventArgs e1) {
														model_window_chat.Window.AdaUpdateIsRead -= new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
														Setting_variabel.list_window_chat.Remove(model_window_chat);
														GC.Collect();
													};
													model_window_chat.Window.AdaUpdateIsRead += new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
													Setting_variabel.list_window_chat.Add(model_window_chat);

													Setting_variabel.list_window_chat[Setting_variabel.list_window_chat.Count - 1].Window.Show();


												} catch (Exception exc) {
													Console.WriteLine(exc.Message + " " + exc.StackTrace);
												}
											}
											tht_database.Close();
										}

									}

									#endregion 1 - 2

								} else {

									#region 0

									using (var tht_database = new SQLiteConnection(Setting_variabel.dbPath, false)) {
										List<MasterDaftarPengguna> hasil = tht_database.Query<MasterDaftarPengguna>("select userid,nama,statusprofil,foto,gender from masterdaftarpengguna where userid=? ", model.UserID);
										foreach (var pengguna in hasil) {
											try {

												Model_Window_Chat model_window_chat = new Model_Window_Chat();
												model_window_chat.Window = new Window_Chat(pengguna.UserID, pengguna.Nama, pengguna.StatusProfil, pengguna.Foto, pengguna.Gender, model.KodeCompany, model.KodeGrup);
												model_window_chat.UserIDTujuan = model.UserID;
												model_window_chat.KodeCompany = model.KodeCompany;
												model_window_chat.KodeGrup = model.KodeGrup;
												model_window_chat.Window.Closed += delegate(object sender1, EventArgs e1) {
													model_window_chat.Window.AdaUpdateIsRead -= new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
                                                    Setting_variabel.list_window_chat.Remove(model_window_chat);
													GC.Collect();
												};
												model_window_chat.Window.AdaUpdateIsRead += new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
												Setting_variabel.list_window_chat.Add(model_window_chat);

												Setting_variabel.list_window_chat[Setting_variabel.list_window_chat.Count - 1].Window.Show();


											} catch (Exception exc) {
												Console.WriteLine(exc.Message + " " + exc.StackTrace);
											}
										}
										tht_database.Close();
									}

									#endregion
								}
							}

						} else {

							#region grup

							//cek apakah tabel mywork tersedia kode companynya
							bool cek2 = false;
							// cek2 becomes true when at least one MyWork entry shares this company
							// code. It is passed to Window_Chat_Company_V2 as its last argument.
							IEnumerable<Model_MyWork> find = from z in list_daftar_mywork 
                                                             where z.KodeCompany == model.KodeCompany
                                                             select z;
							if (find != null) {							
								if (find.ToList().Count > 0) {															
									foreach( var z in find.ToList()) {
										cek2 = true;
									}
								}
							}

							// foto keeps its initial value when PublicAccount has no row for the
							// company. With several rows, the last row read wins.
							string foto = "";
							using (var tht_database = new SQLiteConnection(Setting_variabel.dbPath, false)) {
								List<PublicAccount> hasil = tht_database.Query<PublicAccount>("select Foto from PublicAccount where KodeCompany=?", model.KodeCompany);								
								foreach (var z in hasil) {
									try {

										foto = z.Foto;

									} catch (Exception exc) {
										Console.WriteLine(exc.Message + " " + exc.StackTrace);
									}
								}
								tht_database.Close();
							}

							//jika window chat yang sejenis ada
							Model_Window_Chat_PublicAccount_V2 win_chat = Setting_variabel.list_window_chat_publicaccount_V2.Find(delegate(Model_Window_Chat_PublicAccount_V2 win) {
								return win.UserIDTujuan == model.UserID && win.KodeCompany == model.KodeCompany && win.KodeGrup == model.KodeGrup;
							});
							if (win_chat != null) {								
								if (win_chat.Window.WindowState == WindowState.Minimized) {
                                    Win32.UnminimizeMetro(win_chat.Window);
								} else {
									win_chat.Window.Activate();                                    
								}                                
							} else {

								Model_Window_Chat_PublicAccount_V2 model_window_chat = new Model_Window_Chat_PublicAccount_V2();
								// The greeting and "Verified" are fixed strings. They sit in the
								// argument positions where Window_Chat receives StatusProfil and
								// Gender.
								model_window_chat.Window = new Window_Chat_Company_V2(model.UserID, model.Nama, "Hello, Can I Help You? Let's Chat With Us", foto, "Verified", model.KodeCompany, model.KodeGrup, cek2);
								model_window_chat.UserIDTujuan = model.UserID;
								model_window_chat.KodeCompany = model.KodeCompany;
								model_window_chat.KodeGrup = model.KodeGrup;
								// This is the same cleanup as for personal chats, but it removes
								// the entry from the V2 list.
								model_window_chat.Window.Closed += delegate(object sender1, EventArgs e1) {
									model_window_chat.Window.AdaUpdateIsRead -= new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
                                    Setting_variabel.list_window_chat_publicaccount_V2.Remove(model_window_chat);
									GC.Collect();
								};
								model_window_chat.Window.AdaUpdateIsRead += new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
                                Setting_variabel.list_window_chat_publicaccount_V2.Add(model_window_chat);

                                Setting_variabel.list_window_chat_publicaccount_V2[Setting_variabel.list_window_chat_publicaccount_V2.Count - 1].Window.Show();

							}

							#endregion

						}
					} catch (ArgumentException) {

					}

					#endregion

				} else if (model.UserID.Equals(model.KodeCompany) && (!model.UserID.Equals(model.KodeGrup))) {

					#region public account company

					//cek apakah tabel mywork tersedia kode companynya
					bool cek2 = false;
					// This is the branch for a company's own account: UserID equals KodeCompany
					// and differs from KodeGrup, as with UserID "c1", KodeCompany "c1", KodeGrup
					// "g1". cek2 and foto are found the same way as in the "_split_" case.
					IEnumerable<Model_MyWork> find = from z in list_daftar_mywork
													 where z.KodeCompany == model.KodeCompany
													 select z;
					if (find != null) {
						if (find.ToList().Count > 0) {
							foreach (var z in find.ToList()) {
								cek2 = true;
							}
						}
					}
					
					string foto = "";
					using (var tht_database = new SQLiteConnection(Setting_variabel.dbPath, false)) {
						List<PublicAccount> hasil = tht_database.Query<PublicAccount>("select Foto from PublicAccount where KodeCompany=?", model.KodeCompany);
						foreach (var z in hasil) {
							try {

								foto = z.Foto;

							} catch (Exception exc) {
								Console.WriteLine(exc.Message + " " + exc.StackTrace);
							}
						}
						tht_database.Close();
					}

					if (!model.UserID.Equals(model.KodeCompany)) {

						//jika window chat yang sejenis ada
						Model_Window_Chat_PublicAccount_V2 win_chat = Setting_variabel.list_window_chat_publicaccount_V2.Find(delegate(Model_Window_Chat_PublicAccount_V2 win) {
							return win.UserIDTujuan == model.UserID && win.KodeCompany == model.KodeCompany && win.KodeGrup == model.KodeGrup;
						});
						if (win_chat != null) {
							if (win_chat.Window.WindowState == WindowState.Minimized) {
								Win32.UnminimizeMetro(win_chat.Window);
							} else {
								win_chat.Window.Activate();
							}
						} else {

							Model_Window_Chat_PublicAccount_V2 model_window_chat = new Model_Window_Chat_PublicAccount_V2();
							model_window_chat.Window = new Window_Chat_Company_V2(model.UserID, model.Nama, "Hello, Can I Help You? Let's Chat With Us", foto, "Verified", model.KodeCompany, model.KodeGrup, cek2);
							model_window_chat.UserIDTujuan = model.UserID;
							model_window_chat.KodeCompany = model.KodeCompany;
							model_window_chat.KodeGrup = model.KodeGrup;
							model_window_chat.Window.Closed += delegate(object sender1, EventArgs e1) {
								model_window_chat.Window.AdaUpdateIsRead -= new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
                                Setting_variabel.list_window_chat_publicaccount_V2.Remove(model_window_chat);
								GC.Collect();
							};
							model_window_chat.Window.AdaUpdateIsRead += new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
                            Setting_variabel.list_window_chat_publicaccount_V2.Add(model_window_chat);

                            Setting_variabel.list_window_chat_publicaccount_V2[Setting_variabel.list_window_chat_publicaccount_V2.Count - 1].Window.Show();

						}
					} else {
						//jika window chat yang sejenis ada
						Model_Window_Chat_PublicAccount_V2 win_chat = Setting_variabel.list_window_chat_publicaccount_V2.Find(delegate(Model_Window_Chat_PublicAccount_V2 win) {
							return win.UserIDTujuan == model.UserID && win.KodeCompany == model.KodeCompany && win.KodeGrup == model.KodeGrup;
						});
						// UserID equals KodeCompany in this branch, so control reaches this part.
						// A V2 window with the same three keys is brought forward, otherwise a new
						// one is created.
						if (win_chat != null) {							
							if (win_chat.Window.WindowState == WindowState.Minimized) {
                                Win32.UnminimizeMetro(win_chat.Window);
							} else {
								win_chat.Window.Activate();								
							}
						} else {

							Model_Window_Chat_PublicAccount_V2 model_window_chat = new Model_Window_Chat_PublicAccount_V2();
							model_window_chat.Window = new Window_Chat_Company_V2(model.UserID, model.Nama, "Hello, Can I Help You? Let's Chat With Us", foto, "Verified", model.KodeCompany, model.KodeGrup, cek2);
							model_window_chat.UserIDTujuan = model.UserID;
							model_window_chat.KodeCompany = model.KodeCompany;
							model_window_chat.KodeGrup = model.KodeGrup;
							model_window_chat.Window.Closed += delegate(object sender1, EventArgs e1) {
								model_window_chat.Window.AdaUpdateIsRead -= new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
                                Setting_variabel.list_window_chat_publicaccount_V2.Remove(model_window_chat);
								GC.Collect();
							};
							model_window_chat.Window.AdaUpdateIsRead += new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
                            Setting_variabel.list_window_chat_publicaccount_V2.Add(model_window_chat);

                            Setting_variabel.list_window_chat_publicaccount_V2[Setting_variabel.list_window_chat_publicaccount_V2.Count - 1].Window.Show();

						}
					}

					#endregion

				} else if (!model.UserID.Equals(model.KodeCompany) && model.UserID.Equals(model.KodeGrup)) {

					#region grup

					//jika window chat nya sudah ada
					Model_Window_Chat_Grup win_grup = Setting_variabel.list_window_chat_grup.Find(delegate(Model_Window_Chat_Grup win) {
						return win.UserIDTujuan == model.UserID && win.KodeCompany == model.KodeCompany && win.KodeGrup == model.KodeGrup;
					});
					// Group branch: UserID equals KodeGrup but not KodeCompany, as with UserID
					// "g1", KodeCompany "c1", KodeGrup "g1". Group windows are kept in
					// list_window_chat_grup and reused by the same three-key match.
					if (win_grup != null) {
						if (win_grup.Window.WindowState == WindowState.Minimized) {
                            Win32.UnminimizeMetro(win_grup.Window);
						} else {
							win_grup.Window.Activate();
						}
					} else {

						// A friend entry whose UserID equals the group code supplies status, photo
						// and gender. Otherwise the group's own MasterGrup row is used.
						IEnumerable<Model_Teman> find = from z in list_daftar_teman
													 where z.UserID == model.UserID
													 select z;
						if (find != null) {
							#region 1 - 2

							if (find.ToList().Count > 0) {
								foreach (var teman in find.ToList()) {

									Model_Window_Chat_Grup model_window_chat = new Model_Window_Chat_Grup();
									model_window_chat.Window = new Window_Chat_Grup(model.UserID, model.Nama, teman.StatusProfil, teman.Foto, teman.Gender, model.KodeCompany, model.KodeGrup);
									model_window_chat.UserIDTujuan = model.UserID;
									model_window_chat.KodeCompany = model.KodeCompany;
									model_window_chat.KodeGrup = model.KodeGrup;
									model_window_chat.Window.Closed += delegate(object sender1, EventArgs e1) {
										model_window_chat.Window.AdaUpdateIsRead -= new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
										Setting_variabel.list_window_chat_grup.Remove(model_window_chat);
										GC.Collect();
									};
									model_window_chat.Window.AdaUpdateIsRead += new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
									Setting_variabel.list_window_chat_grup.Add(model_window_chat);

									Setting_variabel.list_window_chat_grup[Setting_variabel.list_window_chat_grup.Count - 1].Window.Show();
								}

							} else {

								using (var tht_database = new SQLiteConnection(Setting_variabel.dbPath, false)) {
									// The query is keyed on model.UserID, which equals KodeGrup in
									// this branch. The window receives NamaGrup and Deskripsi,
									// plus a fixed "Active" in the position that takes Gender for
									// personal chats. No row means no window opens.
									List<MasterGrup> hasil = tht_database.Query<MasterGrup>("select KodeGrup,NamaGrup,Deskripsi,Foto from MasterGrup where KodeGrup=? ", model.UserID);
									foreach (var grup in hasil) {
										try {

											Model_Window_Chat_Grup model_window_chat = new Model_Window_Chat_Grup();
											model_window_chat.Window = new Window_Chat_Grup(grup.KodeGrup, grup.NamaGrup, grup.Deskripsi, grup.Foto, "Active", model.KodeCompany, model.KodeGrup);
											model_window_chat.UserIDTujuan = model.UserID;
											model_window_chat.KodeCompany = model.KodeCompany;
											model_window_chat.KodeGrup = model.KodeGrup;
											model_window_chat.Window.Closed += delegate(object sender1, EventArgs e1) {
												model_window_chat.Window.AdaUpdateIsRead -= new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
												Setting_variabel.list_window_chat_grup.Remove(model_window_chat);
												GC.Collect();
											};
											model_window_chat.Window.AdaUpdateIsRead += new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
											Setting_variabel.list_window_chat_grup.Add(model_window_chat);

											Setting_variabel.list_window_chat_grup[Setting_variabel.list_window_chat_grup.Count - 1].Window.Show();


										} catch (Exception exc) {
											Console.WriteLine(exc.Message + " " + exc.StackTrace);
										}
									}
									tht_database.Close();
								}

							}

							#endregion 1 - 2

						} else {

							#region 0

							using (var tht_database = new SQLiteConnection(Setting_variabel.dbPath, false)) {
								List<MasterGrup> hasil = tht_database.Query<MasterGrup>("select KodeGrup,NamaGrup,Deskripsi,Foto from MasterGrup where KodeGrup=? ", model.UserID);
								foreach (var grup in hasil) {
									try {

										Model_Window_Chat_Grup model_window_chat = new Model_Window_Chat_Grup();
										model_window_chat.Window = new Window_Chat_Grup(grup.KodeGrup, grup.NamaGrup, grup.Deskripsi, grup.Foto, "Active", model.KodeCompany, model.KodeGrup);
										model_window_chat.UserIDTujuan = model.UserID;
										model_window_chat.KodeCompany = model.KodeCompany;
										model_window_chat.KodeGrup = model.KodeGrup;
										model_window_chat.Window.Closed += delegate(object sender1, EventArgs e1) {
											model_window_chat.Window.AdaUpdateIsRead -= new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
											Setting_variabel.list_window_chat_grup.Remove(model_window_chat);
											GC.Collect();
										};
										model_window_chat.Window.AdaUpdateIsRead += new AdaUpdateIsReadEventHandler(AdaHandler_AdaUpdateIsRead);
										Setting_variabel.list_window_chat_grup.Add(model_window_chat);

										Setting_variabel.list_window_chat_grup[Setting_variabel.list_window_chat_grup.Count - 1].Window.Show();


									} catch (Exception exc) {
										Console.WriteLine(exc.Message + " " + exc.StackTrace);
									}
								}
								tht_database.Close();
							}

							#endregion
						}
					}

					#endregion
				}


			} catch (Exception) {

			}
		}

		/// <summary>
		/// Every close request is cancelled, so the main window never closes through this event
		/// alone. What follows depends entirely on EksekClose.
		/// </summary>
		private void MetroWindow_Closing_1(object sender, CancelEventArgs e) {
			// canceling the closing operation            
			e.Cancel = true;

			EksekClose();

		}

		/// <summary>
		/// Stops timers, then network links, then every tracked window. Most risky steps sit in
		/// their own try, so one failure does not skip the later ones. When the method returns, the
		/// value is true.
		/// </summary>
		bool MatikanSemuaServiceVariabel() {
			#region matikan

				// Setting Enabled to false stops these System.Timers timers from scheduling
				// further Elapsed events. The null checks cover timers that were never created.
				if (timer_restart_konek_remote != null) { timer_restart_konek_remote.Enabled = false; }
				if (timer_restart_konek_remote_awal != null) { timer_restart_konek_remote_awal.Enabled = false; }
				if (timer_remote_penerima != null) { timer_remote_penerima.Enabled = false; }
				if (timer_antrian != null) { timer_antrian.Enabled = false; }
				if (timer_splash != null) { timer_splash.Enabled = false; }
				if (timer_jalankankoneksi != null) { timer_jalankankoneksi.Enabled = false; }

				#region matikan koneksi p2p

				try {
					Console.WriteLine("kirim #QUIT_KILL#");

					// #QUIT_KILL# goes to the p2p endpoint before ConnectOrDisconnect runs further
					// down. If ClientRemote is null, the resulting exception is ignored and
					// shutdown continues.
					Message msg = new Message(Setting_variabel.ClientRemote.LocalClientInfo.Name, this.Name, "#QUIT_KILL#");
					Setting_variabel.ClientRemote.SendMessageUDP(msg, ipendpoint_p2p);
				} catch (Exception) {

				}


				#region kirim info quit

				try {
					// The TCP receiver is killed before #QUIT# is sent. Both share one try, so if
					// KillServerTCPPenerima throws, #QUIT# is never sent.
					Setting_variabel.ClientRemote.KillServerTCPPenerima();
					Message msg1 = new Message(Setting_variabel.ClientRemote.LocalClientInfo.Name, client_name, "#QUIT#");
					Setting_variabel.ClientRemote.SendMessageUDP(msg1, client_endpoint);
				} catch (Exception) {

				}

				#endregion kirim info quit

				try {
					// UPnP cleanup is attempted even when the quit messages failed.
					Setting_variabel.ClientRemote.ClearUpUPnP();
				} catch (Exception) {

				}

				// StopCapture is called outside any try. An exception from it leaves the method
				// before connections are stopped and windows are closed.
				StopCapture();


				try {
					// The main connection and the listener are stopped in separate try blocks, so
					// a failure stopping one still lets the other stop.
					if (Setting_variabel.KoneksiUtama != null) {
						Setting_variabel.KoneksiUtama.StopKoneksi();
					}
				} catch (Exception) {

				}
				try {
					if (Setting_variabel.KoneksiListenerUtama != null) {
						Setting_variabel.KoneksiListenerUtama.StopListener();
					}
				} catch (Exception) {

				}
				try {
					if (Setting_variabel.ClientRemote != null) {
						// This runs last among the network steps, after both quit messages have
						// been sent through ClientRemote.
						Setting_variabel.ClientRemote.ConnectOrDisconnect();
					}
				} catch (Exception) {

				}

				#endregion

				#region window remote
				try {
					// Closing from the last index down keeps the remaining indexes valid if
					// closing a window removes it from the list.
					for (int i = list_window_remote.Count - 1; i >= 0; i--) {
						list_window_remote[i].Close();
					}
				} catch (Exception) {

				}

				#endregion

				#region matikan tampilan semua window
				try {
					// Each chat window's Closed handler removes its entry from this list during
					// Close, and the backward loop keeps that removal from skipping entries. If
					// one Close throws, the rest of this list stays open, but the next list is
					// still processed.
					for (int i = Setting_variabel.list_window_chat.Count - 1; i >= 0; i--) {
						Setting_variabel.list_window_chat[i].Window.Close();
					}
				} catch (Exception) {

				}
				try {
					// BukaChat never adds to this list, but any entries it holds are closed here
					// as well.
					for (int i = Setting_variabel.list_window_chat_publicaccount.Count - 1; i >= 0; i--) {
						Setting_variabel.list_window_chat_publicaccount[i].Window.Close();
					}
				} catch (Exception) {

				}
				try {
					for (int i = Setting_variabel.list_window_chat_publicaccount_V2.Count - 1; i >= 0; i--) {
						Setting_variabel.list_window_chat_publicaccount_V2[i].Window.Close();
					}
				} catch (Exception) {

				}
				try {
					for (int i = Setting_variabel.list_window_chat_grup.Count - 1; i >= 0; i--) {
						Setting_variabel.list_window_chat_grup[i].Window.Close();
					}
				} catch (Exception) {

				}
				#endregion

				return true;

			#endregion
		}
	}
}
