/*
 * Holds one chat message for display. The properties that change after the row is shown, such as
 * text, status, progress and the visibility flags, raise PropertyChanged through OnPropertyChanged
 * so bound views refresh. The remaining auto-properties do not notify, so bound views do not see
 * changes made to them after binding. IsClickedAksi is the one computed property: until it is
 * assigned, every read derives it from KodeFILE, KodeIMG, SourceID and Setting_variabel.UserID.
 */
using System;
using System.ComponentModel;
using System.Windows;
using WelveTo;

namespace ChatClient.Model
{
    /// <summary>
    /// One row of a chat window. It has no thread affinity, so network threads may build it.
    /// Status starts as "" because every window compares it with "R".
    /// </summary>
    public class Model_Chat : INotifyPropertyChanged
    {
        public string KodeChat { get; set; }
        public string SourceID { get; set; }
        public string DestinationID { get; set; }
        public DateTime SentTime { get; set; }
        public DateTime DeliveredTime { get; set; }
        public DateTime ReadTime { get; set; }
        public DateTime CreateDate { get; set; }
        public string KodeIMG { get; set; }
        public string Caption { get; set; }
        public string KodeFILE { get; set; }
        public string Ekstensi { get; set; }
        public string KodeCompany { get; set; }
        public string KodeGrup { get; set; }
        public string KodePrivat { get; set; }
        public string Path { get; set; }
        public bool IsSenderP2P { get; set; }

        private string _Pesan;
        public string Pesan { get { return _Pesan; } set { _Pesan = value; OnPropertyChanged("Pesan"); } }

        private string _Status = "";
        public string Status { get { return _Status; } set { _Status = value; OnPropertyChanged("Status"); } }

        private int _Progress;
        public int Progress { get { return _Progress; } set { _Progress = value; OnPropertyChanged("Progress"); } }

        private string _StatusProgres;
        public string StatusProgres { get { return _StatusProgres; } set { _StatusProgres = value; OnPropertyChanged("StatusProgres"); } }

        private string _PathFinal;
        public string PathFinal { get { return _PathFinal; } set { _PathFinal = value; OnPropertyChanged("PathFinal"); } }

        private string _AksiP2P;
        public string AksiP2P { get { return _AksiP2P; } set { _AksiP2P = value; OnPropertyChanged("AksiP2P"); } }

        private string _Nama;
        public string Nama { get { return _Nama; } set { _Nama = value; OnPropertyChanged("Nama"); } }

        private string _Foto;
        public string Foto { get { return _Foto; } set { _Foto = value; OnPropertyChanged("Foto"); } }

        /// <summary>
        /// Does not notify, and defaults to Visibility.Visible, the enum's zero value, when never
        /// set.
        /// </summary>
        public Visibility IsVisibleFoto { get; set; }

        /// <summary>
        /// The progress bar and the finished-download marker start hidden until a transfer sets
        /// them.
        /// </summary>
        private Visibility _IsVisibleProgres = Visibility.Collapsed;
        public Visibility IsVisibleProgres { get { return _IsVisibleProgres; } set { _IsVisibleProgres = value; OnPropertyChanged("IsVisibleProgres"); } }

        private Visibility _IsFinishedDownload = Visibility.Collapsed;
        public Visibility IsFinishedDownload { get { return _IsFinishedDownload; } set { _IsFinishedDownload = value; OnPropertyChanged("IsFinishedDownload"); } }

        /// <summary>
        /// Until a window sets it, Accept/Decline shows only on a file offered by the other side
        /// (a file code without an image code).
        /// </summary>
        private Visibility? _IsClickedAksi;
        public Visibility IsClickedAksi
        {
            get
            {
                // Once a value is assigned, the stored value wins and the file and sender fields
                // are no longer consulted.
                if (_IsClickedAksi.HasValue) return _IsClickedAksi.Value;
                // Example: KodeFILE "F1", an empty KodeIMG and a SourceID of another user give
                // Visible; the same row sent by Setting_variabel.UserID, or a row with an image
                // code, gives Collapsed. Changes to those fields raise no PropertyChanged for
                // IsClickedAksi.
                bool tawaran = !String.IsNullOrEmpty(KodeFILE) && String.IsNullOrEmpty(KodeIMG) && SourceID != Setting_variabel.UserID;
                return tawaran ? Visibility.Visible : Visibility.Collapsed;
            }
            set { _IsClickedAksi = value; OnPropertyChanged("IsClickedAksi"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // Bindings refresh only when propertyName matches the property's name exactly; with no
            // listener attached, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
