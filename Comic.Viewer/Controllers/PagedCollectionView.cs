/*
 * Wraps a CollectionView in a StackLayout and fills it in batches of ItemDisplayCount, copying
 * source items into RenderedItems, which is the list the CollectionView actually shows. SetItems
 * rebuilds the inner CollectionView and calls AppendItem. AppendItem adds the next batch on the
 * main thread and re-attaches the Scrolled handler, so reaching the last rendered item loads
 * another batch. Once every item is rendered, it raises OnLastItemViewed instead. Selection runs
 * both ways: setting SelectedItem selects the matching rendered item, appending batches until it
 * is found, while a user selection writes back to SelectedItem, with internalChange telling the
 * two apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Comic.Viewer.Controllers {
    class PagedCollectionView : StackLayout {
        /// <summary>
        /// Bindings set values through the property system, not the CLR setter below. For them only
        /// ItemsSourceChanged runs, so no count caching or collection subscription happens.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable<object>), typeof(PagedCollectionView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: ItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(PagedCollectionView));

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object),typeof(PagedCollectionView), propertyChanged: SelectedItemChange);

        /// <summary>
        /// Source count at the last render. It decides whether a later collection change appends a
        /// batch or rebuilds the whole view.
        /// </summary>
        private int ItemSourceCount = 0;

        public DataTemplate ItemTemplate {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        private readonly LoaderIndicator LoaderIndicator = new LoaderIndicator();

        /// <summary>
        /// number of items to be stacked on the same row, the rest is downloaded to the collectionview one at a time when end reached 
        /// Default is Int32.MaxValue
        /// </summary>
        public int ItemDisplayCount { get; set; } = Int32.MaxValue;


        /// <summary>
        /// Define the number of items to be displayed on colomn 
        /// default 1
        /// </summary>
        public int DisplayItemsCountPerRow { get; set; } = 1;

        public int ItemSpacing { get; set; } = 0;

        public object SelectedItem {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public event EventHandler SelectedItemChanged;


        public event Func<object,object> GetBindableItem;
        public event EventHandler OnLastItemViewed;

        public IEnumerable<object> ItemsSource {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set
            {
                // Counted before SetValue because the propertyChanged callback runs SetItems
                // during that call.
                ItemSourceCount = value != null ? value.Count() : 0;
                SetValue(ItemsSourceProperty, value);
                if (value != null)
                {
                    // Only an instance whose own type is ObservableCollection<T> is subscribed. A
                    // subclass has a different runtime type and fails this test.
                    if (value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(ObservableCollection<>))
                    {
                        (value as INotifyCollectionChanged).CollectionChanged += (s, e) =>
                        {
                            // A clear, remove or replace within the wait rebuilds the view even when
                            // the collection ends up larger.
                            if (e.Action != NotifyCollectionChangedAction.Add) ItemSourceCount = Int32.MaxValue;
                            Helper.CreateTimer(this, () =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // Growth appends only the next batch, not every new item.
                                    // Example: 20 counted, 25 now, ItemDisplayCount 10 gives items
                                    // 20 to 24. Anything else rebuilds from scratch.
                                    if (ItemsSource.Count() > ItemSourceCount)
                                    {
                                    AppendItem();
                                    }else
                                    {
                                    SetItems();
                                }
                                    ItemSourceCount = ItemsSource.Count();
                                });
                                Helper.ClearTimer(this);
                            },800, false);
                           
                        };
                    }
                }
            }
        }
        /// <summary>
        /// One list is kept for the control's lifetime. SetItems clears it rather than replacing
        /// it. It holds GetBindableItem results, not necessarily the source objects.
        /// </summary>
        private ObservableCollection<object> RenderedItems = new ObservableCollection<object>();




        private static void ItemsSourceChanged(BindableObject bindable, object oldValue, object newValue) {
            ((PagedCollectionView)bindable).SetItems();
        }


        private static void SelectedItemChange(BindableObject bindable, object oldValue, object newValue)
        {
            ((PagedCollectionView)bindable).SelectionOfItem();
        }
        /// <summary>
        /// Looks SelectedItem up among rendered items, so it must equal a mapped item. If it is
        /// absent and more source items remain, appends a batch with triggerSelection, which calls
        /// back here. This repeats until the item is found or everything is rendered.
        /// </summary>
        private void SelectionOfItem()
        {

            if (SelectedItem != null)
            {
              int index = RenderedItems.IndexOf(SelectedItem);
              if (index < 0)
              {
                    if(RenderedItems.Count() < (ItemsSource?.Count() ?? 0))
                    {
                        AppendItem(true);
                    }
              }else
              {
                    // Set so the SelectionChanged handler neither writes back to SelectedItem nor
                    // raises SelectedItemChanged for this programmatic change.
                    internalChange = true;
                    CollectionView.SelectedItem = RenderedItems[index];
                    // Scrolls by item index, which is done only for a single-column layout.
                    if (DisplayItemsCountPerRow <= 1)
                    {
                        CollectionView.ScrollTo(index, animate: false);
                    }
                    internalChange = false;

                }

            }
        }

        /// <summary>
        /// Builds a fresh CollectionView each call, so handlers attached to the previous one go
        /// with it. The loader sits above the list and starts hidden.
        /// </summary>
        public void SetItems () {
            Children.Clear();

            Children.Add(LoaderIndicator);

            GridItemsLayout itemsLayout = new GridItemsLayout(DisplayItemsCountPerRow, ItemsLayoutOrientation.Vertical)
            {
                HorizontalItemSpacing = ItemSpacing,
                VerticalItemSpacing = ItemSpacing
            };
            CollectionView = new CollectionView()
            {
                ItemsLayout = itemsLayout,
            };
            
            CollectionView.ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems;
            CollectionView.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;


            CollectionView.SelectionMode = SelectionMode.Single;
            // A user selection copies to SelectedItem, which triggers SelectionOfItem, and then
            // raises SelectedItemChanged. A programmatic one is skipped, and the flag is reset
            // here as well.
            CollectionView.SelectionChanged += (sender, o) =>
            {
                if (!internalChange)
                {
                    SelectedItem = CollectionView.SelectedItem;
                    SelectedItemChanged?.Invoke(this, o);
                }else
                {
                    internalChange = false;
                }
              
            };
            CollectionView.ItemTemplate = ItemTemplate;

            Children.Add(CollectionView);
            LoaderIndicator.IsVisible = false;

            // Cleared before being reassigned so the first AppendItem starts from item zero.
            RenderedItems.Clear();
            CollectionView.ItemsSource = RenderedItems;

            AppendItem();
        }

       
               
        private CollectionView CollectionView;

        private bool internalChange = false;

        private void ListView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // Fires when the last rendered item becomes visible and no batch is pending.
            if (e.LastVisibleItemIndex >=  RenderedItems.Count - 1 && !LoaderIndicator.IsVisible )
            {
                AppendItem();
            }
        }

        public void AppendItem(bool triggerSelection = false)
        {
           
            // Detached so scrolling during a load cannot queue more appends. It is re-attached
            // only after a batch is added. In the early-return path it stays detached.
            CollectionView.Scrolled -= ListView_Scrolled;
            if (ItemsSource?.Any() == true)
            {
                if (ItemsSource.Count() <= RenderedItems.Count)
                {
                    // Raised with null event args on every call once nothing remains to render.
                    OnLastItemViewed?.Invoke(this, null);
                    return;
                }
                LoaderIndicator.IsVisible = true;
            
                // Returns at once. The batch is added later on the main thread, so callers cannot
                // rely on RenderedItems being updated on return.
                Task.Run(async () => {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Taken as it is added, so an append queued behind this one takes the next batch.
                        // Skip(-1) skips nothing, like Skip(0). Example: with 20 rendered and
                        // ItemDisplayCount 10, this takes items 20 to 29. The default Int32.MaxValue
                        // renders all items at once.
                        var items = ItemsSource.Skip(RenderedItems.Any() ? RenderedItems.Count : -1).Take(ItemDisplayCount).ToList();
                        foreach (var item in items)
                        {
                            // With no subscriber the source item is shown as is.
                            var bindableItem = GetBindableItem != null ? GetBindableItem(item) : item;
                            RenderedItems.Add(bindableItem);
                        }

                        LoaderIndicator.IsVisible = false;
                        CollectionView.Scrolled += ListView_Scrolled;

                        if (triggerSelection)
                        {
                        SelectionOfItem();
                        }

                    });
                    
                });
            }
        }
    }
}
