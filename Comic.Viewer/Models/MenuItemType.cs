/*
 * Names the menu entries a menu item can stand for: browse or settings.
 */
using Comic.Viewer.ViewModels;
using Xamarin.Forms;

namespace Comic.Viewer.Models {
    public enum MenuItemType {
        Browse,
        Settings
    }
}
