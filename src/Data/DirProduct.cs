namespace ERespondentN.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Product record bound to the screen. Every setter raises PropertyChanged only when the value
    /// really changes, so assigning the same value twice never refreshes bindings.
    /// </summary>
    public class DirProduct : INotifyPropertyChanged
    {
        private int cl;
        private string cm;
        private string cn;
        private bool co;
        private bool cp;
        private bool cq;
        private int cr;
        private Nullable<System.DateTime> cs;
        private Nullable<System.DateTime> ct;
        private DirUnit cu;
        private ICollection<Sections> cv;

        public DirProduct()
        {
            // Starts with an empty set so callers can add sections without a null check; replacing
            // the whole collection later goes through the setter and raises a notification.
            this.Section1Fuels = new HashSet<Sections>();
        }

    
        public int IdProduct
        {
            get { return cl; }
            set
            {
                if (cl != value)
                {
                    cl = value;
                    OnPropertyChanged("IdProduct");
                }
            }
        }
    
        public string CodeProduct
        {
            get { return cm; }
            set
            {
                // Ordinal comparison means a change in letter case alone counts as a change and is
                // announced.
                if (!string.Equals(cm, value, StringComparison.Ordinal))
                {
                    cm = value;
                    OnPropertyChanged("CodeProduct");
                }
            }
        }
    
        public string NameProduct
        {
            get { return cn; }
            set
            {
                if (!string.Equals(cn, value, StringComparison.Ordinal))
                {
                    cn = value;
                    OnPropertyChanged("NameProduct");
                }
            }
        }
    
        public bool IsFuel
        {
            get { return co; }
            set
            {
                if (co != value)
                {
                    co = value;
                    OnPropertyChanged("IsFuel");
                }
            }
        }
    
        public bool IsHeat
        {
            get { return cp; }
            set
            {
                if (cp != value)
                {
                    cp = value;
                    OnPropertyChanged("IsHeat");
                }
            }
        }
    
        public bool IsElectro
        {
            get { return cq; }
            set
            {
                if (cq != value)
                {
                    cq = value;
                    OnPropertyChanged("IsElectro");
                }
            }
        }
    
        public int IdUnit
        {
            get { return cr; }
            set
            {
                if (cr != value)
                {
                    cr = value;
                    OnPropertyChanged("IdUnit");
                }
            }
        }
    
        public Nullable<System.DateTime> DateStart
        {
            get { return cs; }
            set
            {
                // Nullable comparison treats null and a date as different, so clearing or setting
                // a date is always announced; two nulls are equal and stay silent.
                if (cs != value)
                {
                    cs = value;
                    OnPropertyChanged("DateStart");
                }
            }
        }
    
        public Nullable<System.DateTime> DateEnd
        {
            get { return ct; }
            set
            {
                if (ct != value)
                {
                    ct = value;
                    OnPropertyChanged("DateEnd");
                }
            }
        }
    
        public virtual DirUnit DirUnit
        {
            get { return cu; }
            set
            {
                // Equals on a reference type without an override compares identity, so a different
                // DirUnit instance with the same data still raises a notification.
                if (!Equals(cu, value))
                {
                    cu = value;
                    OnPropertyChanged("DirUnit");
                }
            }
        }
    
        public virtual ICollection<Sections> Section1Fuels
        {
            get { return cv; }
            set
            {
                if (!Equals(cv, value))
                {
                    cv = value;
                    OnPropertyChanged("Section1Fuels");
                }
            }
        }


        #region INotifyPropertyChanged

        /// <summary>
        /// Keeps subscribers out of binary serialization, so a deserialized record starts with no
        /// listeners.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first avoids a race where the last subscriber
            // detaches between the null check and the call.
            System.ComponentModel.PropertyChangedEventHandler ev = PropertyChanged;
    
            if (ev != null)
            {
                ev(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Every notification goes through the interceptor, which receives the raise action and
            // the property name and decides when that action runs.
            PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }
        
        #endregion
    }
}
