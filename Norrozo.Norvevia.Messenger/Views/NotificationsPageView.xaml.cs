/*
 * Code-behind for a notifications page that loads its XAML, takes its view model from
 * Core.Instance and binds it, then clears the selected notification on each appearance before
 * calling ViewOnAppearing.
 */
using Plugin.LocalNotification;
using Norrozo.Norvevia.WebApi.Messenger.Client;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Norrozo.Norvevia.Messenger.ViewModel;
using Norrozo.Norvevia.WebApi.Messenger;
using Newtonsoft.Json;

namespace Norrozo.Norvevia.Messenger.Views
{
    public partial class NotificationsPageView : ContentPage
    {
        public NotificationsPageView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                throw e;
            }
            ViewModel = Core.Instance.GetViewModel<NotificationsPageViewModel>();
            BindingContext = this.ViewModel;
        }
        public NotificationsPageViewModel ViewModel { get; private set; }

        /// <summary>
        /// Clears the list's selection as soon as a row is picked, so no row stays highlighted; the
        /// null assignment raises this event again, which only repeats it.
        /// </summary>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();
            // Reset first so a selection from an earlier visit is not carried into
            // ViewOnAppearing.
            ViewModel.SelectedNotification = null;
            ViewModel.ViewOnAppearing();
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {

            await DisplayActionSheet("Actions","Cancel","Delete list",new string[] { "" });
        }

    }
}
