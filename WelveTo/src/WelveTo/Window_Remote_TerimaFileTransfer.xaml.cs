/*
 * Collects the names of files whose transfer has finished, then moves them from C:\tmp into a
 * folder the user picks and reports which names could not be moved. setProgress is the entry
 * point: it updates the progress bar, and at 100 or more it logs the name, adds it once to
 * list_namafile and enables the save button. btn_save_as_Click checks that each joined path stays
 * inside its folder, then calls MoveFile, which records each moved name in list_sukses. Moved
 * names are then removed from list_namafile and list_sukses is emptied, so names that did not move
 * stay pending for a later save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace WelveTo
{
    /// <summary>
    /// Interaction logic for Window_Remote_TerimaFileTransfer.xaml
    /// </summary>
    public partial class Window_Remote_TerimaFileTransfer : MetroWindow
    {
        /// <summary>
        /// Names whose transfer reached 100, each kept once; an entry is removed only after its
        /// file has been moved.
        /// </summary>
        private List<string> list_namafile = new List<string>();
        /// <summary>
        /// Names moved during the current save; MoveFile fills it and btn_save_as_Click empties it
        /// at the end.
        /// </summary>
        private List<string> list_sukses = new List<string>();

        public Window_Remote_TerimaFileTransfer()
        {
            this.InitializeComponent();
            list_namafile.RemoveRange(0, list_namafile.Count); //empty the list first
        }

        public void clearProgress()
        {
            progres_terima.Value = 0;
        }

        public void setProgress(string namafile, int progres)
        {
            Console.WriteLine("dapat setProgress(" + namafile + "," + progres + ")");
            progres_terima.Value = progres;

            // Values above 100 also count as done; a repeated report for the same name logs again
            // but adds no second entry.
            if (progres >= 100)
            {
                this.tambahLog("> File transfer \"" +  namafile + "\" [done]");
                
                //do the check first
                String terdaftar = list_namafile.Find(delegate(string nama)
                {
                    return nama.Equals(namafile);
                }
                );
                if (terdaftar == null)
                {
                    list_namafile.Add(namafile);
                }

                this.setSudahOrBelumTransferSemua(true);
            }
        }

        public void tambahLog(String pesan)
        {
            Console.WriteLine("dapat tambahLog(" + pesan + ")");
            textbox_file.AppendText(pesan + "\r\n");
        }

        public void hapusLog()
        {
            this.textbox_file.Text = "";
        }

        /// <summary>
        /// True enables Save As; setProgress passes true once any file is done.
        /// </summary>
        public void setSudahOrBelumTransferSemua(bool stat)
        {
            this.btn_save_as.IsEnabled = stat;
        }

        

        private void btn_save_as_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderBrowser = new FolderBrowserDialog();
            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Finished files are looked for in this fixed folder.
                string sourcepath = @"C:\tmp";
                string destinationpath = folderBrowser.SelectedPath;

                Console.WriteLine("lokasi simpan: " + destinationpath);

                foreach (String nama in list_namafile)
                {
                    string from = sourcepath + "\\" + nama;
                    string to = destinationpath + "\\" + nama;
                    // A name whose path resolves outside either folder is skipped, e.g. "..\x"
                    // resolves to C:\x, which lacks the C:\tmp\ prefix; skipped names stay in
                    // list_namafile and are reported as not saved.
                    if (!IsInsideFolder(sourcepath, from) || !IsInsideFolder(destinationpath, to))
                    {
                        Console.WriteLine("nama file tidak valid: " + nama);
                        continue;
                    }
                    MoveFile(from, to, nama);
                }

                //clear the list_namafile
                for (int i=0; i<list_sukses.Count; i++)
                {
                    // Only names that moved are removed, so failed names remain for the next Save
                    // As.
                    list_namafile.Remove(list_sukses[i]);
                }

                // Emptied so the next save starts with no recorded successes.
                list_sukses.RemoveRange(0, list_sukses.Count);



                // Names still in the list were skipped, locked, missing or failed to move.
                System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    // An empty list means every pending name moved; otherwise the names still
                    // pending are listed.
                    this.ShowMessageAsync("Information", list_namafile.Count == 0 ? "Success saved to \"" + destinationpath + "\"" : "Could not save " + String.Join(", ", list_namafile) + " to \"" + destinationpath + "\"");
                });

                
            }
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                // The appended separator stops a sibling such as C:\tmp2\a from matching the
                // C:\tmp prefix; the comparison ignores case.
                string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any failure to resolve a path, such as invalid characters, counts as outside.
                return false;
            }
        }

        private bool IsFileLocked(string filename)
        {
            FileInfo file = new FileInfo(filename);
            FileStream stream = null;

            try
            {
                // Opening with FileShare.None fails while another handle holds the file, and the
                // resulting IOException is read as locked.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                // Releases the probe handle so that it does not block the File.Move that follows.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Moves one file only if it exists and can be opened exclusively, then records the name
        /// once in list_sukses; any other outcome leaves the name pending.
        /// </summary>
        public void MoveFile(string from, string to, string filename)
        {
            Console.WriteLine("source:" + from);
            Console.WriteLine("tujuan:" + to);
            try
            {
                FileInfo file = new FileInfo(from);
                if (file.Exists)
                {
                    if (!IsFileLocked(from))
                    {
                        File.Move(from, to);


                        //do the check first
                        String terdaftar = list_sukses.Find(delegate(string nama)
                        {
                            return nama.Equals(filename);
                        }
                        );
                        if (terdaftar == null)
                        {
                            list_sukses.Add(filename);
                        }
                    }
                    else
                    {
                        Console.WriteLine("file locked");
                    }
                }
                else
                {
                    Console.WriteLine("file tidak ada");
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as File.Move failing because the target already exists, are
                // logged and not rethrown, so the loop goes on with the remaining files.
                Console.WriteLine("movefile:" + ex.Message + " " + ex.StackTrace);
            }
        }

    }
}
