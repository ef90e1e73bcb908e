/*
 * Holds one product record: a code, a name, three boolean category flags, a unit id, an optional
 * validity window, a linked DirUnit and a collection of Sections. It reports real changes to its
 * properties through INotifyPropertyChanged. Each setter compares the incoming value with its
 * backing field. Only when they differ does it store the value and call OnPropertyChanged with the
 * property's name. OnPropertyChanged hands a callback to
 * PropertyChangedNotificationInterceptor.Intercept, so the event fires only if that callback is
 * run.
 */
namespace ERespondentN.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class DirProduct : INotifyPropertyChanged
    {
        private int _idProduct;
        private string _codeProduct;
        private string _nameProduct;
        private bool _isFuel;
        private bool _isHeat;
        private bool _isElectro;
        private int _idUnit;
        /// <summary>
        /// Null means no start date; the lifted != treats two nulls as equal and null versus a date
        /// as a change.
        /// </summary>
        private Nullable<System.DateTime> _dateStart;
        private Nullable<System.DateTime> _dateEnd;
        /// <summary>
        /// Kept apart from _idUnit; neither setter updates the other, so the id and the linked
        /// DirUnit can disagree until both are assigned.
        /// </summary>
        private DirUnit _dirUnit;
        private ICollection<Sections> _section1Fuels;

        public DirProduct()
        {
            // Goes through the property, so construction already calls
            // OnPropertyChanged("Section1Fuels") because the old value is null; no handler can be
            // attached yet.
            this.Section1Fuels = new HashSet<Sections>();
        }

    
        public int IdProduct
        {
            get { return _idProduct; }
            set
            {
                if (_idProduct != value)
                {
                    _idProduct = value;
                    // The literal must match the property name exactly; listeners filtering by
                    // name would miss the change after a rename that leaves it behind.
                    OnPropertyChanged("IdProduct");
                }
            }
        }
    
        public string CodeProduct
        {
            get { return _codeProduct; }
            set
            {
                // Ordinal comparison is case-sensitive and culture-independent, so changing "ab"
                // to "AB" notifies while assigning the same text again does not.
                if (!string.Equals(_codeProduct, value, StringComparison.Ordinal))
                {
                    _codeProduct = value;
                    OnPropertyChanged("CodeProduct");
                }
            }
        }
    
        public string NameProduct
        {
            get { return _nameProduct; }
            set
            {
                if (!string.Equals(_nameProduct, value, StringComparison.Ordinal))
                {
                    _nameProduct = value;
                    OnPropertyChanged("NameProduct");
                }
            }
        }
    
        public bool IsFuel
        {
            get { return _isFuel; }
            set
            {
                if (_isFuel != value)
                {
                    _isFuel = value;
                    OnPropertyChanged("IsFuel");
                }
            }
        }
    
        public bool IsHeat
        {
            get { return _isHeat; }
            set
            {
                if (_isHeat != value)
                {
                    _isHeat = value;
                    OnPropertyChanged("IsHeat");
                }
            }
        }
    
        public bool IsElectro
        {
            get { return _isElectro; }
            set
            {
                if (_isElectro != value)
                {
                    _isElectro = value;
                    OnPropertyChanged("IsElectro");
                }
            }
        }
    
        public int IdUnit
        {
            get { return _idUnit; }
            set
            {
                if (_idUnit != value)
                {
                    _idUnit = value;
                    OnPropertyChanged("IdUnit");
                }
            }
        }
    
        public Nullable<System.DateTime> DateStart
        {
            get { return _dateStart; }
            set
            {
                if (_dateStart != value)
                {
                    _dateStart = value;
                    OnPropertyChanged("DateStart");
                }
            }
        }
    
        public Nullable<System.DateTime> DateEnd
        {
            get { return _dateEnd; }
            set
            {
                if (_dateEnd != value)
                {
                    _dateEnd = value;
                    OnPropertyChanged("DateEnd");
                }
            }
        }
    
        public virtual DirUnit DirUnit
        {
            get { return _dirUnit; }
            set
            {
                // DirUnit does not override Equals, so this compares references: a different
                // instance with identical data still counts as a change.
                if (!Equals(_dirUnit, value))
                {
                    _dirUnit = value;
                    OnPropertyChanged("DirUnit");
                }
            }
        }
    
        public virtual ICollection<Sections> Section1Fuels
        {
            get { return _section1Fuels; }
            set
            {
                // Only replacing the collection notifies; adding or removing items in the existing
                // HashSet never passes through this setter.
                if (!Equals(_section1Fuels, value))
                {
                    _section1Fuels = value;
                    OnPropertyChanged("Section1Fuels");
                }
            }
        }


        #region INotifyPropertyChanged

        /// <summary>
        /// The field: target puts NonSerialized on the event's compiler-generated delegate field,
        /// so subscribers are left out when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    
        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            // Copying to a local means a handler removed on another thread after the null check
            // cannot cause a null invocation.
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
