/*
 * Holds the lists the browse views bind to: one ObservableCollection of novels per Translator, all
 * created in the constructor, plus the favourite rows. Load appends a ComicCollection to one
 * source's list and then calls OnChange once. Add appends a single novel without calling it.
 * HomeMenuItem pairs a menu destination with its title for App's menu.
 */
using Comic.Modols;
using Comic.Modols.Modols;
using Comic.Viewer.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Comic.Viewer.Models
{
    public class DataStartCollections
    {
        public Action OnChange { get; set; }

        public Dictionary<Translator, ObservableCollection<W_WorldData>> Data { get; set; } = new Dictionary<Translator, ObservableCollection<W_WorldData>>();

        public DataStartCollections() 
        {
            // One list per Translator member; a member with no line here makes Load, Add and
            // GetItems throw KeyNotFoundException.
            Data.Add(Translator.BoxNovelDotCom, new ObservableCollection<W_WorldData>());
            Data.Add(Translator.NoveLive, new ObservableCollection<W_WorldData>());
            Data.Add(Translator.NovelOver, new ObservableCollection<W_WorldData>());
            Data.Add(Translator.ReadLightNovel, new ObservableCollection<W_WorldData>());
            Data.Add(Translator.FullNovelTranslator, new ObservableCollection<W_WorldData>());
        }

        public ObservableCollection<FavoritItemView> FavoritNovels { get; set; } = new ObservableCollection<FavoritItemView>();

        /// <summary>
        /// Appends without clearing, so loading the same updates twice duplicates the rows.
        /// </summary>
        public void LoadFavorits(IEnumerable<W_WordDataUpdate> w_WordDataUpdates)
        {
            foreach (var entity in w_WordDataUpdates)
            {
                FavoritNovels.Add(new FavoritItemView(entity));
            }
        }

        public void Load(Translator translator, ComicCollection comicCollection)
        {
            foreach (var entity in comicCollection.Data)
            {
                // Each item is added separately, so bound views get one change notification per
                // novel before OnChange runs.
                Data[translator].Add(entity);
            }
            OnChange?.Invoke();
        }

        public ObservableCollection<W_WorldData> GetItems(Translator translator)
        {
            // Returns the live collection, so a view bound to it sees later Load and Add calls.
            return Data[translator];
        }

        public void Add(Translator translator, W_WorldData w_WorldData)
        {
            Data[translator].Add(w_WorldData);
        }
    }

    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }
    }
}
