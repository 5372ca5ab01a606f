using System;
using System.Collections.ObjectModel;
using Core.Model;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Regions;

namespace Core.UI.Nav
{
    /// <summary>
    /// A step menu: selecting it navigates ContentRegion to Path; once its view was shown it is
    /// Loaded (recorded in GEditorModel.NavLoaded) and shows its error mark.
    /// </summary>
    public class ItemMenu : NotifyModel
    {
        readonly IContainerProvider _containerProvider;
        readonly Func<bool> _hasError;
        string _name, _alias;
        bool _visible = true, _loaded, _isSelected;

        public ItemMenu(IContainerProvider containerProvider, string name, string path = null, Func<bool> hasError = null)
            : this(containerProvider, name, path, null, hasError)
        {
        }

        public ItemMenu(IContainerProvider containerProvider, string name, string path, string query, Func<bool> hasError)
        {
            _containerProvider = containerProvider;
            _name = name;
            Path = path;
            Query = query;
            _hasError = hasError;
            Items.CollectionChanged += (s, e) => OnPropertyChanged(nameof(HasItems));
        }

        public string Name { get => _name; set => Set(ref _name, value); }
        public string Alias { get => _alias; set => Set(ref _alias, value); }
        public string Path { get; }
        public string Query { get; }
        public ObservableCollection<ItemMenu> Items { get; } = new ObservableCollection<ItemMenu>();

        /// <summary>The collection this menu stands in.</summary>
        public ObservableCollection<ItemMenu> Menus { get; set; }

        public bool HasItems => Items.Count > 0;
        public bool Visible { get => _visible; set => Set(ref _visible, value); }

        public bool Loaded
        {
            get => _loaded;
            set
            {
                if (!Set(ref _loaded, value)) return;
                if (value && !string.IsNullOrEmpty(Path))
                    _containerProvider.Resolve<GEditorModel>().NavLoaded[Path] = new NavLoaded { Loaded = true };
                RefreshError();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (!Set(ref _isSelected, value)) return;
                RefreshError();
                if (!value || string.IsNullOrEmpty(Path)) return;
                var source = string.IsNullOrEmpty(Query) ? Path : Path + "?" + Query;
                _containerProvider.Resolve<IRegionManager>().RequestNavigate("ContentRegion", source);
                Loaded = true;
            }
        }

        [JsonIgnore]
        public override bool HasError
        {
            get => Loaded && _hasError != null && _hasError();
            set { }
        }

        public void RefreshError() => OnPropertyChanged(nameof(HasError));
    }
}
