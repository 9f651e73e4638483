/*
 * A ScrollView around a single StackLayout used as a bindable layout. ItemsSource and ItemTemplate
 * are forwarded to the stack through BindableLayout whenever they change. ListOrientation sets the
 * stack direction and the scroll direction together.
 */
using System.Collections;
using Xamarin.Forms;

namespace Comic.Viewer.Controllers
{
    /// <summary>
    /// A scrolling row (or column) of ItemsSource, each item through ItemTemplate.
    /// </summary>
    public class HorizontalList : ScrollView
    {
        /// <summary>
        /// Forwarded only in propertyChanged, which does not run for the default null, so the stack
        /// sees a source only once one is set.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(HorizontalList), null,
            propertyChanged: (b, o, n) => BindableLayout.SetItemsSource(((HorizontalList)b)._items, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(HorizontalList), null,
            propertyChanged: (b, o, n) => BindableLayout.SetItemTemplate(((HorizontalList)b)._items, (DataTemplate)n));

        private readonly StackLayout _items = new StackLayout();

        public HorizontalList()
        {
            Content = _items;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Keeps the stack and scroll directions matched; setting the inherited Orientation
        /// directly would let them differ.
        /// </summary>
        public StackOrientation ListOrientation
        {
            get { return _items.Orientation; }
            set
            {
                _items.Orientation = value;
                // Horizontal stacking scrolls sideways; Vertical scrolls up and down.
                Orientation = value == StackOrientation.Horizontal ? ScrollOrientation.Horizontal : ScrollOrientation.Vertical;
            }
        }
    }
}
