/*
 * Row data for a chapter. Name and ChapterId are plain properties and do not notify. Completed and
 * IsLocked are bindable, so a row redraws when they change.
 */
using Xamarin.Forms;

namespace Comic.Viewer.ViewModels
{
    /// <summary>
    /// A chapter as the chapter lists show it.
    /// </summary>
    public class ChapterRenderer : BindableObject
    {
        private static readonly BindableProperty CompletedProperty = BindableProperty.Create("Completed", typeof(bool), typeof(ChapterRenderer), false);
        /// <summary>
        /// Chapters start locked (default true) until IsLocked is set to false.
        /// </summary>
        private static readonly BindableProperty IsLockedProperty = BindableProperty.Create("IsLocked", typeof(bool), typeof(ChapterRenderer), true);

        public string Name { get; set; }

        public string ChapterId { get; set; }

        public bool Completed
        {
            get { return (bool)GetValue(CompletedProperty); }
            set { SetValue(CompletedProperty, value); }
        }

        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }
    }
}
