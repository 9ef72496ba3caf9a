/*
 * Holds one user search result and turns two request-status strings into visibility for an add
 * button and an approve button. Each status setter raises both visibility names, because the Add
 * getter reads both statuses and the Approve getter reads the received one. The visibility setters
 * store nothing and only re-raise the names.
 */
using SQLite;
using System;
using System.Windows;

namespace ChatClient.Model
{
    class Model_Search_User: System.ComponentModel.INotifyPropertyChanged
    {
        public string UserID { get; set; }
        public string Email { get; set; }
        public string Nama { get; set; }
        /// <summary>
        /// Both statuses start empty, which is the state where Add is visible; the visibility
        /// getters call Equals on them.
        /// </summary>
        public string _StatusKirimRequest = "";
        public string StatusKirimRequest
        {
            get { return _StatusKirimRequest; }
            set
            {
                if (_StatusKirimRequest != value)
                {
                    _StatusKirimRequest = value;
                    OnPropertyChanged("StatusKirimRequest");
                    OnPropertyChanged("IsVisibleButtonAdd");
                    OnPropertyChanged("IsVisibleButtonApprove");
                }
            }
        }
        public string _StatusTerimaRequest = "";
        public string StatusTerimaRequest
        {
            get { return _StatusTerimaRequest; }
            set
            {
                if (_StatusTerimaRequest != value)
                {
                    _StatusTerimaRequest = value;
                    OnPropertyChanged("StatusTerimaRequest");
                    OnPropertyChanged("IsVisibleButtonApprove");
                    OnPropertyChanged("IsVisibleButtonAdd");
                }
            }
        }
        /// <summary>
        /// Visible only when both statuses are empty, meaning nothing sent and nothing received. A
        /// sent request collapses it, and so does a received one: setting StatusTerimaRequest to
        /// any text hides Add and shows Approve.
        /// </summary>
        public Visibility IsVisibleButtonAdd
        {
            get
            {
                if (StatusKirimRequest.Equals(""))
                {
                    if (StatusTerimaRequest.Equals(""))
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                return Visibility.Collapsed;
            }
            set
            {
                if (!IsVisibleButtonAdd.Equals(value))
                {
                    OnPropertyChanged("IsVisibleButtonAdd");
                    OnPropertyChanged("IsVisibleButtonApprove");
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
        

        /// <summary>
        /// Depends only on StatusTerimaRequest: any non-empty text shows Approve whatever
        /// StatusKirimRequest holds. Both buttons are hidden only when a request has been sent and
        /// none has been received.
        /// </summary>
        public Visibility IsVisibleButtonApprove
        {
            get
            {
                if (StatusTerimaRequest.Equals(""))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
            set
            {
                if (!IsVisibleButtonApprove.Equals(value))
                {
                    OnPropertyChanged("IsVisibleButtonApprove");
                    OnPropertyChanged("IsVisibleButtonAdd");
                }
            }
        }

        #endregion
    }
}
