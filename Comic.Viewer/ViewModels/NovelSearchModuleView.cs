/*
 * Backs a novel search screen whose bound filter lists for reading state, genres and tags are
 * built in the constructor, each with a change handler that resets to the first page and reruns
 * the shared Search action. Search turns the checked items and Text into a W_WorldSearchFilter,
 * queries the translator's wrapper on a background task and posts the results into SearchResult on
 * the main thread. NextPage and Text edits go through Helper.CreateTimer before searching, and for
 * ReadLightNovel a Text edit fills AutoFillTexts from AutoFill instead. Handlers do nothing until
 * the constructor sets its initialized flag at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Comic.Modols;
using Comic.Modols.Modols;
using Comic.Viewer.Controllers;
using Comic.Viewer.Models;
using Comic.Viewer.Service;
using Xamarin.Forms;

namespace Comic.Viewer.ViewModels
{
	public class NovelSearchModuleView : LoaderIndicator
	{
    /// <summary>
    /// Maps genre display text to the value sent in the filter; the value becomes each genre Item's
    /// Name.
    /// </summary>
    public Dictionary<string, string> GenresDic;
    private static readonly BindableProperty GenresProperty = BindableProperty.Create(
    propertyName: "Genres",
    returnType: typeof(ObservableCollection<Item>),
    declaringType: typeof(NovelSearchModuleView),
    defaultValue: null, propertyChanged: null);

    public ObservableCollection<Item> Genres
    {
      get { return (ObservableCollection<Item>)GetValue(GenresProperty); }
      set { SetValue(GenresProperty, value); }
    }

    private static readonly BindableProperty FilterSearchProperty = BindableProperty.Create(
    propertyName: "FilterSearch",
    returnType: typeof(bool),
    declaringType: typeof(NovelSearchModuleView),
    defaultValue: null, propertyChanged: null);

    public bool FilterSearch
    {
      get { return (bool)GetValue(FilterSearchProperty); }
      set { SetValue(FilterSearchProperty, value); }
    }

    private static readonly BindableProperty StatesProperty = BindableProperty.Create(
    propertyName: "States",
    returnType: typeof(ObservableCollection<Item>),
    declaringType: typeof(NovelSearchModuleView),
    defaultValue: null, propertyChanged: null);

    public ObservableCollection<Item> States
    {
      get { return (ObservableCollection<Item>)GetValue(StatesProperty); }
      set { SetValue(StatesProperty, value); }
    }

    private static readonly BindableProperty SearchTagsProperty = BindableProperty.Create(
    propertyName: "SearchTags",
    returnType: typeof(ObservableCollection<Item>),
    declaringType: typeof(NovelSearchModuleView),
    defaultValue: null, propertyChanged: null);

    public ObservableCollection<Item> SearchTags
    {
      get { return (ObservableCollection<Item>)GetValue(SearchTagsProperty); }
      set { SetValue(SearchTagsProperty, value); }
    }


    /// <summary>
    /// Page 1 replaces its contents and later pages append to it.
    /// </summary>
    public ObservableCollection<W_WorldData> SearchResult { get; set; } = new ObservableCollection<W_WorldData>();

    private static readonly BindableProperty TextProperty = BindableProperty.Create(
    propertyName: "Text",
    returnType: typeof(string),
    declaringType: typeof(NovelSearchModuleView),
    defaultValue: null, propertyChanged: TextPropertyChanged);

    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    private static readonly BindableProperty AutoFillTextsProperty = BindableProperty.Create(
    propertyName: "AutoFillTexts",
    returnType: typeof(List<W_WorldData>),
    declaringType: typeof(NovelSearchModuleView),
    defaultValue: new List<W_WorldData>(), propertyChanged: null);

    public List<W_WorldData> AutoFillTexts
    {
      get { return (List<W_WorldData>)GetValue(AutoFillTextsProperty); }
      set { SetValue(AutoFillTextsProperty, value); }
    }

    /// <summary>
    /// Starts at 1; every filter change resets it so the next result set replaces the list instead
    /// of appending.
    /// </summary>
    public int PageNumber { get; set; } = 1;
    private Translator _translator;
    public Action Search { get; }
		public NovelSearchModuleView(Translator translator)
		{
      _translator = translator;

      var initialized = false;
      Search = () =>
      {
        // Both conditions must hold, so nothing is searched during construction or while
        // FilterSearch is false.
        if (!FilterSearch || !initialized) return;
        IsVisible = true;
        bool? active = null;
        // Every checked state is looked at, and a later match overwrites an earlier one; with only
        // "Any" checked, active stays null and no state filter applies.
        foreach (var state in States)
        {
          if (state.IsChecked && state.Text == "Completed") active = false;
          if (state.IsChecked && state.Text == "OnGoing") active = true;
        }

        var filter = new W_WorldSearchFilter()
        {
          SearchTags = SearchTags.Where(x => x.IsChecked).Select(x =>(W_WorldTags) Enum.Parse(typeof(W_WorldTags),x.Text)).ToList(),
          Genres = string.IsNullOrEmpty(Text)?Genres.Where(x => x.IsChecked).Select(x => x.Name).ToList():new List<string>(),
          Active = active,
          SearchFor = translator == Translator.ReadLightNovel? null : Text
        };

        // The request runs off the UI thread. Result changes are posted back to the main thread
        // because SearchResult is bound to the view, by the page asked for here.
        var page = PageNumber;
        Task.Run(async () =>
        {
          try
          {
            var data = Helper.GetWrapper(translator).Search(filter, page, 300);
            Device.BeginInvokeOnMainThread(() =>
            {
              // Clearing only for the first page lets NextPage add its results below the earlier
              // ones.
              if(page <= 1) SearchResult.Clear();
              foreach (var novel in data)
              {
                // Names are trimmed before display, so stray whitespace from the source does not
                // show.
                novel.Name = novel.Name.Trim();
                SearchResult.Add(novel);
              }
              IsVisible = false;
            });
          }
          catch (Exception)
          {
            // The indicator is hidden on failure too, leaving the earlier results in place.
            Device.BeginInvokeOnMainThread(() => IsVisible = false);
          }
        });
      };

      var calculating = false;
      Action<Item> stateChanged = (item) =>
      {

        // The calculating flag stops nested runs: if unchecking the other states calls this
        // handler again, those calls return at once and one search runs.
        if (calculating || !initialized) return;
        PageNumber = 1;
        calculating = true;
        // Checking one state unchecks the rest, so at most one is active; unchecking only reruns
        // the search.
        if (item.IsChecked)
        {
          States.Where(x => x.Text != item.Text).ToList().ForEach(x =>
          {
            x.IsChecked = false;
          });
        }
        Search();
        calculating = false;
      };
      States = new ObservableCollection<Item>(new List<Item>
      {
        new Item
          {
            // "Any" starts checked, which leaves Active null in the first filter.
            Text = "Any",
            IsChecked = true,
            CheckedChanged = stateChanged
          },
          new Item
          {
            Text = "OnGoing",
            CheckedChanged = stateChanged
          },
          new Item
          {
            Text = "Completed",
            CheckedChanged = stateChanged
          }
      });

      GenresDic = Helper.GetWrapper(translator).GetGenres();
      // Search itself checks initialized, so this handler needs no guard of its own.
      Action<Item> genresChanged = (item) =>
      {
        PageNumber = 1;
        Search();
      };
      Genres = new ObservableCollection<Item>(GenresDic.Select(x => new Item
        {
          Text = x.Key,
          Name = x.Value,
          CheckedChanged = genresChanged
        })
        .ToList());

      Action<Item> searchTagsChanged = (item) =>
      {
        PageNumber = 1;
        Search();
      };
      // One item per W_WorldTags name, so Enum.Parse in Search turns each checked Text back into
      // its enum value.
      SearchTags = new ObservableCollection<Item>(
        Enum.GetNames(typeof(W_WorldTags))
        .Select(x => new Item
        {
          Text = x,
          CheckedChanged = searchTagsChanged
        })
        .ToList()
      );


      ((INotifyPropertyChanged)Genres).PropertyChanged += (sender, e) =>
        {
          // ObservableCollection raises PropertyChanged for Count and the indexer when items are
          // added or removed, not when an item's IsChecked changes.
          Search();
        };



      SearchResult.Clear();
      // Set last so the setup above cannot start a search.
      initialized = true;
      IsVisible = false;

    }

    public void NextPage()
    {
      IsVisible = true;
      // PageNumber is raised inside the callback, and Search reads it then, so the request asks
      // for the next page and its results are appended.
      Helper.CreateTimer(this, () =>
      {
        PageNumber++;
        Device.BeginInvokeOnMainThread(() =>
        {
          Search();
          IsVisible = false;
        });
      }, 500, false);
    }

    private static void FilterSearchPropertyChanged(BindableObject module, object v1, object v2)
    {
      var m = module as NovelSearchModuleView;
      if (m.FilterSearch && m.SearchResult == null) m.Search();
    }

    private static void TextPropertyChanged(BindableObject source, object v1, object v2)
    {
      var module = source as NovelSearchModuleView;
      // Texts of one character or none do not start a search; "ab" passes, "a" does not.
      if(module.Text.Length > 1)module.IsVisible = true;
      Helper.CreateTimer(module, () =>
     {
       // Text is checked again inside the callback because it may have changed since this handler
       // ran.
       if (module.Text.Length > 1)
       {
         module.PageNumber = 1;
         module.IsVisible = true;
         if (module._translator == Translator.ReadLightNovel)
         {
           // For ReadLightNovel the text fills AutoFillTexts rather than SearchResult, and no page
           // is fetched.
           var data = DataStore.Wuxiaworld.Execute(x => x.AutoFill(module.Text));
           Device.BeginInvokeOnMainThread(() =>
           {
             module.AutoFillTexts = data;
             module.IsVisible = false;
           });
         }
         else module.Search();
       }
     }, 3000, false);

    }
  }
}
