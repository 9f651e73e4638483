/*
 * Sends content requests to one of several remote sources in DataStore, chosen by the translator
 * given to the constructor, and sends saved-data requests to DataStore.Db. Every public method
 * runs inside one static lock, so calls from all instances and threads run one at a time. The
 * source-specific methods share the same switch: four translators map to their own sources, and
 * any other value falls through to IWuxiaworldCo. Results are returned as the sources give them,
 * with no caching here.
 */
using Comic.Modols;
using Comic.Modols.Interface;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using System.Collections.Generic;
using System.Linq;

namespace Comic.Viewer.Service
{
    public class GenericAPiController : Wrapper
    {
        /// <summary>
        /// Only the constructor sets this field. It chooses the source for every switch below and
        /// is also passed to the Db queries for series and comics.
        /// </summary>
        private Translator _translator;

        public GenericAPiController(Translator translator)
        {
            _translator = translator;
        }

        /// <summary>
        /// This lock is static, so every controller instance shares it. A slow request for one
        /// translator blocks all other calls, including quick Db reads.
        /// </summary>
        private static object objectLocker = new object();



        public Serie GetSerieByIdentifier(string id)
        {
            lock (objectLocker)
            {
                // FirstOrDefault returns null when no series matches the identifier and
                // translator, and it ignores any further matches.
                return DataStore.Db.Execute(x => x.GetSerieByIdentifier(id, _translator)).FirstOrDefault();
            }
        }

        public List<W_WorldData> AutoFill(string query)
        {
            lock (objectLocker)
            {
                // Only these two translators get autofill, and both read from the Wuxiaworld
                // source. Every other translator gets a new empty list without any remote call.
                if (_translator == Translator.ReadLightNovel || _translator == Translator.FullNovelTranslator)
                {
                    return DataStore.Wuxiaworld.Execute(x => x.AutoFill(query));
                }
                else
                {
                    return new List<W_WorldData>();
                }
            }
        }

        public string GetChapterContent(string chapterId)
        {
            lock (objectLocker)
            {
                // Each case picks the source for the translator. The default branch covers every
                // Translator value not named here, so adding a translator without adding a case
                // sends its requests to IWuxiaworldCo.
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute(x => x.GetChapterContent(chapterId));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute(x => x.GetChapterContent(chapterId));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute(x => x.GetChapterContent(chapterId));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute(x => x.GetChapterContent(chapterId));
                    default:
                        return DataStore.IWuxiaworldCo.Execute(x => x.GetChapterContent(chapterId));
                }
            }
        }

        public W_WorldData GetChapterInfo(string id, string title)
        {
            lock (objectLocker)
            {
                // The id and title are forwarded to the chosen source unchanged. The same
                // translator-to-source mapping as GetChapterContent applies.
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute(x => x.GetChapterInfo(id, title));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute(x => x.GetChapterInfo(id, title));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute(x => x.GetChapterInfo(id, title));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute(x => x.GetChapterInfo(id, title));
                    default:
                        return DataStore.IWuxiaworldCo.Execute(x => x.GetChapterInfo(id, title));
                }
            }
        }

        public Dictionary<string, string> GetGenres()
        {
            lock (objectLocker)
            {
                // The genre dictionary comes straight from the chosen source. What its keys and
                // values mean is up to that source.
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute(x => x.GetGenres());
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute(x => x.GetGenres());
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute(x => x.GetGenres());
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute(x => x.GetGenres());
                    default:
                        return DataStore.IWuxiaworldCo.Execute(x => x.GetGenres());
                }
            }
        }

        /// <summary>
        /// pageNumber defaults to 1 and is passed on unchanged. How pages are counted is decided by
        /// the source.
        /// </summary>
        public List<W_WorldData> Latest(int pageNumber = 1)
        {
            lock (objectLocker)
            {
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute(x => x.Latest(pageNumber));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute(x => x.Latest(pageNumber));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute(x => x.Latest(pageNumber));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute(x => x.Latest(pageNumber));
                    default:
                        return DataStore.IWuxiaworldCo.Execute(x => x.Latest(pageNumber));
                }
            }
        }

        public List<W_WorldData> Search(W_WorldSearchFilter w_WorldSearchFilter, int pageNumber, int totalPerPage)
        {
            lock (objectLocker)
            {
                // The filter and paging values are forwarded as they are. Page numbers and page
                // sizes are not checked at this layer.
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage));
                    default:
                        return DataStore.IWuxiaworldCo.Execute(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage));
                }
            }
        }

        public IEnumerable<W_WordDataUpdate> GetFavoritUpdates()
        {
            lock (objectLocker)
            {
                // Favorite updates come from the Db whatever the current translator is.
                return DataStore.Db.Execute(x => x.GetFavoritUpdates());
            }
        }

        public ComicCollection GetComic()
        {
            lock (objectLocker)
            {
                // Unlike the favorites query, this Db call receives the current translator.
                return DataStore.Db.Execute(x => x.GetComic(_translator));
            }
        }

        public W_WordDataUpdate SerieUpdates(string id, bool notifier = false)
        {
            lock (objectLocker)
            {
                // notifier defaults to false and is forwarded unchanged to the source chosen for
                // the translator.
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute(x => x.SerieUpdates(id, notifier));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute(x => x.SerieUpdates(id, notifier));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute(x => x.SerieUpdates(id, notifier));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute(x => x.SerieUpdates(id, notifier));
                    default:
                        return DataStore.IWuxiaworldCo.Execute(x => x.SerieUpdates(id, notifier));
                }
            }
        }

    }
}
