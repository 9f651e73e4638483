/*
 * Holds the signed-in user's state as bindable properties for the UI. Load sets the user and
 * chooses between the login form and the user's data. Unlock and RewardVideo change DownloadCoins,
 * copy the new value into Coins and save the user through DataStore.Db. All setters are private,
 * so these three methods are the only writers. Load must run first, because the User property
 * starts empty and the coin methods dereference it.
 */
using Comic.Modols;
using Comic.Modols.Modols.DbLibrary;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Comic.Viewer.ViewModels
{
    public class UserModuleView : View
    {
        private static readonly BindableProperty UserProperty = BindableProperty.Create(propertyName: "User",
             returnType: typeof(User),
             declaringType: typeof(UserModuleView),
             defaultValue: default(User),
             defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty LogInFormProperty = BindableProperty.Create(propertyName: "LogInForm",
            returnType: typeof(bool),
            declaringType: typeof(UserModuleView),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay);

        private static readonly BindableProperty LastReadProperty = BindableProperty.Create(propertyName: "LastRead",
           returnType: typeof(LastReadModuleView),
           declaringType: typeof(UserModuleView),
           defaultValue: new LastReadModuleView(),
           defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Only RewardVideo raises this callback; Unlock changes Coins without calling it.
        /// </summary>
        public Action OnCoinsChanged;

        private static readonly BindableProperty CoinsProperty = BindableProperty.Create(propertyName: "Coins",
         returnType: typeof(int),
         declaringType: typeof(UserModuleView),
         defaultValue: default(int),
         defaultBindingMode: BindingMode.OneWay);

        public int Coins
        {
            get { return (int)GetValue(CoinsProperty); }
            private set { SetValue(CoinsProperty, value); }
        }

        public bool LogInForm
        {
            get { return (bool)GetValue(LogInFormProperty); }
            private set { SetValue(LogInFormProperty, value); }
        }

        public User User
        {
            get { return (User)GetValue(UserProperty); }
            private set { SetValue(UserProperty, value); }
        }

        public LastReadModuleView LastRead
        {
            get { return (LastReadModuleView)GetValue(LastReadProperty); }
            private set { SetValue(LastReadProperty, value); }
        }

        /// <summary>
        /// load data base on if there is a estisting user or nor
        /// </summary>
        /// <param name="user"></param>
        public void Load(User user)
        {
            // user must not be null, because its Id is read on the next line.
            User = user;
            // An Id above zero marks a stored user. Zero or a negative Id shows the login form,
            // and Coins keeps whatever value it already had.
            if (user.Id > 0)
            {
                LogInForm = false;
                // Last-read loading runs on a background task that is not awaited, so Load
                // returns, and Coins is set, before LastRead may be filled.
                Task.Run(async () =>
                {
                    if (user.LastReadedWuxiaworld.HasValue)
                    {
                        LastRead.Load(user.LastReadedWuxiaworld);
                    }
                });
                Coins = (int)user.DownloadCoins;
            }
            else
            {
                LogInForm = true;
            }
        }

        public void Unlock()
        {
            // Havely users skip both the deduction and the save. For anyone else, 5 coins become
            // 4, Coins shows 4 and the user is saved.
            if (User.UserType != UserType.Havely)
            {
                User.DownloadCoins = User.DownloadCoins - 1;
                Coins = (int)User.DownloadCoins;
                DataStore.Db.Execute(x => x.SaveUser(User));
            }
        }

        public void RewardVideo()
        {
            // Example: 4 coins become 14. The save runs before OnCoinsChanged fires, so handlers
            // see the stored value.
            User.DownloadCoins = User.DownloadCoins + 10;
            Coins = (int)User.DownloadCoins;
            DataStore.Db.Execute(x => x.SaveUser(User));
            OnCoinsChanged?.Invoke();
        }
    }
}
