/*
 * Shows a detail page for one series, loading its chapter information in the background and then
 * binding it as the page's view model. Until loading succeeds, a loader is shown and the Read
 * button stays disabled. The chapter grid turns each chapter into a row that shows completed and
 * locked flags from the series' stored chapter records. The Read button and grid selection both
 * open the reader, the latter at the chosen chapter's position.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Comic.Modols;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using Comic.Viewer.Controllers;
using Comic.Viewer.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Comic.Viewer.Views.Tabs.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Detalj : ContentPage
    {
        NovelDetaljModuleView _item;
        public Detalj(W_WorldData novel, Translator translator)
        {
            Helper.LoadValueConverters(this);
            InitializeComponent();

            loader.IsVisible = true;
            btnRead.IsEnabled = false;

            // Fetching runs off the UI thread so the constructor returns at once.
            _ = Task.Run(async () =>
            {
                try
                {
                    _item = new NovelDetaljModuleView(Helper.GetWrapper(translator).GetChapterInfo(novel.QueryName, novel.Name),
                        translator);

                    // Controls may only be touched on the main thread, so binding and button
                    // updates are marshalled back.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        BindingContext = _item;
                        loader.IsVisible = false;
                        btnRead.IsEnabled = true;
                    });
                }
                catch (Exception)
                {
                    // On failure only the loader is hidden, so Read stays disabled and cannot
                    // reach a null _item.
                    Device.BeginInvokeOnMainThread(() => loader.IsVisible = false);
                }
            });

            chapterGrid.GetBindableItem += (arg) =>
            {
                var chapter = arg as Chapter;

                // IsLocked is true only when a matching record exists with Unlocked false; no
                // record gives null, and null == false is false, so the chapter shows unlocked.
                var render = new ChapterRenderer()
                {
                    Name = chapter.Name.TrimStart('\n'),
                    Completed = _item.Serie.Chapters.Any(a => a.Chapter == chapter.Id && a.Completed),
                    ChapterId = chapter.Id,
                    IsLocked = _item.Serie.Chapters.FirstOrDefault(a => a.Chapter == chapter.Id)?.Unlocked == false
                };

                return render;
            };

            tabHost.SelectedIndex = 0;       
        }

        /// <summary>
        /// Builds a minimal W_WorldData from the series' query and name and reuses the main
        /// constructor.
        /// </summary>
        public Detalj(Serie serie)
            : this(new W_WorldData()
            {
                QueryName = serie.Query,
                Name = serie.SerieName
            }, serie.Translator)
        { }

        void BtnFavorit_Clicked(object sender, EventArgs e)
        {
            _item.IsFavorit = !_item.IsFavorit;
        }

        void BtnRead_Clicked(object sender, EventArgs e)
        {
            // Passes null rather than a chapter index.
            Helper.Reader(Navigation, _item.W_WorldData, _item.Serie.Translator, null);
        }

        void chapterGrid_SelectedItemChanged(object sender, EventArgs e)
        {
            var render = chapterGrid.SelectedItem as ChapterRenderer;

            // FindIndex gives -1 when no chapter has that id.
            var index =_item.Chapters.FindIndex(a => a.Id == render.ChapterId);

            Helper.Reader(Navigation, _item.W_WorldData, _item.Serie.Translator, index);
        }
    }
}
