/*
 * Holds one report header: an entity id with its linked DirEnt, a year, a quarter, an
 * annual-report flag and the collection of its ReportVersion entries. Setters store a value and
 * call OnPropertyChanged only when it differs from the current one. Notifications reach
 * PropertyChanged only through PropertyChangedNotificationInterceptor.Intercept.
 */
namespace ERespondentN.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class Report : INotifyPropertyChanged
    {
        private int _idReport;
        private int _idEnt;
        /// <summary>
        /// Year and Quarter are short; the setters store any value given without a range check.
        /// </summary>
        private short _year;
        private short _quarter;
        private bool _isYearReport;
        private DirEnt _dirEnt;
        private ICollection<ReportVersion> _reportVersions;

        public Report()
        {
            // The field already defaults to false, so this setter finds no change and raises
            // nothing.
            this.IsYearReport = false;
            // This assignment does notify, because the field goes from null to a new empty
            // HashSet.
            this.ReportVersions = new HashSet<ReportVersion>();
        }

    
        public int IdReport
        {
            get { return _idReport; }
            set
            {
                if (_idReport != value)
                {
                    _idReport = value;
                    OnPropertyChanged("IdReport");
                }
            }
        }
    
        public int IdEnt
        {
            get { return _idEnt; }
            set
            {
                // IdEnt and DirEnt are set separately; changing one does not update the other.
                if (_idEnt != value)
                {
                    _idEnt = value;
                    OnPropertyChanged("IdEnt");
                }
            }
        }
    
        public short Year
        {
            get { return _year; }
            set
            {
                if (_year != value)
                {
                    _year = value;
                    OnPropertyChanged("Year");
                }
            }
        }
    
        public short Quarter
        {
            get { return _quarter; }
            set
            {
                if (_quarter != value)
                {
                    _quarter = value;
                    OnPropertyChanged("Quarter");
                }
            }
        }
    
        public bool IsYearReport
        {
            get { return _isYearReport; }
            set
            {
                if (_isYearReport != value)
                {
                    _isYearReport = value;
                    OnPropertyChanged("IsYearReport");
                }
            }
        }
    
        public virtual DirEnt DirEnt
        {
            get { return _dirEnt; }
            set
            {
                // Uses object.Equals, so the outcome depends on whether DirEnt overrides Equals;
                // without an override, only a different instance counts as a change.
                if (!Equals(_dirEnt, value))
                {
                    _dirEnt = value;
                    OnPropertyChanged("DirEnt");
                }
            }
        }
    
        public virtual ICollection<ReportVersion> ReportVersions
        {
            get { return _reportVersions; }
            set
            {
                // Item changes inside the set do not go through this setter and raise nothing
                // here.
                if (!Equals(_reportVersions, value))
                {
                    _reportVersions = value;
                    OnPropertyChanged("ReportVersions");
                }
            }
        }

        #region INotifyPropertyChanged

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler ev = PropertyChanged;
    
            if (ev != null)
            {
                // The name passed in becomes PropertyName on the event args, which listeners use
                // to tell which property changed.
                ev(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }
        
        #endregion
    }
}
