/*
 * Holds the side menu's entries: one for the notification list and one for settings, each with its
 * title from Resource, its icon file and the page type to open. The collection is created once per
 * view model and, having only a getter, is never replaced.
 */
using System.Collections.ObjectModel;
using Norrozo.Norvevia.Messenger.Resources;
using Norrozo.Norvevia.Messenger.Views;

namespace Norrozo.Norvevia.Messenger.ViewModel
{
    /// <summary>
    /// The entries of the side menu.
    /// </summary>
    public class MasterDetailPageViewMasterViewModel : ViewModelBase
    {
        public ObservableCollection<MasterDetailPageViewMenuItem> MenuItems { get; } = new ObservableCollection<MasterDetailPageViewMenuItem>
        {
            new MasterDetailPageViewMenuItem { Id = 0, Title = Resource.titleList, ImagePath = "icon_list.png", TargetType = typeof(NotificationsPageView) },
            new MasterDetailPageViewMenuItem { Id = 1, Title = Resource.titleSettings, ImagePath = "icon_settings.png", TargetType = typeof(SettingsPageView) },
        };
    }
}
