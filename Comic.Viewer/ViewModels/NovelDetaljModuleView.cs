/*
 * View model for one novel from a source. The constructor looks up the stored Serie for the
 * novel's QueryName through that source's wrapper and sets IsFavorit from the user's favourites.
 * Any later change to IsFavorit adds or removes the favourite on the server and in the shared
 * FavoritNovels list. Every change updates the button text.
 */
using System.Collections.Generic;
using System.Linq;
using Comic.Modols;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using Xamarin.Forms;

namespace Comic.Viewer.ViewModels
{
    /// <summary>
    /// A novel's details, its chapters and whether it is a favourite.
    /// </summary>
    public class NovelDetaljModuleView : BindableObject
    {
        private static readonly BindableProperty IsFavoritProperty = BindableProperty.Create("IsFavorit", typeof(bool), typeof(NovelDetaljModuleView), false, propertyChanged: IsFavoritPropertyChanged);
        private static readonly BindableProperty FavoritTextProperty = BindableProperty.Create("FavoritText", typeof(string), typeof(NovelDetaljModuleView), "Add Favorit");
        private static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(NovelDetaljModuleView), false);

        public W_WorldData W_WorldData { get; }

        public Serie Serie { get; }

        public List<Chapter> Chapters => W_WorldData.Chapters;

        public bool IsFavorit
        {
            get { return (bool)GetValue(IsFavoritProperty); }
            set { SetValue(IsFavoritProperty, value); }
        }

        public string FavoritText
        {
            get { return (string)GetValue(FavoritTextProperty); }
            set { SetValue(FavoritTextProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        private bool _loaded;
        private Translator _translator;

        public NovelDetaljModuleView(W_WorldData w_WorldData, Translator translator)
        {
            _translator = translator;
            W_WorldData = w_WorldData;
            // Serie must come back non-null, since the next line and the favourite toggle read
            // Serie.Id.
            Serie = Helper.GetWrapper(translator).GetSerieByIdentifier(w_WorldData.QueryName);
            IsFavorit = DataStore.Db.Execute(x => x.GetFavorits()).Any(x => x.Id == Serie.Id);
            // Set last, so the IsFavorit assignment above only updates FavoritText and makes no
            // server call; when it assigns false, the default, no callback runs and the default
            // text "Add Favorit" already matches.
            _loaded = true;
        }

        private static void IsFavoritPropertyChanged(BindableObject module, object oldValue, object newValue)
        {
            var m = module as NovelDetaljModuleView;
            // Runs before the _loaded check, so the label is right from construction.
            m.FavoritText = m.IsFavorit ? "Remove Favorit" : "Add Favorit";
            if (!m._loaded) return;
            var id = m.Serie.Id;
            var favorits = DataStore.AppLocalData.LocalSeries.FavoritNovels;
            if (m.IsFavorit)
            {
                DataStore.Db.Execute(x => x.AddFavorit(id));
                // The new row's progress comes from a fresh SerieUpdates call on the serie's
                // Query.
                favorits.Add(new FavoritItemView(Helper.GetWrapper(m._translator).SerieUpdates(m.Serie.Query)));
            }
            else
            {
                DataStore.Db.Execute(x => x.RemoveFavorit(id));
                // If no row matches, FirstOrDefault gives null and Remove returns false without
                // changing the list.
                favorits.Remove(favorits.FirstOrDefault(x => x.Serie.Id == id));
            }
        }
    }
}
