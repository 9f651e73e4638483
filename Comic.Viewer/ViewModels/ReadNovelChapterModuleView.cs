/*
 * Drives a reader for one novel. It keeps the chapter list, the current chapter index and the
 * reading settings as bindable properties, and loads each chapter's text into a web view as
 * generated HTML. Every kind of navigation goes through Unlock: next, previous, jump, the progress
 * value, and reaching the top or bottom of the page. Unlock may spend a download coin, saves the
 * series and then sets CurrentChapterIndex. Changing that index recomputes the progress and
 * navigation flags and fetches the chapter content on a background task, then updates the page on
 * the main thread. The Serie object is shared state that many handlers change, and they save
 * cloned copies of it through DataStore.Db.
 */
using Comic.Modols.Interface.API;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using Comic.Viewer.Controllers;
using EntityWorker.Core.Helper;
using FastDeepCloner;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using Comic.Modols;

namespace Comic.Viewer.ViewModels
{
    /// <summary>
    /// IsVisible is switched around each load: it is set true when work starts and back to false
    /// once a page is set, a fetch fails or no coin is available.
    /// </summary>
    public class ReadNovelChapterModuleView : LoaderIndicator
    {
        private Translator _translator;

        #region Properties
        /// <summary>
        /// Gets both the generated chapter HTML and the font script, and its events are wired in
        /// the constructor.
        /// </summary>
        public ClickableWebView WebView { get; }
        public W_WorldData W_WorldData
        {
            get { return (W_WorldData)GetValue(W_WorldDataProperty); }
            set { SetValue(W_WorldDataProperty, value); }
        }

        public string BackColor
        {
            get { return (string)GetValue(BackColorProperty); }
            set { SetValue(BackColorProperty, value); }
        }

        /// <summary>
        /// The same index is used for W_WorldData.Chapters, Serie.Chapters and Chapters. The
        /// default of -1 means no chapter has been opened yet.
        /// </summary>
        public int CurrentChapterIndex
        {
            get { return (int)GetValue(CurrentChapterIndexProperty); }
            set { SetValue(CurrentChapterIndexProperty, value); }
        }

        /// <summary>
        /// A percentage through the chapter list. Writes made inside
        /// CurrentChapterIndexPropertyChanged are ignored by ProgressPropertyChanged, and any other
        /// write selects a chapter.
        /// </summary>
        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public string ProgressString
        {
            get { return (string)GetValue(ProgressStringProperty); }
            set { SetValue(ProgressStringProperty, value); }
        }

        public double NativeScale
        {
            get { return (double)GetValue(NativeScaleProperty); }
            set { SetValue(NativeScaleProperty, value); }
        }

        public Chapter CurrentChapter
        {
            get { return (Chapter)GetValue(CurrentChapterProperty); }
            set { SetValue(CurrentChapterProperty, value); }
        }

