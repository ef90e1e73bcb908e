/*
 * Change-tracking entity for one section row of a report version, holding the product, OKED code,
 * quota and actual figures, a comment and a sort position. Each setter compares the new value with
 * the stored one and calls OnPropertyChanged only when it differs. OnPropertyChanged wraps the
 * raise of PropertyChanged in a closure and passes it to PropertyChangedNotificationInterceptor,
 * which drops it while Helper.IsSaving is set. The navigation properties link the row to its
 * ReportVersion and DirProduct and notify in the same way.
 */
using System;
using System.ComponentModel;

namespace ERespondentN.Data
{
    #region Sections

    public class Sections : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigning through the setter calls OnPropertyChanged, but no handler can be attached yet
        /// inside the constructor, so no event reaches anyone.
        /// </summary>
        public Sections()
        {
            // New sections start as Helper.Section1Fuel until a caller changes SectionNumber.
            SectionNumber = Helper.Section1Fuel;
        }

        #region Primitive Properties
    
        public int IdSection
        {
            get { return _idSection; }
            set
            {
                // The guard stops repeated assignment of the same value from raising an event. It
                // also keeps EF materialization of unchanged values silent.
                if (_idSection != value)
                {
                    _idSection = value;
                    OnPropertyChanged("IdSection");
                }
            }
        }
        private int _idSection;
    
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
    
        public int IdProduct
        {
            get { return _idProduct; }
            set
            {
                if (_idProduct != value)
                {
                    _idProduct = value;
                    OnPropertyChanged("IdProduct");
                }
            }
        }
        private int _idProduct;
    
        public string Oked
        {
            get { return _oked; }
            set
            {
                // String != compares by content, so "abc" replacing "abc" is ignored. Null
                // replacing "" counts as a change and raises an event.
                if (_oked != value)
                {
                    _oked = value;
                    OnPropertyChanged("Oked");
                }
            }
        }
        private string _oked;
    
        public int SectionNumber
        {
            get { return _sectionNumber; }
            set
            {
                if (_sectionNumber != value)
                {
                    _sectionNumber = value;
                    OnPropertyChanged("SectionNumber");
                }
            }
        }
        private int _sectionNumber;
    
        public decimal Produced
        {
            get { return _produced; }
            set
            {
                // Decimal equality ignores trailing zeros, so 1.0m replacing 1.00m raises no
                // event.
                if (_produced != value)
                {
                    _produced = value;
                    OnPropertyChanged("Produced");
                }
            }
        }
        private decimal _produced;
    
        public decimal ConsumedQuota
        {
            get { return _consumedQuota; }
            set
            {
                if (_consumedQuota != value)
                {
                    _consumedQuota = value;
                    OnPropertyChanged("ConsumedQuota");
                }
            }
        }
        private decimal _consumedQuota;
    
        public decimal ConsumedFact
        {
            get { return _consumedFact; }
            set
            {
                if (_consumedFact != value)
                {
                    _consumedFact = value;
                    OnPropertyChanged("ConsumedFact");
                }
            }
        }
        private decimal _consumedFact;
    
        public decimal ConsumedTotalQuota
        {
            get { return _consumedTotalQuota; }
            set
            {
                if (_consumedTotalQuota != value)
                {
                    _consumedTotalQuota = value;
                    OnPropertyChanged("ConsumedTotalQuota");
                }
            }
        }
        private decimal _consumedTotalQuota;
    
        public decimal ConsumedTotalFact
        {
            get { return _consumedTotalFact; }
            set
            {
                if (_consumedTotalFact != value)
                {
                    _consumedTotalFact = value;
                    OnPropertyChanged("ConsumedTotalFact");
                }
            }
        }
        private decimal _consumedTotalFact;
    
        public string Comment
        {
            get { return _comment; }
            set
            {
                if (_comment != value)
                {
                    _comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }
        private string _comment;
    
        public Nullable<int> SortIndex
        {
            get { return _sortIndex; }
            set
            {
                // The lifted comparison treats null and 0 as different, so clearing a SortIndex of
                // 0 to null notifies. Null replacing null does not.
                if (_sortIndex != value)
                {
                    _sortIndex = value;
                    OnPropertyChanged("SortIndex");
                }
            }
        }
        private Nullable<int> _sortIndex;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// Virtual lets EF override the navigation properties in a generated proxy, for example for
        /// lazy loading.
        /// </summary>
        public virtual ReportVersion ReportVersion
        {
            get { return _reportVersion; }
            set
            {
                // The static object.Equals handles null on either side. It compares by reference
                // unless ReportVersion overrides Equals, so a different instance with equal data
                // still notifies.
                if (!Equals(_reportVersion, value))
                {
                    _reportVersion = value;
                    OnPropertyChanged("ReportVersion");
                }
            }
        }
        private ReportVersion _reportVersion;
    
        public virtual DirProduct DirProduct
        {
            get { return _dirProduct; }
            set
            {
                if (!Equals(_dirProduct, value))
                {
                    _dirProduct = value;
                    OnPropertyChanged("DirProduct");
                }
            }
        }
        private DirProduct _dirProduct;

        #endregion
    
        #region ChangeTracking
    
        #region INotifyPropertyChanged Members
    
        /// <summary>
        /// The attribute targets the event's backing field, so subscribers are not serialized along
        /// with the entity.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
        #endregion
    
        #region InnerOnPropertyChanged
    
        /// <summary>
        /// This raises the event directly and bypasses the saving check. Callers that want the
        /// check go through OnPropertyChanged.
        /// </summary>
        public virtual void InnerOnPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    
        #endregion
    
        #region OnPropertyChanged
    
        /// <summary>
        /// Each setter ends up here. The interceptor decides whether the deferred raise below runs.
        /// </summary>
        public virtual void OnPropertyChanged(String propertyName)
        {
            // The closure captures propertyName, so the interceptor can run the raise later or not
            // at all without being told what changed.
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
