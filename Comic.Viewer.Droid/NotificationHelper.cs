/*
 * Wraps Android notifications. The constructor registers the app's notification channel on Android
 * 8 (API 26) and later. GetNotification returns a builder on that channel that opens the given
 * intent and clears itself when tapped. Notify posts a built notification under an id.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;

namespace Comic.Viewer.Droid
{
    public class NotificationHelper
    {
        private const string ChannelId = "ComicViewer.ChapterNotifier";
        private readonly Context _context;

        public NotificationHelper(Context context)
        {
            _context = context;
            // Channels exist only from API 26; on older versions NotificationCompat ignores the
            // channel id, so no channel is needed.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                manager.CreateNotificationChannel(new NotificationChannel(ChannelId, context.GetString(Resource.String.app_name), NotificationImportance.Default));
            }
        }

        public NotificationCompat.Builder GetNotification(string title, string body, PendingIntent pendingIntent)
        {
            return new NotificationCompat.Builder(_context, ChannelId)
                .SetSmallIcon(Android.Resource.Drawable.IcDialogInfo)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true);
        }

        public void Notify(int id, NotificationCompat.Builder builder)
        {
            // Posting again with an id that is still shown replaces that notification rather than
            // adding one.
            NotificationManagerCompat.From(_context).Notify(id, builder.Build());
        }
    }
}
