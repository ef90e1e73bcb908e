/*
 * Represents a directory entry with a code, a name, two more code strings and a set of related
 * reports, and raises change notifications for data binding. Each setter skips a value equal to
 * the current one, stores the new value and calls OnPropertyChanged. That method hands the actual
 * event raise to an interceptor as a delegate instead of firing it directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ERespondentN.Data
{
    public class DirEnt : INotifyPropertyChanged
    {
        private int _idEnt;
        private string _codeEnt;
        private string _nameEnt;
        private string _OKPO;
        private string _UNP;
        private ICollection<Report> _reports;

        public DirEnt()
        {
            // Starts Reports as an empty set, so code that adds reports to a new entry does not
            // meet null.
            Reports = new HashSet<Report>();
        }

        public int IdEnt
        {
            get { return _idEnt; }
            set
            {
                if (_idEnt == value) return;
                _idEnt = value;
                OnPropertyChanged("IdEnt");
            }
        }


        public string CodeEnt
        {
            get { return _codeEnt; }
            set
            {
                // The comparison is ordinal, so a change in case alone, such as "abc" to "ABC",
                // still counts as a change and notifies.
                if (string.Equals(_codeEnt, value, StringComparison.Ordinal)) return;
                _codeEnt = value;
                OnPropertyChanged("CodeEnt");
            }
        }


        public string NameEnt
        {
            get { return _nameEnt; }
            set
            {
                if (string.Equals(_nameEnt, value, StringComparison.Ordinal)) return;
                _nameEnt = value;
                OnPropertyChanged("NameEnt");
            }
        }


        public string OKPO
        {
            get { return _OKPO; }
            set
            {
                if (string.Equals(_OKPO, value, StringComparison.Ordinal)) return;
                _OKPO = value;
                OnPropertyChanged("OKPO");
            }
        }


        public string UNP
        {
            get { return _UNP; }
            set
            {
                if (string.Equals(_UNP, value, StringComparison.Ordinal)) return;
                _UNP = value;
                OnPropertyChanged("UNP");
            }
        }


        public virtual ICollection<Report> Reports
        {
            get { return _reports; }
            set
            {
                // Static Equals compares references unless the collection type overrides Equals,
                // so assigning a different set with the same items still notifies.
                if (Equals(_reports, value)) return;
                _reports = value;
                OnPropertyChanged("Reports");
            }
        }

        /// <summary>
        /// Applies NonSerialized to the event's backing field, so subscribers are not carried along
        /// when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void InnerOnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void OnPropertyChanged(string propertyName)
        {

            // The raise is wrapped in an action, so whether and when PropertyChanged fires is
            // decided by Intercept, not here.
            Action action = () => InnerOnPropertyChanged(propertyName);

            PropertyChangedNotificationInterceptor.Intercept(this, action, propertyName);
        }
    }
}
