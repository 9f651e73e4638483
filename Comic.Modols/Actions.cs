using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using System;
using System.Text.RegularExpressions;

namespace Comic.Modols
{
    /// <summary>
    /// The five novel sources.
    /// </summary>
    public enum Translator
    {
        BoxNovelDotCom,
        NoveLive,
        NovelOver,
        ReadLightNovel,
        FullNovelTranslator
    }

    public class Logger { }

    public static class Actions
    {
        /// <summary>
        /// The app's API server, from the setting COMIC_API_URL.
        /// </summary>
        public static readonly string ApiBaseUrl = Environment.GetEnvironmentVariable("COMIC_API_URL") ?? "http://127.0.0.1:5000";

        public static readonly object Locker = new object();

        public static IHtmlDocument ParseHtml(string html) => new HtmlParser().ParseDocument(html ?? "");

        /// <summary>
        /// Each run of white space becomes one space.
        /// </summary>
        public static string ClearStringSpace(string text) => Regex.Replace(text ?? "", @"\s+", " ").Trim();
    }
}