        public bool HasNext
        {
            get { return (bool)GetValue(HasNextProperty); }
            set { SetValue(HasNextProperty, value); }
        }
        public bool HasPrev
        {
            get { return (bool)GetValue(HasPrevProperty); }
            set { SetValue(HasPrevProperty, value); }
        }
        /// <summary>
        /// Holds one item per W_WorldData chapter, filled in the constructor in the same order.
        /// </summary>
        public ObservableCollection<ChapterRenderer> Chapters
        {
            get { return (ObservableCollection<ChapterRenderer>)GetValue(ChaptersProperty); }
            set { SetValue(ChaptersProperty, value); }
        }
        /// <summary>
        /// Set true on each chapter change and reset to false three seconds after the page finishes
        /// loading.
        /// </summary>
        public bool ChapterPresenter
        {
            get { return (bool)GetValue(ChapterPresenterProperty); }
            set { SetValue(ChapterPresenterProperty, value); }
        }
        /// <summary>
        /// Set true when a locked chapter cannot be opened because the user has no download coins
        /// left.
        /// </summary>
        public bool AdsView
        {
            get { return (bool)GetValue(AdsViewProperty); }
            set { SetValue(AdsViewProperty, value); }
        }
        #endregion
        private static readonly BindableProperty W_WorldDataProperty = BindableProperty.Create("W_WorldData", typeof(W_WorldData), typeof(ReadNovelChapterModuleView), null);
        /// <summary>
        /// Uses propertyChanging, so the handler runs before the new value is stored and must read
        /// newValue rather than BackColor.
        /// </summary>
        private static readonly BindableProperty BackColorProperty = BindableProperty.Create("BackColor", typeof(string), typeof(ReadNovelChapterModuleView), "White", propertyChanging: BackColorPropertyChanged);
        private static readonly BindableProperty CurrentChapterIndexProperty = BindableProperty.Create("CurrentChapterIndex", typeof(int), typeof(ReadNovelChapterModuleView), -1, propertyChanged: CurrentChapterIndexPropertyChanged);
        private static readonly BindableProperty ProgressProperty = BindableProperty.Create("Progress", typeof(double), typeof(ReadNovelChapterModuleView), null, propertyChanged: ProgressPropertyChanged);
        private static readonly BindableProperty ProgressStringProperty = BindableProperty.Create("ProgressString", typeof(string), typeof(ReadNovelChapterModuleView));
        /// <summary>
        /// Also uses propertyChanging, so UpdateScale is given the incoming value while NativeScale
        /// still holds the old one.
        /// </summary>
        private static readonly BindableProperty NativeScaleProperty = BindableProperty.Create("NativeScale", typeof(double), typeof(ReadNovelChapterModuleView), 20d, propertyChanging: NativeScalePropertyChanged);
        private static readonly BindableProperty CurrentChapterProperty = BindableProperty.Create("CurrentChapter", typeof(Chapter), typeof(ReadNovelChapterModuleView), null);
        private static readonly BindableProperty HasNextProperty = BindableProperty.Create("HasNext", typeof(bool), typeof(ReadNovelChapterModuleView), null);
        private static readonly BindableProperty HasPrevProperty = BindableProperty.Create("HasPrev", typeof(bool), typeof(ReadNovelChapterModuleView), null);
        private static readonly BindableProperty ChaptersProperty = BindableProperty.Create("Chapters", typeof(ObservableCollection<ChapterRenderer>), typeof(ReadNovelChapterModuleView), new ObservableCollection<ChapterRenderer>());
        private static readonly BindableProperty ChapterPresenterProperty = BindableProperty.Create("ChapterPresenter", typeof(bool), typeof(ReadNovelChapterModuleView));
        private static readonly BindableProperty AdsViewProperty = BindableProperty.Create("AdsView", typeof(bool), typeof(ReadNovelChapterModuleView), false);

        /// <summary>
        /// Called with this instance each time a chapter page finishes loading.
        /// </summary>
        public Action<ReadNovelChapterModuleView> OnChange { get; set; }

        /// <summary>
        /// At the last chapter nothing is loaded and only the busy flag is cleared.
        /// </summary>
        public async Task<ReadNovelChapterModuleView> NextChapter()
        {
            if (HasNext)
            {
                Unlock(CurrentChapterIndex + 1);
            }
            else
            {
                this.IsVisible = false;
            }
            return this;
        }

        /// <summary>
        /// At the first chapter it also resets IsPrev, which the top-scroll handler sets, so a
        /// later load does not jump to the bottom.
        /// </summary>
        public async Task<ReadNovelChapterModuleView> PrevChapter()
        {
            if (HasPrev)
            {
                Unlock(CurrentChapterIndex - 1);
            }
            else
            {
                IsPrev = false;
                this.IsVisible = false;
            }
            return this;
        }

