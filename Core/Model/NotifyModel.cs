/*
 * Base for the models. Set assigns a field and raises PropertyChanged only on a real change, and
 * WPF's IDataErrorInfo queries reach each model's Validate through the indexer.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Core.Model
{
    /// <summary>
    /// Property notification, and validation through IDataErrorInfo: a binding asks Validate for a
    /// column, and the model's Validate sets HasError.
    /// </summary>
    public class NotifyModel : INotifyPropertyChanged, IDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;

        bool _hasError;

        [JsonIgnore]
        public virtual bool HasError
        {
            get => _hasError;
            set
            {
                if (_hasError == value) return;
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        public virtual string Validate(string columnName) => string.Empty;

        /// <summary>
        /// Always empty, so only the per-property errors from the indexer are reported.
        /// </summary>
        [JsonIgnore]
        public string Error => string.Empty;

        public string this[string columnName] => Validate(columnName);

        public void OnPropertyChanged(string propertyName) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        public void RaiseChanged(string propertyName) => OnPropertyChanged(propertyName);

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals compares strings by value and other classes by reference unless they
            // override it. The bool result lets setters such as 显示内容's skip validation when
            // nothing changed.
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
