// Stand-in for the Sharpnado.Presentation.Forms package (not served here): TabHostView, BottomTabItem
// and ViewSwitcher as plain Forms layouts, with the members the XAML uses.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews.Tabs
{
    /// <summary>
    /// Rebuilds the tab controls as plain Forms layouts. TabHostView sets its SelectedIndex from a
    /// tap on one of its children, marks the matching BottomTabItem selected and raises
    /// SelectedTabIndexChanged. ViewSwitcher shows only its child at its own SelectedIndex.
    /// </summary>
    public enum ShadowType
    {
        None,
        Top,
        Bottom
    }

    /// <summary>
    /// A row of tabs; tapping one selects it.
    /// </summary>
    [ContentProperty(nameof(Tabs))]
    public class TabHostView : StackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabHostView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TabHostView)b).Select((int)n));

        public event System.EventHandler<SelectedPositionChangedEventArgs> SelectedTabIndexChanged;

        public TabHostView()
        {
            Orientation = StackOrientation.Horizontal;
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// Only stored in this stub, which draws no shadow, unlike Sharpnado, which draws one by
        /// ShadowType.
        /// </summary>
        public ShadowType ShadowType { get; set; }

        public IList<View> Tabs => Children;

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => SelectedIndex = Children.IndexOf((View)child);
            ((View)child).GestureRecognizers.Add(tap);
        }

        private void Select(int index)
        {
            foreach (var tab in Children.OfType<BottomTabItem>())
                tab.IsSelected = Children.IndexOf(tab) == index;
            SelectedTabIndexChanged?.Invoke(this, new SelectedPositionChangedEventArgs(index));
        }
    }

    public class BottomTabItem : ContentView
    {
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(BottomTabItem), false);

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Neither the label nor the icon is drawn in this stub, unlike Sharpnado's tab item, which
        /// shows both.
        /// </summary>
        public string Label { get; set; }

        public ImageSource IconImageSource { get; set; }

        // Bindable, since the XAML sets them through styles.
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(BottomTabItem), Color.Default);

        public static readonly BindableProperty UnselectedLabelColorProperty = BindableProperty.Create(nameof(UnselectedLabelColor), typeof(Color), typeof(BottomTabItem), Color.Default);

        public static readonly BindableProperty LabelSizeProperty = BindableProperty.Create(nameof(LabelSize), typeof(double), typeof(BottomTabItem), 14d);

        public Color SelectedTabColor
        {
            get => (Color)GetValue(SelectedTabColorProperty);
            set => SetValue(SelectedTabColorProperty, value);
        }

        public Color UnselectedLabelColor
        {
            get => (Color)GetValue(UnselectedLabelColorProperty);
            set => SetValue(UnselectedLabelColorProperty, value);
        }

        public double LabelSize
        {
            get => (double)GetValue(LabelSizeProperty);
            set => SetValue(LabelSizeProperty, value);
        }
    }

    /// <summary>
    /// Shows only the child at SelectedIndex.
    /// </summary>
    public class ViewSwitcher : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(ViewSwitcher), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ViewSwitcher)b).Show());

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// Ignored in this stub, unlike Sharpnado, which animates the change of view when it is
        /// set.
        /// </summary>
        public bool Animate { get; set; }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            Show();
        }

        private void Show()
        {
            for (var i = 0; i < Children.Count; i++)
                Children[i].IsVisible = i == SelectedIndex;
        }
    }
}
