/*
 * Builds the app's master-detail shell: picking a menu item replaces the detail with a fresh
 * NavigationPage around the page from Core, and Core.Instance.Navigation is repointed so later
 * pushes land on the visible stack. Leaving settings first triggers cleanup and reconnect.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Norrozo.Norvevia.Messenger.ViewModel;

namespace Norrozo.Norvevia.Messenger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPageView : MasterDetailPage
    {
        public MasterDetailPageView()
        {
            InitializeComponent();

            MasterPage.ListView.ItemSelected += ListView_ItemSelected;

            var authorizedViewPage = new NavigationPage(Core.Instance.GetPage<NotificationsPageView>());
            Detail = authorizedViewPage;
            // Other code navigates through Core, so this must match the current detail.
            Core.Instance.Navigation = authorizedViewPage.Navigation;

            Core.Instance.MasterDetailPageView = this;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterDetailPageViewMenuItem;
            // Clearing the selection below raises this event again with null, which ends here.
            if (item == null)
                return;

            NavigateTo(item.TargetType);

            IsPresented = false;
            // Resetting lets the same item be chosen again.
            MasterPage.ListView.SelectedItem = null;
        }


        public void NavigateTo<T>()
        {
            NavigateTo(typeof(T));
        }

        public void NavigateTo(Type type)
        {
            var page = Core.Instance.GetPage(type);

            // if we are about to leave the settings page
            // try to cleanup & reconnect
            if ((Detail as NavigationPage).CurrentPage.GetType() == typeof(SettingsPageView))
            {
               Core.Instance.CleanUpServerAddresses();
               Core.Instance.ReconnectOnChangedServerSettings();
            }

            // Each switch starts a new back stack; the previous one is dropped.
            var navigationPage = new NavigationPage(page);
            Detail = navigationPage;
            Core.Instance.Navigation = navigationPage.Navigation;
        }
    }
}
