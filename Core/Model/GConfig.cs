using System.Collections.ObjectModel;
using Core.UI.Nav;
using Core.UI.Pdf;

namespace Core.Model
{
    public class GConfig : NotifyModel
    {
        public ObservableCollection<ItemMenu> Menus { get; } = new ObservableCollection<ItemMenu>();

        /// <summary>The program's id at the platform, from the region's settings.</summary>
        public string AppId => RegionCofigLocator.Get("AppId", "");

        /// <summary>Clears Loaded and IsSelected through the whole menu tree.</summary>
        public void resetMenus(ObservableCollection<ItemMenu> menus)
        {
            foreach (var menu in menus)
            {
                menu.Loaded = false;
                menu.IsSelected = false;
                if (menu.HasItems) resetMenus(menu.Items);
            }
        }
    }
}
