namespace ERespondentN.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Report header for one enterprise and period. Quarter and IsYearReport are stored
    /// independently; nothing here ties one to the other or checks their ranges.
    /// </summary>
    public class Report : INotifyPropertyChanged
    {
        private int dd;
        private int de;
        private short df;
        private short dg;
        private bool dh;
        private DirEnt di;
        private ICollection<ReportVersion> dj;

        public Report()
        {
            // Assigned through the property, but false is already the field default, so this
            // raises no notification.
            this.IsYearReport = false;
            // Versions start as an empty set so new versions can be added straight away.
            this.ReportVersions = new HashSet<ReportVersion>();
        }

    
        public int IdReport
        {
            get { return dd; }
            set
            {
                if (dd != value)
                {
                    dd = value;
                    OnPropertyChanged("IdReport");
                }
            }
        }
    
        public int IdEnt
        {
            get { return de; }
            set
            {
                if (de != value)
                {
                    de = value;
                    OnPropertyChanged("IdEnt");
                }
            }
        }
    
        /// <summary>
        /// Stored as short, so the value range is limited to that of a 16-bit signed integer.
        /// </summary>
        public short Year
        {
            get { return df; }
            set
            {
                if (df != value)
                {
                    df = value;
                    OnPropertyChanged("Year");
                }
            }
        }
    
        public short Quarter
        {
            get { return dg; }
            set
            {
                if (dg != value)
                {
                    dg = value;
                    OnPropertyChanged("Quarter");
                }
            }
        }
    
        public bool IsYearReport
        {
            get { return dh; }
            set
            {
                if (dh != value)
                {
                    dh = value;
                    OnPropertyChanged("IsYearReport");
                }
            }
        }
    
        public virtual DirEnt DirEnt
        {
            get { return di; }
            set
            {
                // Compared by identity unless DirEnt overrides Equals; a reloaded copy of the same
                // enterprise still notifies.
                if (!Equals(di, value))
                {
                    di = value;
                    OnPropertyChanged("DirEnt");
                }
            }
        }
    
        public virtual ICollection<ReportVersion> ReportVersions
        {
            get { return dj; }
            set
            {
                if (!Equals(dj, value))
                {
                    dj = value;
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
