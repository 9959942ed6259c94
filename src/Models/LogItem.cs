/*
 * Extends a log entry with the domain and day it was queried for, plus a Selected flag that raises
 * PropertyChanged, so bound grid cells update when the selection handlers change it.
 */
using System.ComponentModel;

namespace QLogFetch.Models
{
    public class LogItem : LogInfo, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private bool _selected;
        public bool Selected 
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                OnPropertyChanged("Selected");
            }
        }

        public string Domain { get; set; }
        public string Day { get; set; }
    }
}
