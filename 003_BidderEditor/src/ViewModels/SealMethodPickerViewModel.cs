/*
 * Builds a picker list with one entry for each sign browser in SignBrowerLocator.SignBrowsers, so
 * a dialog can enable its confirm button only once something is chosen. Each item raises
 * PropertyChanged only when a value actually changes. The picker listens to every item's
 * IsSelected and recomputes CanConfirm, and the confirm command's can-execute delegate reads that
 * flag. Confirming writes the chosen key to SignBrowerLocator.CurrentSignBrowser and then raises
 * RequestClose with true and that key.
 */
using Core.UI.Pdf;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace BidderEditor.ViewModels
{
    /// <summary>
    /// One selectable signing option, filled from a sign browser's key, name and icon. The picker
    /// watches IsSelected on each instance.
    /// </summary>
    public class SealMethodItem : INotifyPropertyChanged
    {
        private string _key;

        public string Key
        {
            get => _key;
            set
            {
                if (string.Equals(_key, value, StringComparison.Ordinal)) return;
                _key = value;
                OnPropertyChanged(nameof(Key));
            }
        }

        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private string _icon;

        public string Icon
        {
            get => _icon;
            set
            {
                if (string.Equals(_icon, value, StringComparison.Ordinal)) return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }


        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }

    public class SealMethodPickerViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<SealMethodItem> Options { get; } = new ObservableCollection<SealMethodItem>();

        private bool _canConfirm;

        public bool CanConfirm
        {
            get => _canConfirm;
            set
            {
                if (_canConfirm == value) return;
                _canConfirm = value;
                OnPropertyChanged(nameof(CanConfirm));
            }
        }

        public ICommand ConfirmCommand { get; }

        public event Action<bool, string> RequestClose;

        public SealMethodPickerViewModel()
        {
            foreach (var item in SignBrowerLocator.SignBrowsers)
            {
                Options.Add(new SealMethodItem()
                {
                    Key = item.GetKey(),
                    Title = item.GetName(),
                    Icon = item.GetIcon()
                });
            }

            // Handlers are attached only to the items present at this point. An item added to
            // Options later would not update CanConfirm.
            foreach (var o in Options)
                o.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(SealMethodItem.IsSelected))
                        CanConfirm = HasSelection();
                };

            // New items start with IsSelected false, so CanConfirm starts as false and confirming
            // is disabled until an item is selected.
            CanConfirm = HasSelection();

            // The can-execute delegate reads the cached CanConfirm flag instead of scanning
            // Options each time.
            ConfirmCommand = new Core.Command.RelayCommand(_ => { Confirm(); }, () => CanConfirm);
        }

        private bool HasSelection()
        {
            foreach (var o in Options)
                if (o.IsSelected) return true;
            return false;
        }

        /// <summary>
        /// When several items are selected, the first one in Options order wins. For example, if
        /// both A and B are selected, A's key is used.
        /// </summary>
        private void Confirm()
        {
            string key = null;
            foreach (var o in Options)
                if (o.IsSelected)
                {
                    key = o.Key;
                    break;
                }

            // The global choice is stored before RequestClose fires, so a listener that closes the
            // dialog already sees the new value.
            SignBrowerLocator.CurrentSignBrowser = key;

            // key is null only when no item is selected.
            RequestClose?.Invoke(true, key);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
