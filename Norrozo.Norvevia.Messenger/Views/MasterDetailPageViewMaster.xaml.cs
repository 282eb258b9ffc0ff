/*
 * Menu pane that hands its list view to the master-detail page, which subscribes to its selection.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Norrozo.Norvevia.Messenger.ViewModel;

namespace Norrozo.Norvevia.Messenger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPageViewMaster : ContentPage
    {
        public ListView ListView;

        public MasterDetailPageViewMaster()
        {
            InitializeComponent();

            BindingContext = new MasterDetailPageViewMasterViewModel();
            // Set after InitializeComponent, which creates MenuItemsListView.
            ListView = MenuItemsListView;
        }
    }
}
