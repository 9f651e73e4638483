/*
 * The continue-reading item. Load stores a Serie and makes the item visible only when that serie
 * is not null. The id overload first fetches the serie through DataStore.Db, so it needs an id.
 */
using Comic.Modols.Modols.DbLibrary;
using Xamarin.Forms;

namespace Comic.Viewer.ViewModels
{
    /// <summary>
    /// The novel read last, for the continue button.
    /// </summary>
    public class LastReadModuleView : BindableObject
    {
        private static readonly BindableProperty SerieProperty = BindableProperty.Create("Serie", typeof(Serie), typeof(LastReadModuleView), null);
        private static readonly BindableProperty ItemVisibleProperty = BindableProperty.Create("ItemVisible", typeof(bool), typeof(LastReadModuleView), false);

        public Serie Serie
        {
            get { return (Serie)GetValue(SerieProperty); }
            private set { SetValue(SerieProperty, value); }
        }

        public bool ItemVisible
        {
            get { return (bool)GetValue(ItemVisibleProperty); }
            private set { SetValue(ItemVisibleProperty, value); }
        }

        public void Load(long? serieId)
        {
            // serieId.Value throws InvalidOperationException when the id is null.
            Load(DataStore.Db.Execute(x => x.GetSerie(serieId.Value)));
        }

        public void Load(Serie serie)
        {
            Serie = serie;
            // A null serie hides the item instead of showing an empty one.
            ItemVisible = serie != null;
        }
    }
}
