/*
 * Downloads an update archive, extracts it into an update subfolder beside the running executable,
 * moves the extracted files into that executable's folder, then starts WelveTo.exe and shuts down.
 * The constructor starts the chain, and each stage starts the next from its completion handler.
 * The WebClient download finishes in client_DownloadFileCompleted, which runs extraction on a
 * BackgroundWorker. That worker's completion stops running WelveTo processes and starts the
 * install worker. The tab control's selected index advances from 1 to 3 as stages finish, and
 * download or extraction failures show a message and end the application through closeApp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace TTUpdate
{
    public partial class MainWindow : Window
    {
        private const string NamaApp = "TTUpdate";
        private const string NamaWelveTo = "WelveTo";
        private string url_file = "https://updates.example/download/welveto.rar";
        private string path_file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "welveto.rar");
        /// <summary>
        /// Combining with an empty string yields only the entry assembly's directory, which is both
        /// the install target and the parent of the update folder.
        /// </summary>
        private string path_exe = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "");
        
        public MainWindow()
        {
            InitializeComponent();

            // harus dihapus dulu file yang akan didownload, kalau gak dari file yang lama
            // akan didownload terus dan di ekstrak
            if (System.IO.File.Exists(path_file))
            {
                Console.WriteLine("file exists - hapus");
                System.IO.File.Delete(path_file);
            }

            // This is the extraction target; it is created if missing so the clearing and
            // extraction steps can rely on it.
            string path_update = path_exe + @"\update";
            if (!System.IO.Directory.Exists(path_update))
            {
                System.IO.Directory.CreateDirectory(path_update);
            }

            // Leftovers from an earlier run are cleared so that the install step moves only this
            // archive's contents.
            HapusHasilExtractan();

            // download file
            downloadFile();
        }

        private void HapusHasilExtractan()
        {
            try
            {
                // Only files directly in the folder are deleted, and the first failing delete ends
                // the loop with the error only logged.
                foreach (string f in System.IO.Directory.GetFiles(path_exe + @"\update"))
                    System.IO.File.Delete(f);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Moves each file directly inside folder into path_exe under the same name. Locked files
        /// stay where they are, ArgumentException is swallowed, and other MoveFile errors propagate
        /// to the install worker's completion handler.
        /// </summary>
        private void bacaSemuaFiledariFolder(string folder)
        {
            
            /*
             * mereplace semua file dalam folder update denga folder WelveTo
             * update/start.exe -> /start.exe
             */
            string path_tujuan = path_exe;

            string path = path_tujuan;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            foreach (string f in System.IO.Directory.GetFiles(folder))
            {
                bool cocok = false;
                try
                {
                    string nama_file = "";
                    cocok = Regex.IsMatch(f, @"[\w\W\s]*update[\\]([\w\W\s]*)");
                    if (cocok)
                    {
                        try
                        {
                            Regex rx = new Regex(@"[\w\W\s]*update[\\]([\w\W\s]*)");
                            nama_file = rx.Match(f).Groups[1].Value;

                            Console.WriteLine(nama_file);
                            MoveFile(folder + @"\" + nama_file, path_tujuan + @"\" + nama_file);
                        }
                        catch (ArgumentException)
                        {
                        }

                    }

                }
                catch (ArgumentException)
                {
                }
            }
        }

        /// <summary>
        /// Tries to open the file for read/write with no sharing. An IOException, as when another
        /// process holds it open, counts as locked, while other exceptions propagate to the caller.
        /// </summary>
        private bool IsFileLocked(String filename)
        {
            FileInfo file = new FileInfo(filename);
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                // Closing the probe stream releases this method's own handle, so the following
                // move is not blocked by it.
                if (stream != null)
                    stream.Close();
            }

            return false;
        }


        /// <summary>
        /// Replaces to with from only when from exists and is not locked, and otherwise returns
        /// without doing anything; any exception is logged and rethrown.
        /// </summary>
        public void MoveFile(string from, string to)
        {
            try
            {
                FileInfo fromFile = new FileInfo(from);
                FileInfo toFile = new FileInfo(to);

                if (fromFile.Exists)
                {
                    if (!IsFileLocked(from))
                    {
                        // File.Move throws if the destination exists, so the old copy is deleted
                        // first.
                        if (toFile.Exists)
                        {
                            toFile.Delete();
                        }

                        File.Move(from, to);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs the move off the UI thread. The completion handler clears the update folder whether
        /// or not moving succeeded, reports any error, selects tab 3, starts WelveTo.exe if present
        /// and ends the app.
        /// </summary>
        private void instalHasilExtract()
        {

            BackgroundWorker Worker = new BackgroundWorker();
            Worker.WorkerReportsProgress = true;

            Worker.ProgressChanged += new ProgressChangedEventHandler(
                delegate(object o, ProgressChangedEventArgs args)
                {
                });

            Worker.DoWork += new DoWorkEventHandler(
            delegate(object o, DoWorkEventArgs args)
            {
                bacaSemuaFiledariFolder(path_exe + @"\update");
            }
            );

            Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate(object o, RunWorkerCompletedEventArgs args)
            {
                Console.WriteLine("Install finished!");
                HapusHasilExtractan();
                // Error is set by an exception thrown in bacaSemuaFiledariFolder, including
                // rethrown MoveFile failures.
                if (args.Error != null)
                {
                    MessageBox.Show("Could not install the update: " + args.Error.Message);
                }
                tabcontrol_utama.SelectedIndex = 3;

                if (System.IO.File.Exists(path_exe + @"\WelveTo.exe"))
                {
                    Process.Start(path_exe + @"\WelveTo.exe");
                }
                else
                {
                    MessageBox.Show("Could not found WelveTo executable file");
                }

                closeApp();

            }
           );
            Worker.RunWorkerAsync();

        }

        /// <summary>
        /// Kills every process whose name matches NamaApp, then requests application shutdown.
        /// </summary>
        private void closeApp()
        {
            List<Process> processes = new List<Process>();
            processes.AddRange(Process.GetProcessesByName(NamaApp));
            foreach (Process process in processes)
                process.Kill();


            App.Current.Shutdown();

        }

        /// <summary>
        /// Extracts the whole archive into the update folder on a worker thread, overwriting files
        /// of the same name.
        /// </summary>
        private void extractHasildownload()
        {
            BackgroundWorker Worker = new BackgroundWorker();
            Worker.WorkerReportsProgress = true;

            Worker.ProgressChanged += new ProgressChangedEventHandler(
                delegate(object o, ProgressChangedEventArgs args)
                {
                });

            Worker.DoWork += new DoWorkEventHandler(
            delegate(object o, DoWorkEventArgs args)
            {
                NUnrar.Archive.RarArchive.WriteToDirectory(path_file, path_exe + @"\update", NUnrar.Common.ExtractOptions.Overwrite);
            }
            );

            Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate(object o, RunWorkerCompletedEventArgs args)
            {
                // On failure the install step never runs, so the existing files in path_exe are
                // left as they were.
                if (args.Error != null)
                {
                    MessageBox.Show("Could not extract the update: " + args.Error.Message);
                    closeApp();
                    return;
                }
                tabcontrol_utama.SelectedIndex = 2;
                Console.WriteLine("Extract finished!");
                // Running WelveTo instances are stopped before installing, because their files
                // would otherwise stay locked and MoveFile would skip them.
                KillWelveTo();
                instalHasilExtract();

            }
           );
            Worker.RunWorkerAsync();

        }

        private void KillWelveTo()
        {
            List<Process> processes = new List<Process>();
            processes.AddRange(Process.GetProcessesByName(NamaWelveTo));
            foreach (Process process in processes)
            {
                process.Kill();
                // Waiting for each exit ensures file handles are released before the install
                // worker starts moving files.
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Pressing the left button on the window starts a drag that moves it.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void downloadFile()
        {

            WebClient client = new WebClient();
            // The no-cache policy together with a random query value keeps caches from returning
            // an older archive.
            client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

            Random generator = new Random();
            string randomValue = generator.Next().ToString();

            string url = url_file + "?random=" + randomValue;

            Uri baseUri = new Uri(url);
          
            // download progress
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged);

            // download completed
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);

            // download file async
            client.DownloadFileAsync(baseUri, path_file);
            

        }
     

        /// <summary>
        /// Logs progress, then posts the progress bar and label update to the application
        /// dispatcher at background priority.
        /// </summary>
        void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // online download progress di command line
            System.Console.WriteLine("Download status: {0}%.", e.ProgressPercentage);

            // online download progress di graphical user interface
            Application.Current.Dispatcher.BeginInvoke(new Action(
            () =>
            {
                progressbar.Value = e.ProgressPercentage;
                label_persen.Content = e.ProgressPercentage + " %";

            }),
            System.Windows.Threading.DispatcherPriority.Background, new object[] { });

        }

        /// <summary>
        /// Runs when the download ends. On error it reports and exits; otherwise it selects tab 1
        /// and starts extraction.
        /// </summary>
        void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("Could not download the update: " + e.Error.Message);
                closeApp();
                return;
            }

            // download success
            tabcontrol_utama.SelectedIndex = 1;

            // ekstrak itu file welveto
            try
            {
                // This call only starts the worker, so extraction errors arrive through its
                // completion handler rather than this catch.
                extractHasildownload();
            }

            catch (Exception ex) { Console.WriteLine(ex.Message); }

        }

        void WebClientDownloadCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            System.Console.WriteLine("Download finished!");

        }

        /// <summary>
        /// Cancel ends the application through closeApp at whatever stage is running.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            closeApp();

        }


    }

}
