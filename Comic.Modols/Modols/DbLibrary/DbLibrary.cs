/*
 * Plain data classes for the user's stored data as IDbController exchanges it: a user with token,
 * coins and type, a serie with its chapter list and reading position, per-chapter settings, and
 * key/value application settings. They hold no logic. UserFavorit reuses every Serie field and
 * only adds a JSON-ignored self-reference.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Comic.Modols.Modols.DbLibrary
{
    public enum UserType
    {
        User,
        Havely,
        Premium
    }

    public class User
    {
        public long Id { get; set; }

        public string Email { get; set; }

        public string Picture { get; set; }

        public string Token { get; set; }

        public decimal DownloadCoins { get; set; }

        public UserType UserType { get; set; }

        public long? LastReadedWuxiaworld { get; set; }

        public Translator? SourceSelector { get; set; }
    }

    public class Serie
    {
        public long Id { get; set; }

        public string SerieName { get; set; }

        public string Query { get; set; }

        public string ImageUrl { get; set; }

        public Translator Translator { get; set; }

        /// <summary>
        /// Starts empty, so code such as FavoritItemView can read Chapters.Count without a null
        /// check.
        /// </summary>
        public List<ChapterSettings> Chapters { get; set; } = new List<ChapterSettings>();

        /// <summary>
        /// Zero-based: FavoritItemView shows index 4 of a 20-chapter serie as "Chapter 5 of 20".
        /// </summary>
        public int CurrentChapterIndex { get; set; }

        public float Scale { get; set; }

        public string BackColor { get; set; }

        public decimal ScrollY { get; set; }
    }

    /// <summary>
    /// A serie in the user's favourites.
    /// </summary>
    public class UserFavorit : Serie
    {
        /// <summary>
        /// Returns the object itself; without JsonIgnore, Newtonsoft would meet a self-referencing
        /// loop when serializing a favourite.
        /// </summary>
        [JsonIgnore]
        public Serie Serie => this;
    }

    public class ChapterSettings
    {
        public long Serie_Id { get; set; }

        public string Chapter { get; set; }

        public string Title { get; set; }

        public bool Completed { get; set; }

        public bool Unlocked { get; set; }

        public bool IsNewAdded { get; set; }

        public decimal ScrollY { get; set; }
    }

    public class ApplicationSettings
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
