/*
 * Holds one version of a report: its parent Report and id, creation and edit timestamps,
 * verification and approval flags, and an optional approval date. It also holds contact comment
 * fields, a read-only flag, and collections of Tickets and Sections. Each setter stores a value
 * and notifies only on a real change. Strings use ordinal comparison, nullable dates the lifted
 * !=, and DateTime values and references object.Equals. Notifications are routed through
 * PropertyChangedNotificationInterceptor.Intercept, which receives the callback that runs
 * InnerOnPropertyChanged.
 */
namespace ERespondentN.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class ReportVersion : INotifyPropertyChanged
    {
        private int _idReportVersion;
        private int _idReport;
        /// <summary>
        /// Non-nullable, so until assigned both timestamps hold default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        private System.DateTime _dateCreation;
        private System.DateTime _dateEdit;
        private bool _isVerified;
        private bool _isApproved;
        private Nullable<System.DateTime> _dateApproval;
        private string _commentFIO;
        private string _commentPhoneNumber;
        private string _commentEmail;
        private bool _isReadonly;
        private Report _report;
        private ICollection<Ticket> _tickets;
        private ICollection<Sections> _sections;

        public ReportVersion()
        {
            // Both collections start null, so each assignment here raises its own notification,
            // Tickets first, then Sections.
            this.Tickets = new HashSet<Ticket>();
            this.Sections = new HashSet<Sections>();
        }

    
        public int IdReportVersion
        {
            get { return _idReportVersion; }
            set
            {
                if (_idReportVersion != value)
                {
                    _idReportVersion = value;
                    OnPropertyChanged("IdReportVersion");
                }
            }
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
    
        public System.DateTime DateCreation
        {
            get { return _dateCreation; }
            set
            {
                // object.Equals boxes both DateTime values and compares their ticks, ignoring
                // Kind: the same ticks as Utc and as Local count as equal and raise nothing.
                if (!Equals(_dateCreation, value))
                {
                    _dateCreation = value;
                    OnPropertyChanged("DateCreation");
                }
            }
        }
    
        public System.DateTime DateEdit
        {
            get { return _dateEdit; }
            set
            {
                if (!Equals(_dateEdit, value))
                {
                    _dateEdit = value;
                    OnPropertyChanged("DateEdit");
                }
            }
        }
    
        public bool IsVerified
        {
            get { return _isVerified; }
            set
            {
                if (_isVerified != value)
                {
                    _isVerified = value;
                    OnPropertyChanged("IsVerified");
                }
            }
        }
    
        public bool IsApproved
        {
            get { return _isApproved; }
            set
            {
                if (_isApproved != value)
                {
                    _isApproved = value;
                    OnPropertyChanged("IsApproved");
                }
            }
        }
    
        public Nullable<System.DateTime> DateApproval
        {
            get { return _dateApproval; }
            set
            {
                // Null means no approval date; this setter does not tie it to IsApproved, so
                // either can be set without the other.
                if (_dateApproval != value)
                {
                    _dateApproval = value;
                    OnPropertyChanged("DateApproval");
                }
            }
        }
    
        public string CommentFIO
        {
            get { return _commentFIO; }
            set
            {
                // Ordinal comparison treats null and an empty string as different, so switching
                // between them notifies.
                if (!string.Equals(_commentFIO, value, StringComparison.Ordinal))
                {
                    _commentFIO = value;
                    OnPropertyChanged("CommentFIO");
                }
            }
        }
    
        public string CommentPhoneNumber
        {
            get { return _commentPhoneNumber; }
            set
            {
                if (!string.Equals(_commentPhoneNumber, value, StringComparison.Ordinal))
                {
                    _commentPhoneNumber = value;
                    OnPropertyChanged("CommentPhoneNumber");
                }
            }
        }
    
        public string CommentEmail
        {
            get { return _commentEmail; }
            set
            {
                if (!string.Equals(_commentEmail, value, StringComparison.Ordinal))
                {
                    _commentEmail = value;
                    OnPropertyChanged("CommentEmail");
                }
            }
        }
    
        public bool IsReadonly
        {
            get { return _isReadonly; }
            set
            {
                // The flag is only stored and announced here; nothing in this class checks it
                // before other setters run.
                if (_isReadonly != value)
                {
                    _isReadonly = value;
                    OnPropertyChanged("IsReadonly");
                }
            }
        }

        public virtual Report Report
        {
            get { return _report; }
            set
            {
                // Report does not override Equals, so this compares references; assigning a Report
                // also leaves IdReport unchanged.
                if (!Equals(_report, value))
                {
                    _report = value;
                    OnPropertyChanged("Report");
                }
            }
        }
    
        public virtual ICollection<Ticket> Tickets
        {
            get { return _tickets; }
            set
            {
                // Replacing the collection notifies; adding a Ticket to the existing one does not.
                if (!Equals(_tickets, value))
                {
                    _tickets = value;
                    OnPropertyChanged("Tickets");
                }
            }
        }
    
        public virtual ICollection<Sections> Sections
        {
            get { return _sections; }
            set
            {
                if (!Equals(_sections, value))
                {
                    _sections = value;
                    OnPropertyChanged("Sections");
                }
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Marks the event's backing field so subscribers are kept out of serialized output.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            // The local copy guards against the handler list becoming null between the check and
            // the call.
            System.ComponentModel.PropertyChangedEventHandler ev = PropertyChanged;
    
            if (ev != null)
            {
                ev(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    
        public virtual void OnPropertyChanged(string propertyName)
        {
            // The lambda captures propertyName, so the interceptor receives a ready-to-run raise
            // that it may invoke or skip.
            PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }
        
        #endregion
    }
}
