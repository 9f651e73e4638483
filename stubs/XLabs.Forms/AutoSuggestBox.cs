// Stand-in for dotMorten.Xamarin.Forms.AutoSuggestBox (not served here): the one type the code names.
using System;

namespace dotMorten.Xamarin.Forms
{
    public class AutoSuggestBoxQuerySubmittedEventArgs : EventArgs
    {
    }
}
