/*
 * Displays user settings as a XAML view whose bindings read from the current user view held in
 * DataStore.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FastDeepCloner;
using Xamarin.Forms.Internals;
using Comic.Viewer.Controllers;

namespace Comic.Viewer.Views.Tabs.Management
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSettings : ContentView
    {
        public UserSettings()
        {
            // Runs before InitializeComponent, so whatever it sets up on this view is in place
            // when the XAML loads.
            Helper.LoadValueConverters(this);
            this.InitializeComponent();
            this.BindingContext = DataStore.CurrentUserView;
        }
    }
}
