namespace ERespondentN.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Unit of measure record; products point to it through IdUnit and DirUnit.
    /// </summary>
    public class DirUnit : INotifyPropertyChanged
    {
        private int cx;
        private string cy;
        private string cz;
        private ICollection<DirProduct> da;

        public DirUnit()
        {
            // An empty set rather than null, so a fresh unit can be read or filled with products
            // at once.
            this.DirProducts = new HashSet<DirProduct>();
        }

    
        public int IdUnit
        {
            get { return cx; }
            set
            {
                if (cx != value)
                {
                    cx = value;
                    OnPropertyChanged("IdUnit");
                }
            }
        }
    
        public string CodeUnit
        {
            get { return cy; }
            set
            {
                // Ordinal, case-sensitive comparison: a code that differs only in case is treated
                // as a new value.
                if (!string.Equals(cy, value, StringComparison.Ordinal))
                {
                    cy = value;
                    OnPropertyChanged("CodeUnit");
                }
            }
        }
    
        public string NameUnit
        {
            get { return cz; }
            set
            {
                if (!string.Equals(cz, value, StringComparison.Ordinal))
                {
                    cz = value;
                    OnPropertyChanged("NameUnit");
                }
            }
        }

        public virtual ICollection<DirProduct> DirProducts
        {
            get { return da; }
            set
            {
                // Notifies only when a different collection instance is assigned; adding or
                // removing items inside the set raises nothing from here.
                if (!Equals(da, value))
                {
                    da = value;
                    OnPropertyChanged("DirProducts");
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
            // Same interceptor path as the other records, so notification behaviour is decided in
            // one place for all of them.
            PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }
        
        #endregion
    }
}
