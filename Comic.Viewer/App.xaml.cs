/*
 * Builds the main page: a FlyoutPage whose menu holds one button per HomeMenuItem. A click swaps
 * Detail to that item's page and closes the menu. Each page is created once and kept in the
 * dictionary, so returning to it shows the same instance with its navigation stack intact.
 */
using System.Collections.Generic;
using Comic.Viewer.Models;
using Comic.Viewer.Views;
using Comic.Viewer.Views.Tabs.Management;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Comic.Viewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The menu: each entry opens its page.
            var pages = new Dictionary<MenuItemType, Page>
            {
                { MenuItemType.Browse, new NavigationPage(new Browser()) },
                { MenuItemType.Settings, new NavigationPage(new ContentPage { Title = "Settings", Content = new UserSettings() }) }
            };
            var menu = new StackLayout();
            // The app opens on the Browse page.
            var main = new FlyoutPage { Flyout = new ContentPage { Title = "Menu", Content = menu }, Detail = pages[MenuItemType.Browse] };
            // Every item's Id needs an entry in pages, or its click throws KeyNotFoundException.
            foreach (var item in new[] { new HomeMenuItem { Id = MenuItemType.Browse, Title = "Browse" }, new HomeMenuItem { Id = MenuItemType.Settings, Title = "Settings" } })
            {
                var button = new Button { Text = item.Title };
                button.Clicked += (sender, e) =>
                {
                    main.Detail = pages[item.Id];
                    // Closes the flyout so the chosen page is visible at once.
                    main.IsPresented = false;
                };
                menu.Children.Add(button);
            }
            MainPage = main;
        }
    }
}
