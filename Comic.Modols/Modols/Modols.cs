/*
 * Data shapes for a source's novels as ISourceController returns them: a novel with cover,
 * description, chapters and genres, a chapter entry, a wrapper list, the search filter and a
 * favourite's update record. Every collection property starts empty, so callers can add to it or
 * enumerate it without null checks.
 */
using Comic.Modols.Modols.DbLibrary;
using System.Collections.Generic;

namespace Comic.Modols.Modols
{
    public class W_WorldData
    {
        public string Name { get; set; }

        public string Cover { get; set; }

        /// <summary>
        /// NovelDetaljModuleView passes this to the source wrapper's GetSerieByIdentifier to find
        /// the stored Serie.
        /// </summary>
        public string QueryName { get; set; }

        public string Description { get; set; }

        public List<Chapter> Chapters { get; set; } = new List<Chapter>();

        public int Total_Chapters { get; set; }

        public List<string> Genres { get; set; } = new List<string>();

        public string Language { get; set; }
    }

    public class Chapter
    {
        public string Name { get; set; }

        public string ChapterUrl { get; set; }

        public string Id { get; set; }

        public Translator Tranlsator { get; set; }

        public decimal ChapterNumber { get; set; }
    }

    /// <summary>
    /// Genre names and the values a source searches by.
    /// </summary>
    public class MangaGenre : Dictionary<string, string> { }

    public class ComicCollection
    {
        /// <summary>
        /// DataStartCollections.Load appends these entries to one source's list.
        /// </summary>
        public List<W_WorldData> Data { get; set; } = new List<W_WorldData>();
    }

    public enum W_WorldTags
    {
        Original,
        Translated,
        Popular
    }

    public class W_WorldSearchFilter
    {
        public List<W_WorldTags> SearchTags { get; set; } = new List<W_WorldTags>();

        public List<string> Genres { get; set; } = new List<string>();

        /// <summary>
        /// True: ongoing, false: completed, null: any.
        /// </summary>
        public bool? Active { get; set; }

        public string SearchFor { get; set; }
    }

    public class W_WordDataUpdate
    {
        /// <summary>
        /// Typed as UserFavorit, so FavoritItemView can keep it as a plain Serie.
        /// </summary>
        public UserFavorit Serie { get; set; }

        public int NewChapters { get; set; }

        /// <summary>
        /// Progress text; FavoritItemView.UpdateProgress sets it as "Chapter N of M".
        /// </summary>
        public string Current { get; set; }
    }
}