        public async Task JumpToChapter(ChapterRenderer chapterRenderer)
        {
            // Chapters are matched by Id in W_WorldData. The index found is then used for
            // Serie.Chapters and Chapters as well, which relies on all three lists sharing one
            // order. An unknown id does nothing.
            var index = W_WorldData.Chapters.FindIndex(x => x.Id == chapterRenderer.ChapterId);
            if (index != -1)
            {
                Unlock(index);
            }
        }

        public Serie Serie { get; internal set; }

        /// <summary>
        /// The module argument lets the static NativeScale handler pass its instance. Nothing
        /// happens without a Serie or when the scale is unchanged, for example 20 to 20.
        /// </summary>
        public void UpdateScale(double scale, ReadNovelChapterModuleView module = null)
        {
            module = module ?? this;
            if (module.Serie != null && module.Serie.Scale != scale)
            {
                module.IsVisible = true;
                module.Serie.Scale = (float)scale;
                module.FixFont();
                // The save works on a property-level clone, so the live Serie object is not handed
                // to the database call.
                var clonedSerie = module.Serie.Clone(FieldType.PropertyInfo);
                DataStore.Db.Execute<Serie>(x => x.SaveSerie(clonedSerie));
                module.IsVisible = false;
            }
        }

        /// <summary>
        /// Turns the stored background name into page colours. "Sepia" becomes background "beige"
        /// with black text, "Black" gives white text, and any other name is passed through as the
        /// CSS background with black text.
        /// </summary>
        private void FixFont()
        {
            var color = "Black";
            var background = Serie.BackColor;
            switch (Serie.BackColor)
            {
                case "White":
                    color = "Black";
                    break;
                case "Sepia":
                    background = "beige";
                    color = "Black";
                    break;
                case "Black":
                    color = "White";
                    break;
            }
            // Needs the font function that InjectScript defines in the current page. The scale is
            // cut to an int, so 18.7 gives 18px.
            WebView.CallJsFunction("font", (int)Serie.Scale, background, color);
        }

        /// <summary>
        /// Hides the base property, so each assignment made through this type also calls Focus.
        /// Code that holds the object as a LoaderIndicator reaches the base property and skips
        /// Focus.
        /// </summary>
        public bool IsVisible
        {
            get { return base.IsVisible; }
            set { base.IsVisible = value; this.Focus(); }
        }
        /// <summary>
        /// Defines a page function font(size, background, color). It removes every chapter-nav
        /// element, sets the font size on #chapter-content, and sets the colours on the body and on
        /// every p, h2, span and div.
        /// </summary>
        private void InjectScript()
        {
            // The outer while loop re-queries because getElementsByClassName returns a live list
            // that shrinks during removal, so a single pass would skip every other element.
            var jsFunc = new StringBuilder()
                        .Append(@"function font(size, background, color){
                           while(document.getElementsByClassName('chapter-nav').length>0){
                            var elems= document.getElementsByClassName('chapter-nav');
                            for (var i = 0; i < elems.length; i++){
                                elems[i].remove();
                                }
                            }
                            document.getElementById('chapter-content').style.fontSize=size + 'px';
                            document.body.style.background=background;
                            document.body.style.color=color;
                            var elems=  document.querySelectorAll('p, h2, span, div');
                            for (var i = 0; i < elems.length; i++){
                                elems[i].style.background=background;
                                elems[i].style.color=color;  
                            }
                        }"
                        );
            WebView.InjectJavaScript(jsFunc.ToString());
        }

        /// <summary>
        /// Matches the padding-top of the content div. A saved ScrollY below 200 is raised to 200
        /// before it is restored.
        /// </summary>
        private const int StartY = 200;
        /// <summary>
        /// True while the index handler writes Progress, so ProgressPropertyChanged does not read
        /// that write as a seek and start a second load.
        /// </summary>
        bool InternalUpdate;

