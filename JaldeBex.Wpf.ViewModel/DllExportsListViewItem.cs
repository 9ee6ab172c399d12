/*
 * Wraps one DllExportedSymbol as a list row with two independent flags, Enabled and Selected. Each
 * flag raises PropertyChanged only when its value actually changes. Toggling Enabled also fires a
 * separate EnabledChanged event, so an owner can react to it without filtering property names.
 */
using System;
using System.ComponentModel;
using JaldeBex.DllImport;

namespace JaldeBex.Wpf.ViewModel
{
    public class DllExportsListViewItem : INotifyPropertyChanged
    {
        private bool _enabled;
        private bool _selected;
        private DllExportedSymbol _symbol;

        public event EventHandler EnabledChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Selected starts false. The symbol is kept as given and cannot be replaced later.
        /// </summary>
        public DllExportsListViewItem(DllExportedSymbol symbol, bool enabled)
        {
            this._enabled = enabled;
            this._symbol = symbol;
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    OnEnabledChanged();
                }
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnSelectedChanged();
                }
            }
        }

        public DllExportedSymbol Symbol
        {
            get { return _symbol; }
        }

        /// <summary>
        /// Reads through to the symbol on each access, so a null symbol throws here rather than in
        /// the constructor.
        /// </summary>
        public string FunctionName
        {
            get { return _symbol.FunctionName; }
        }

        /// <summary>
        /// EnabledChanged is raised before PropertyChanged("Enabled"). Both handlers see the new
        /// value already stored. Subclasses may override to add behaviour.
        /// </summary>
        protected virtual void OnEnabledChanged()
        {
            if (EnabledChanged != null)
            {
                EnabledChanged(this, new EventArgs());
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Enabled"));
            }
        }

        /// <summary>
        /// Selected only raises PropertyChanged and has no dedicated event of its own.
        /// </summary>
        protected virtual void OnSelectedChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
            }
        }
    }
}
