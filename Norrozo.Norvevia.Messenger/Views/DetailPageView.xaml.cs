namespace Norrozo.Norvevia.Messenger.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DetailPageView : global::Xamarin.Forms.ContentPage {
        
        public DetailPageView() {
            this.InitializeComponent();
            this.ViewModel = Core.Instance.GetViewModel<ViewModel.DetailPageViewModel>();
            this.BindingContext = this.ViewModel;
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public ViewModel.DetailPageViewModel ViewModel {
            get;
            private set;
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            this.ViewModel.Notification?.RefreshCanExecute();
        }
    }
}
