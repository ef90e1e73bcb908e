/*
 * Holds one unit record with a code, a name and a collection of DirProduct entries. It raises
 * PropertyChanged through the same compare-then-notify setters and the same interceptor hand-off
 * as DirProduct.
 */
namespace ERespondentN.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class DirUnit : INotifyPropertyChanged
    {
        private int _idUnit;
        private string _codeUnit;
        private string _nameUnit;
        private ICollection<DirProduct> _dirProducts;

        public DirUnit()
        {
            // Because _dirProducts starts null, this assignment counts as a change and calls
            // OnPropertyChanged("DirProducts") during construction.
            this.DirProducts = new HashSet<DirProduct>();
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
    
        public string CodeUnit
        {
            get { return _codeUnit; }
            set
            {
                // Ordinal comparison: values that differ only in letter case are still a change.
                if (!string.Equals(_codeUnit, value, StringComparison.Ordinal))
                {
                    _codeUnit = value;
                    OnPropertyChanged("CodeUnit");
                }
            }
        }
    
        public string NameUnit
        {
            get { return _nameUnit; }
            set
            {
                if (!string.Equals(_nameUnit, value, StringComparison.Ordinal))
                {
                    _nameUnit = value;
                    OnPropertyChanged("NameUnit");
                }
            }
        }

        /// <summary>
        /// Adding a product to this collection does not set that product's DirUnit or IdUnit; each
        /// side is assigned on its own.
        /// </summary>
        public virtual ICollection<DirProduct> DirProducts
        {
            get { return _dirProducts; }
            set
            {
                if (!Equals(_dirProducts, value))
                {
                    _dirProducts = value;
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
                // Handlers run synchronously on the calling thread, with this instance as sender.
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
