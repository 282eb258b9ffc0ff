/*
 * Settings page that takes its view model from the Core instance and binds to it; the back button
 * leads to the notifications page.
 */
using System.Xml.Serialization;
using Norrozo.Common.AspNet.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrozo.Norvevia.Messenger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPageView : ContentPage
    {
        public SettingsPageView()
        {
            InitializeComponent();
            ViewModel = Core.Instance.GetViewModel<ViewModel.SettingsPageViewModel>();
            BindingContext = ViewModel;
        }

        public ViewModel.SettingsPageViewModel ViewModel { get; private set; }

        protected override bool OnBackButtonPressed()
        {
            Core.Instance.MasterDetailPageView.NavigateTo<NotificationsPageView>();
            // Returning true marks the back press as handled, so Xamarin.Forms skips its default
            // back navigation.
            return true;
        }
    }
}
