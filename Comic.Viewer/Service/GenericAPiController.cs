using Comic.Modols;
using Comic.Modols.Interface;
using Comic.Modols.Interface.API;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Comic.Viewer.Service
{
    public class GenericAPiController : Wrapper
    {
        private Translator _translator;

        public GenericAPiController(Translator translator)
        {
            _translator = translator;
        }

        private static object objectLocker = new object();



        public Serie GetSerieByIdentifier(string id)
        {
            lock (objectLocker)
            {
                return DataStore.Db.Execute((Expression<System.Func<IDbController, IEnumerable<Serie>>>)(x => x.GetSerieByIdentifier(id, _translator))).FirstOrDefault();
            }
        }

        public List<W_WorldData> AutoFill(string query)
        {
            lock (objectLocker)
            {
                if (_translator == Translator.ReadLightNovel || _translator == Translator.FullNovelTranslator)
                {
                    return DataStore.Wuxiaworld.Execute((Expression<System.Func<IWuxiaworldController, List<W_WorldData>>>)(x => x.AutoFill(query)));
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
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute((Expression<System.Func<IWuxiaworldController, string>>)(x => x.GetChapterContent(chapterId)));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute((Expression<System.Func<IBoxNovelController, string>>)(x => x.GetChapterContent(chapterId)));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute((Expression<System.Func<INovelOverController, string>>)(x => x.GetChapterContent(chapterId)));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute((Expression<System.Func<IFullNovelController, string>>)(x => x.GetChapterContent(chapterId)));
                    default:
                        return DataStore.IWuxiaworldCo.Execute((Expression<System.Func<IWuxiaworldCoController, string>>)(x => x.GetChapterContent(chapterId)));
                }
            }
        }

        public W_WorldData GetChapterInfo(string id, string title)
        {
            lock (objectLocker)
            {
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute((Expression<System.Func<IWuxiaworldController, W_WorldData>>)(x => x.GetChapterInfo(id, title)));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute((Expression<System.Func<IBoxNovelController, W_WorldData>>)(x => x.GetChapterInfo(id, title)));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute((Expression<System.Func<INovelOverController, W_WorldData>>)(x => x.GetChapterInfo(id, title)));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute((Expression<System.Func<IFullNovelController, W_WorldData>>)(x => x.GetChapterInfo(id, title)));
                    default:
                        return DataStore.IWuxiaworldCo.Execute((Expression<System.Func<IWuxiaworldCoController, W_WorldData>>)(x => x.GetChapterInfo(id, title)));
                }
            }
        }

        public Dictionary<string, string> GetGenres()
        {
            lock (objectLocker)
            {
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute((Expression<System.Func<IWuxiaworldController, Dictionary<string, string>>>)(x => x.GetGenres()));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute((Expression<System.Func<IBoxNovelController, Dictionary<string, string>>>)(x => x.GetGenres()));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute((Expression<System.Func<INovelOverController, Dictionary<string, string>>>)(x => x.GetGenres()));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute((Expression<System.Func<IFullNovelController, Dictionary<string, string>>>)(x => x.GetGenres()));
                    default:
                        return DataStore.IWuxiaworldCo.Execute((Expression<System.Func<IWuxiaworldCoController, Dictionary<string, string>>>)(x => x.GetGenres()));
                }
            }
        }

        public List<W_WorldData> Latest(int pageNumber = 1)
        {
            lock (objectLocker)
            {
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute((Expression<System.Func<IWuxiaworldController, List<W_WorldData>>>)(x => x.Latest(pageNumber)));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute((Expression<System.Func<IBoxNovelController, List<W_WorldData>>>)(x => x.Latest(pageNumber)));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute((Expression<System.Func<INovelOverController, List<W_WorldData>>>)(x => x.Latest(pageNumber)));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute((Expression<System.Func<IFullNovelController, List<W_WorldData>>>)(x => x.Latest(pageNumber)));
                    default:
                        return DataStore.IWuxiaworldCo.Execute((Expression<System.Func<IWuxiaworldCoController, List<W_WorldData>>>)(x => x.Latest(pageNumber)));
                }
            }
        }

        public List<W_WorldData> Search(W_WorldSearchFilter w_WorldSearchFilter, int pageNumber, int totalPerPage)
        {
            lock (objectLocker)
            {
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute((Expression<System.Func<IWuxiaworldController, List<W_WorldData>>>)(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage)));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute((Expression<System.Func<IBoxNovelController, List<W_WorldData>>>)(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage)));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute((Expression<System.Func<INovelOverController, List<W_WorldData>>>)(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage)));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute((Expression<System.Func<IFullNovelController, List<W_WorldData>>>)(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage)));
                    default:
                        return DataStore.IWuxiaworldCo.Execute((Expression<System.Func<IWuxiaworldCoController, List<W_WorldData>>>)(x => x.Search(w_WorldSearchFilter, pageNumber, totalPerPage)));
                }
            }
        }

        public IEnumerable<W_WordDataUpdate> GetFavoritUpdates()
        {
            lock (objectLocker)
            {
                return DataStore.Db.Execute((Expression<System.Func<IDbController, IEnumerable<W_WordDataUpdate>>>)(x => x.GetFavoritUpdates()));
            }
        }

        public ComicCollection GetComic()
        {
            lock (objectLocker)
            {
                return DataStore.Db.Execute((Expression<System.Func<IDbController, Modols.Modols.ComicCollection>>)(x => x.GetComic(_translator)));
            }
        }

        public W_WordDataUpdate SerieUpdates(string id, bool notifier = false)
        {
            lock (objectLocker)
            {
                switch (_translator)
                {
                    case Translator.ReadLightNovel:
                        return DataStore.Wuxiaworld.Execute((Expression<System.Func<IWuxiaworldController, W_WordDataUpdate>>)(x => x.SerieUpdates(id, notifier)));
                    case Translator.BoxNovelDotCom:
                        return DataStore.BoxNovel.Execute((Expression<System.Func<IBoxNovelController, W_WordDataUpdate>>)(x => x.SerieUpdates(id, notifier)));
                    case Translator.NovelOver:
                        return DataStore.NovelOver.Execute((Expression<System.Func<INovelOverController, W_WordDataUpdate>>)(x => x.SerieUpdates(id, notifier)));
                    case Translator.FullNovelTranslator:
                        return DataStore.IFullNovel.Execute((Expression<System.Func<IFullNovelController, W_WordDataUpdate>>)(x => x.SerieUpdates(id, notifier)));
                    default:
                        return DataStore.IWuxiaworldCo.Execute((Expression<System.Func<IWuxiaworldCoController, W_WordDataUpdate>>)(x => x.SerieUpdates(id, notifier)));
                }
            }
        }

    }
}
