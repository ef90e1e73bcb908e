/*
 * Change-tracking entity for one processing result of a report version, holding when it was
 * processed, whether it succeeded and any details text. Setters follow the same
 * compare-then-notify pattern as Sections. Notifications go through
 * PropertyChangedNotificationInterceptor and are suppressed while Helper.IsSaving is set.
 */
using System;
using System.ComponentModel;

namespace ERespondentN.Data
{
    #region Tickets

    public class Ticket : INotifyPropertyChanged
    {
        #region Primitive Properties
    
        public int IdTicket
        {
            get { return _idTicket; }
            set
            {
                if (_idTicket != value)
                {
                    _idTicket = value;
                    OnPropertyChanged("IdTicket");
                }
            }
        }
        private int _idTicket;
    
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
        private int _idReportVersion;
    
        public System.DateTime DateProcessing
        {
            get { return _dateProcessing; }
            set
            {
                // DateTime equality compares ticks only, so the same instant with a different Kind
                // raises no event.
                if (_dateProcessing != value)
                {
                    _dateProcessing = value;
                    OnPropertyChanged("DateProcessing");
                }
            }
        }
        private System.DateTime _dateProcessing;
    
        public bool IsSuccess
        {
            get { return _isSuccess; }
            set
            {
                // Only a real flip between true and false notifies.
                if (_isSuccess != value)
                {
                    _isSuccess = value;
                    OnPropertyChanged("IsSuccess");
                }
            }
        }
        private bool _isSuccess;
    
        public string Details
        {
            get { return _details; }
            set
            {
                // This is a content comparison. Null and an empty string count as different
                // values.
                if (_details != value)
                {
                    _details = value;
                    OnPropertyChanged("Details");
                }
            }
        }
        private string _details;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// EF can override this virtual property in a proxy. Assigning a ReportVersion here does
        /// not change IdReportVersion in this class.
        /// </summary>
        public virtual ReportVersion ReportVersion
        {
            get { return _reportVersion; }
            set
            {
                // The static Equals is null-safe on both sides and uses reference equality unless
                // ReportVersion overrides Equals.
                if (!Equals(_reportVersion, value))
                {
                    _reportVersion = value;
                    OnPropertyChanged("ReportVersion");
                }
            }
        }
        private ReportVersion _reportVersion;

        #endregion
    
        #region ChangeTracking
    
        #region INotifyPropertyChanged Members
    
        /// <summary>
        /// Only the compiler-generated field behind the event is excluded from serialization. The
        /// handlers are not persisted with the ticket.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
        #endregion
    
        #region InnerOnPropertyChanged
    
        public virtual void InnerOnPropertyChanged(String propertyName)
        {
            // The local copy guards against the last handler being removed between the check and
            // the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    
        #endregion
    
        #region OnPropertyChanged
    
        /// <summary>
        /// Setters call this instead of InnerOnPropertyChanged, so notifications stay silent during
        /// a save.
        /// </summary>
        public virtual void OnPropertyChanged(String propertyName)
        {
            // Deferring the raise in a closure lets the interceptor drop it without the entity
            // checking Helper.IsSaving itself.
            Action onPropertyChanged = () => { InnerOnPropertyChanged(propertyName); };
            PropertyChangedNotificationInterceptor.Intercept(
                this,
                onPropertyChanged, propertyName);
        }
    
        #endregion
    
        #endregion
    
    }

    #endregion
}
