/*
 * Implements the Google API client connection-failure callback as a Java object that ignores every
 * failure.
 */
using Android.Gms.Common;
using Android.Gms.Common.Apis;

namespace Comic.Viewer.Droid.Helper
{
    public class ConnectionFailedListener : Java.Lang.Object, GoogleApiClient.IOnConnectionFailedListener
    {
        public void OnConnectionFailed(ConnectionResult result)
        {
        }
    }
}
