namespace ERespondentN.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// One version of a report, holding approval state, contact details and its tickets and
    /// sections. Every setter notifies only on a real change.
    /// </summary>
    public class ReportVersion : INotifyPropertyChanged
    {
        private int dl;
        private int dm;
        private System.DateTime dn;
        private System.DateTime dq;
        private bool dr;
        private bool ds;
        private Nullable<System.DateTime> dv;
        private string dw;
        private string dx;
        private string dy;
        private bool dz;
        private Report ea;
        private ICollection<Ticket> eb;
        private ICollection<Sections> ec;

        public ReportVersion()
        {
            // Both collections start empty so a new version can take tickets and sections without
            // null checks.
            this.Tickets = new HashSet<Ticket>();
            this.Sections = new HashSet<Sections>();
        }

    
        public int IdReportVersion
        {
            get { return dl; }
            set
            {
                if (dl != value)
                {
                    dl = value;
                    OnPropertyChanged("IdReportVersion");
                }
            }
        }
    
        public int IdReport
        {
            get { return dm; }
            set
            {
                if (dm != value)
                {
                    dm = value;
                    OnPropertyChanged("IdReport");
                }
            }
        }
    
        public System.DateTime DateCreation
        {
            get { return dn; }
            set
            {
                // DateTime equality compares ticks only, so two values that differ only in Kind
                // count as equal and raise no notification.
                if (!Equals(dn, value))
                {
                    dn = value;
                    OnPropertyChanged("DateCreation");
                }
            }
        }
    
        public System.DateTime DateEdit
        {
            get { return dq; }
            set
            {
                // A change of only a few ticks still counts as an edit and is announced.
                if (!Equals(dq, value))
                {
                    dq = value;
                    OnPropertyChanged("DateEdit");
                }
            }
        }
    
        public bool IsVerified
        {
            get { return dr; }
            set
            {
                if (dr != value)
                {
                    dr = value;
                    OnPropertyChanged("IsVerified");
                }
            }
        }
    
        public bool IsApproved
        {
            get { return ds; }
            set
            {
                if (ds != value)
                {
                    ds = value;
                    OnPropertyChanged("IsApproved");
                }
            }
        }
    
        public Nullable<System.DateTime> DateApproval
        {
            get { return dv; }
            set
            {
                // Null and any date are unequal, so clearing the approval date is announced like
                // setting it.
                if (dv != value)
                {
                    dv = value;
                    OnPropertyChanged("DateApproval");
                }
            }
        }
    
        public string CommentFIO
        {
            get { return dw; }
            set
            {
                // Contact fields use ordinal comparison; a change of case or of surrounding spaces
                // is treated as new input.
                if (!string.Equals(dw, value, StringComparison.Ordinal))
                {
                    dw = value;
                    OnPropertyChanged("CommentFIO");
                }
            }
        }
    
        public string CommentPhoneNumber
        {
            get { return dx; }
            set
            {
                if (!string.Equals(dx, value, StringComparison.Ordinal))
                {
                    dx = value;
                    OnPropertyChanged("CommentPhoneNumber");
                }
            }
        }
    
        public string CommentEmail
        {
            get { return dy; }
            set
            {
                if (!string.Equals(dy, value, StringComparison.Ordinal))
                {
                    dy = value;
                    OnPropertyChanged("CommentEmail");
                }
            }
        }
    
        public bool IsReadonly
        {
            get { return dz; }
            set
            {
                // Only a flag; nothing in this class blocks setters when it is true, so any write
                // protection rests with the code that reads it.
                if (dz != value)
                {
                    dz = value;
                    OnPropertyChanged("IsReadonly");
                }
            }
        }

        public virtual Report Report
        {
            get { return ea; }
            set
            {
                // Identity comparison: assigning another instance of the same report still raises
                // a notification.
                if (!Equals(ea, value))
                {
                    ea = value;
                    OnPropertyChanged("Report");
                }
            }
        }
    
        public virtual ICollection<Ticket> Tickets
        {
            get { return eb; }
            set
            {
                if (!Equals(eb, value))
                {
                    eb = value;
                    OnPropertyChanged("Tickets");
                }
            }
        }
    
        public virtual ICollection<Sections> Sections
        {
            get { return ec; }
            set
            {
                // Only replacing the whole collection raises a notification; changes to its items
                // do not.
                if (!Equals(ec, value))
                {
                    ec = value;
                    OnPropertyChanged("Sections");
                }
            }
        }

        #region INotifyPropertyChanged

        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            // Local copy so a subscriber detaching on another thread cannot cause a null call.
            System.ComponentModel.PropertyChangedEventHandler ev = PropertyChanged;
    
            if (ev != null)
            {
                ev(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Notification is routed through the shared interceptor with the property name and the
            // raise action.
            PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }
        
        #endregion
    }
}
