/*
 * Holds one friend request for WPF binding and shows its action panel only while the request
 * status is REQ; the status setter raises both its own name and IsVisiblePanel.
 */
using SQLite;
using System;
using System.Windows;

namespace ChatClient.Model
{
    class Model_Friend_Request : System.ComponentModel.INotifyPropertyChanged
    {
        public string UserID { get; set; }
        public string Email { get; set; }
        public string Nama { get; set; }
        public string _StatusRequest;
        public string StatusRequest 
        { 
            get{return _StatusRequest;}
            set{
                if (_StatusRequest != value)
                {
                    _StatusRequest = value;
                    OnPropertyChanged("StatusRequest");
                    OnPropertyChanged("IsVisiblePanel");
                }
            }
        }
        /// <summary>
        /// Computed from StatusRequest, so any value other than REQ collapses the panel. The setter
        /// stores nothing and raises a change only when the given value differs from the computed
        /// one.
        /// </summary>
        public Visibility IsVisiblePanel
        {
            get
            {
                if (StatusRequest.Equals("REQ"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            set
            {
                if (!IsVisiblePanel.Equals(value))
                {
                    OnPropertyChanged("IsVisiblePanel");
                }
            }
        }
        #region Property Binding
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
