/*
 * Runs as a started Android service that polls the user's favorite series for new chapters and
 * posts a notification for each series that has some. OnStartCommand shows a start notification,
 * which becomes a foreground notification on Android O and later, and launches ReadFavorit once in
 * the background. ReadFavorit waits ten minutes and then loops. Each pass waits for a signed-in
 * user, checks every favorite, stores each update and refreshes the matching local favorite, then
 * sleeps five hours.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Comic.Viewer.ViewModels;
using EntityWorker.Core.Helper;
using Comic.Modols;
using Comic.Modols.Modols.DbLibrary;
using Comic.Modols.Modols;
using Xamarin.Forms.Internals;
using System.Linq.Expressions;
using Rest.API.Translator;
using Comic.Modols.Interface.API;
using Comic.Viewer.Droid.Helper;
using System.Threading.Tasks;

namespace Comic.Viewer.Droid.Services
{
    [Service(IsolatedProcess = false, Label = "ComicViewer.ChapterNotifier.Service")]
    public class ChapterNotifier : Android.App.Service
    {
        /// <summary>
        /// Guards against a second ReadFavorit loop when start commands repeat.
        /// </summary>
        private bool Started;
        public override IBinder OnBind(Intent intent)
        {
            // Returning null refuses binding, so the service can only be started.
            return null;
        }
        public async Task ReadFavorit(Intent intent)
        {
            var notificationHelper = new NotificationHelper(this);
            await Task.Delay(600000);
            while (true)
            {
                // Polls each second, so no check runs before a user is set.
                while (DataStore.CurrentUserView.User == null)
                {
                    await Task.Delay(1000);
                }
                // A failed check (the server out of reach, say) waits for the next one.
                try
                {
                    var favorits = DataStore.Db.Execute(x => x.GetFavorits());
                    foreach (Serie favorit in favorits)
                    {
                        var update = favorit.Translator.GetWrapper().SerieUpdates(favorit.Query, true);
                        string message = "";
                        // Only a positive NewChapters count leads to a notification, a database
                        // update and a progress refresh.
                        if (update.NewChapters > 0)
                        {
                            message += $"Has {update.NewChapters} new chapter";
                            // One id serves as both the pending intent's request code and the
                            // notification id.
                            int notificationId = Comic.Viewer.Helper.GetUniqueId();
                            var resultPendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.Immutable);
                            var builder = notificationHelper.GetNotification(favorit.SerieName, message, resultPendingIntent);
                            notificationHelper.Notify(notificationId, builder);
                            DataStore.Db.Execute(x => x.UpdateChapter(update.Serie));
                            // The local favorite with the same series id gets its progress from a
                            // second query with false.
                            foreach (var serie in DataStore.AppLocalData.LocalSeries.FavoritNovels)
                            {
                                if (update.Serie.Id == serie.Serie.Id)
                                {
                                    serie.CurrentProgress = favorit.Translator.GetWrapper().SerieUpdates(favorit.Query, false);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
                // 18000000 ms is five hours between checks.
                await Task.Delay(18000000);
            }
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {

            if (Started)
            {
                return StartCommandResult.Sticky;
            }
            Started = true;
            // A restart after the process was killed has no intent and no activity: the notifications open the app.
            intent = new Intent(this, typeof(MainActivity)).AddFlags(ActivityFlags.ClearTop);
            var notificationHelper = new NotificationHelper(this);
            int notificationId = Comic.Viewer.Helper.GetUniqueId();
            var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.Immutable);
            var builder = notificationHelper.GetNotification(GetString(Resource.String.app_name), "Service Started", pendingIntent);
            // Before Android O the start notification is built but never posted.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                this.StartForeground(notificationId, builder.Build());
            }
            // The loop task isn't awaited, so OnStartCommand returns at once.
            Task.Run(async () => ReadFavorit(intent));
            return StartCommandResult.Sticky;
        }
    }
}