        public static void CurrentChapterIndexPropertyChanged(BindableObject module, object oldValue, object newValue)
        {
            var m = module as ReadNovelChapterModuleView;
            m.InternalUpdate = true;
            m.IsVisible = true;
            // With 11 chapters at index 5 this gives 5 / 10 * 100 = 50. With a single chapter,
            // Max(1, 0) keeps the divisor at 1 and the result is 0.
            m.Progress = Math.Floor(m.CurrentChapterIndex / (double)Math.Max(1, m.W_WorldData.Chapters.Count - 1) * 100);
            m.ProgressString = $"{(int)m.Progress}%";
            // With 11 chapters, index 10 gives HasNext false and index 0 gives HasPrev false.
            m.HasNext = (m.CurrentChapterIndex + 1) < m.W_WorldData.Chapters.Count;
            m.HasPrev = (m.CurrentChapterIndex - 1) >= 0;
            m.CurrentChapter = m.W_WorldData.Chapters[m.CurrentChapterIndex];
            m.ChapterPresenter = true;
            m.InternalUpdate = false;
            // The content is fetched off the main thread, and the page is then set through
            // BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                try
                {
                    // Relies on Unlock having padded Serie.Chapters to the full chapter count
                    // before it set this index.
                    var currentChapterSettings = m.Serie.Chapters[m.CurrentChapterIndex];
                    // The LoadFinished handler reads Serie.ScrollY to restore the position.
                    m.Serie.ScrollY = currentChapterSettings.ScrollY >= StartY ? currentChapterSettings.ScrollY : StartY;
                    var source = Helper.GetWrapper(m.Serie.Translator).GetChapterContent(m.CurrentChapter.Id);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The doubled braces escape the CSS blocks from string interpolation. The
                        // 500px bottom padding leaves room to scroll past the text so the
                        // bottom-reached event can fire.
                        m.WebView.Source = new HtmlWebViewSource { Html = $@"<html><head>
                                    <style> 
                                      .adbox {{display:none;}}
                                       p {{line-height:30px;}}
                                       #chapter-content {{white-space: pre-line;word-wrap: break-word;width:99%; overflow-x:hidden; padding-bottom: 500px;}}
                                    </style>
                                   </head>
                                       <body>
                                           <div id='chapter-content' style='padding-top:{StartY}px;'> {source} </div></body></html>"
                        };
                        m.IsVisible = false;
                        m.Chapters[m.CurrentChapterIndex].Completed = true;
                    });
                }
                catch (Exception)
                {
                    Device.BeginInvokeOnMainThread(() => m.IsVisible = false);
                }
            });
        }
        
        public static void ProgressPropertyChanged(BindableObject module, object oldValue, object newValue)
        {
            var m = module as ReadNovelChapterModuleView;
            if (m.InternalUpdate) { return; }
            // Maps the percentage back to an index by rounding up. With 11 chapters, 43 gives 10 *
            // 0.43 = 4.3, which becomes 5, and 100 gives 10.
            var index = (int)Math.Ceiling((m.W_WorldData.Chapters.Count - 1) * m.Progress / 100);
            Device.BeginInvokeOnMainThread(() =>
            {
                m.ProgressString = $"{(int)m.Progress}%";
                // CurrentChapter shows the chosen chapter straight away, while the real load waits
                // for the timer.
                m.CurrentChapter = m.W_WorldData.Chapters[index];
            });
            // After two seconds the chapter is opened through Unlock, but only if it differs from
            // the one already shown.
            Helper.CreateTimer(m, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (index != m.CurrentChapterIndex)
                    {
                        m.Unlock(index);
                    }
                });
            }, 2000, false);
        }

        public static void BackColorPropertyChanged(BindableObject module, object oldValue, object newValue)
        {
            var m = module as ReadNovelChapterModuleView;
            // A null value is stored as "White". The series is saved as a clone and then the page
            // is repainted.
            m.Serie.BackColor = newValue?.ToString() ?? "White";
            var cloned = m.Serie.Clone(FieldType.PropertyInfo);
            DataStore.Db.Execute<Serie>(x => x.SaveSerie(cloned));
            m.FixFont();
        }

        public static void NativeScalePropertyChanged(BindableObject module, object oldValue, object newValue)
        {
            var m = module as ReadNovelChapterModuleView;
            m.UpdateScale((double)newValue, m);
        }

        /// <summary>
        /// With no argument it reuses TempIndex, the last index that was passed in.
        /// </summary>
        public void Unlock(int? index = null)
        {
            IsVisible = true;
            if (index.HasValue)
            {
                TempIndex = index;
            }
            else
            {
                index = TempIndex;
            }
            // Pads Serie.Chapters with settings for chapters that exist only in W_WorldData, so
            // the lookup by index below succeeds. For example, 8 saved and 10 listed adds entries
            // 8 and 9. These entries are marked new only if the series already had chapters, so a
            // first-time series is not flagged throughout.
            if (W_WorldData.Chapters.Count > Serie.Chapters.Count)
            {
                var hadChapters = Serie.Chapters?.Any() ?? false;
                for (int i = Serie.Chapters.Count(); i < W_WorldData.Chapters.Count(); i++)
                {
                    var c = W_WorldData.Chapters[i];
                    Serie.Chapters.Add(new ChapterSettings
                    {
                        Chapter = c.Id,
                        Title = c.Name,
                        Serie_Id = Serie.Id,
                        IsNewAdded = hadChapters
                    });
                }
                // This save is synchronous and replaces Serie with the result, unlike the cloned
                // asynchronous saves below.
                Serie = DataStore.Db.Execute<Serie>(x => x.SaveSerie(Serie));
            }
            var sChap = Serie.Chapters[index.Value];
            // A locked chapter costs one download coin; without coins it stays locked and the ads
            // view is shown.
            if (!sChap.Unlocked)
            {
                if (DataStore.CurrentUserView.User.DownloadCoins > 0)
                {
                    DataStore.CurrentUserView.Unlock();
                    sChap.Completed = true;
                    sChap.IsNewAdded = false;
                    sChap.Unlocked = true;
                    var chapterRenderer = Chapters[index.Value];
                    chapterRenderer.IsLocked = false;
                    chapterRenderer.Completed = true;
                    Serie.CurrentChapterIndex = index.Value;
                    DataStore.Db.Execute<ChapterSettings>(x => x.SaveChapter(sChap));
                    var cloned = Serie.Clone(FieldType.PropertyInfo);
                    DataStore.Db.ExecuteAsync<Serie>(x => x.SaveSerie(cloned));
                    AdsView = false;
                    // Assigned last, so the load starts only after the settings are saved.
                    // Assigning the index already shown raises no change, so that chapter is not
                    // reloaded.
                    CurrentChapterIndex = index.Value;
                    var sc = DataStore.AppLocalData.LocalSeries.FavoritNovels.FirstOrDefault(x => x.Serie.Id == Serie.Id);
                    sc?.UpdateProgress(Serie);
                }
                else
                {
                    // The index stays in TempIndex, so a later Unlock() with no argument tries the
                    // same chapter again.
                    this.IsVisible = false;
                    AdsView = true;
               }
            }
            else
            {
                // An unlocked chapter only saves the new position and progress before it is
                // loaded.
                Serie.CurrentChapterIndex = index.Value;
                var cloned = Serie.Clone(FieldType.PropertyInfo);
                DataStore.Db.ExecuteAsync<Serie>(x => x.SaveSerie(cloned));
                var sc = DataStore.AppLocalData.LocalSeries.FavoritNovels.FirstOrDefault(x => x.Serie.Id == Serie.Id);
                sc?.UpdateProgress(Serie);
                AdsView = false;
                CurrentChapterIndex = index.Value;
            }
        }

        #region Temp
        /// <summary>
        /// Set when the top of the page is reached, so the previous chapter opens scrolled to its
        /// bottom; the next page load clears it.
        /// </summary>
        private bool IsPrev;
        private int? TempIndex;
        #endregion

        /// <summary>
        /// Wires the web view events, looks up the series, then on the main thread builds the
        /// chapter list and opens the starting chapter.
        /// </summary>
        public ReadNovelChapterModuleView(W_WorldData noveldata, int? chapterIndex, ClickableWebView webView, Translator translator, Action<ReadNovelChapterModuleView> onChange = null)
        {
            _translator = translator;
            WebView = webView;
            // The script must be injected before FixFont because FixFont calls the font function
            // that the script defines.
            WebView.LoadFinished += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    InjectScript();
                    FixFont();
                    if (IsPrev)
                    {
                        IsPrev = false;
                        WebView.ScrollToBottom();
                    }
                    else
                    {
                        WebView.ScrollTo(0, Serie.ScrollY);
                    }
                    OnChange?.Invoke(this);
                    Helper.CreateTimer(this, () =>
                    {
                        this.ChapterPresenter = false;
                    }, 3000, false);
                });
            };
            // The IsVisible check keeps repeated scroll events from queueing several moves while a
            // load is already under way. The move itself runs after 500ms.
            WebView.OnScrolledBottomReached = () =>
            {
                if (!IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsVisible = true;
                    });
                    Helper.CreateTimer(this, () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            NextChapter();
                        });
                    }, 500, false);
                }
            };
            WebView.OnScrolledTopReached = () =>
            {
                if (!IsVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsVisible = true;
                    });
                    Helper.CreateTimer(this, () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsPrev = true;
                            PrevChapter();
                        });
                    }, 500, false);
                }
            };
            // Saves the scroll position of the current chapter asynchronously on every scroll
            // event.
            WebView.Scrolled += (sender, el) =>
            {
                var s = el.Element.ConvertValue<decimal>();
                var chap = Serie.Chapters[CurrentChapterIndex];
                chap.ScrollY = s;
                DataStore.Db.ExecuteAsync<ChapterSettings>(x => x.SaveChapter(chap));
            };

            W_WorldData = noveldata;
            // Serie must be set here, before the queued main-thread work and the handlers above
            // read it.
            Serie = Helper.GetWrapper(translator).GetSerieByIdentifier(noveldata.QueryName);

            // The chapter list and the unlock change what the page shows: on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Chapters.Clear();
                for (int i = 0; i < W_WorldData.Chapters.Count(); i++)
                {
                    var chap = W_WorldData.Chapters[i];
                    var cs = i < Serie.Chapters.Count() ? Serie.Chapters[i] : null;
                    Chapters.Add(new ChapterRenderer
                    {
                        Name = chap.Name.TrimStart('\n'),
                        Completed = cs?.Completed ?? false,
                        ChapterId = chap.Id,
                        IsLocked = !(cs?.Unlocked ?? false)
                    });
                }
                OnChange = onChange;
                // A stored index past the end of the list falls back to chapter 0. An explicit
                // chapterIndex is passed on unchecked.
                if (!chapterIndex.HasValue && Serie.CurrentChapterIndex >= W_WorldData.Chapters.Count)
                {
                    Unlock(0);
                }
                else
                {
                    Unlock(chapterIndex ?? Serie.CurrentChapterIndex);
                }
                // These run after Unlock. Their propertyChanging handlers save the series and
                // repaint the page, unless the values equal the current ones.
                NativeScale = Serie.Scale;
                BackColor = Serie.BackColor;
            });

            // The series is recorded as last read when the reader is built, before the queued
            // unlock has run.
            DataStore.CurrentUserView.User.LastReadedWuxiaworld = Serie.Id;
            DataStore.CurrentUserView.LastRead?.Load(Serie);
            DataStore.Db.ExecuteAsync<User>(x => x.SaveUser(DataStore.CurrentUserView.User));
        }
    }
}
