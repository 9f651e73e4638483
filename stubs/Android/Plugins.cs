// Stand-in for the plugins the Android head calls: Plugin.CurrentActivity, Plugin.Permissions,
// Plugin.StoreReview, Plugin.InAppBilling (billing answers unpaid), Acr.UserDialogs and Xamarin.Essentials'
// Connectivity (from the machine's network interfaces). Dialogs, the loading mask and the store are
// printed through Android.Device; a confirm dialog waits for the device user's yes or no.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public class CrossCurrentActivity : ICurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; set; }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }

    /// <summary>A permission is denied until it is requested; the device's user then allows it.</summary>
    public class CrossPermissions : IPermissions
    {
        private readonly HashSet<Permission> _granted = new HashSet<Permission>();

        public static IPermissions Current { get; } = new CrossPermissions();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(_granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);

        /// <summary>
        /// Every requested permission is granted at once with no prompt, whereas Plugin.Permissions
        /// shows the system dialog and reports the user's choice.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            _granted.UnionWith(permissions);
            return Task.FromResult(permissions.ToDictionary(p => p, p => PermissionStatus.Granted));
        }
    }
}

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        void OpenStoreListing(string appId);
    }

    public class CrossStoreReview : IStoreReview
    {
        public static IStoreReview Current { get; } = new CrossStoreReview();

        public void OpenStoreListing(string appId) => Android.Device.Print($"[store] {appId}");
    }
}

namespace Plugin.InAppBilling
{
    public static class InAppBillingImplementation
    {
        /// <summary>Nothing was bought: there is no purchase to hand on.</summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
    }

    public class UserDialogs : IUserDialogs
    {
        private bool _loading;

        public static IUserDialogs Instance { get; } = new UserDialogs();

        public static void Init(Activity activity)
        {
        }

        public void ShowLoading(string title = null)
        {
            if (!_loading)
                Android.Device.Print("[loading]");
            _loading = true;
        }

        public void HideLoading() => _loading = false;

        /// <summary>
        /// The okText, cancelText and cancelToken arguments are ignored, so the dialog can't be
        /// cancelled through the token as it can in Acr.UserDialogs.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            var answer = new TaskCompletionSource<bool>();
            Android.Device.Answer = yes =>
            {
                Android.Device.Answer = null;
                answer.SetResult(yes);
            };
            Android.Device.Print($"[dialog] {title}: {message} (yes/no)");
            return answer.Task;
        }
    }
}

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    /// <summary>The machine's network interfaces that are up, other than loopback, are the phone's.</summary>
    public static class Connectivity
    {
        private static IEnumerable<NetworkInterface> Up => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        public static NetworkAccess NetworkAccess =>
            Up.Any(n => n.GetIPProperties().GatewayAddresses.Any()) ? NetworkAccess.Internet
            : Up.Any() ? NetworkAccess.Local
            : NetworkAccess.None;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => Up.Select(n =>
            n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi
            : n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ? ConnectionProfile.Ethernet
            : n.NetworkInterfaceType == NetworkInterfaceType.Wwanpp || n.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2 ? ConnectionProfile.Cellular
            : ConnectionProfile.Unknown).Distinct().ToList();
    }
}
