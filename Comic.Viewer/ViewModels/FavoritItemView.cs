/*
 * A favourite's row: it keeps the Serie and the W_WordDataUpdate it was built from. UpdateProgress
 * swaps in a new update object instead of changing fields of the old one. Replacing the whole
 * value makes the bindable property notify bound views.
 */
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using Xamarin.Forms;

namespace Comic.Viewer.ViewModels
{
    /// <summary>
    /// A favourite with its new chapters and reading progress.
    /// </summary>
    public class FavoritItemView : BindableObject
    {
        private static readonly BindableProperty CurrentProgressProperty = BindableProperty.Create("CurrentProgress", typeof(W_WordDataUpdate), typeof(FavoritItemView), null);

        public Serie Serie { get; }

        public W_WordDataUpdate CurrentProgress
        {
            get { return (W_WordDataUpdate)GetValue(CurrentProgressProperty); }
            set { SetValue(CurrentProgressProperty, value); }
        }

        public FavoritItemView(W_WordDataUpdate update)
        {
            Serie = update.Serie;
            CurrentProgress = update;
        }

        public void UpdateProgress(Serie serie)
        {
            // Keeps Serie and NewChapters and recomputes only Current. Example:
            // CurrentChapterIndex 4 with 20 chapters gives "Chapter 5 of 20".
            CurrentProgress = new W_WordDataUpdate
            {
                Serie = CurrentProgress.Serie,
                NewChapters = CurrentProgress.NewChapters,
                Current = $"Chapter {serie.CurrentChapterIndex + 1} of {serie.Chapters.Count}"
            };
        }
    }
}
