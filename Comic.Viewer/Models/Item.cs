/*
 * A checkable view whose IsChecked is a bindable property. When the value changes, the
 * property-changed callback calls CheckedChanged with the item, so the owner is told about changes
 * made from code and from bindings.
 */
using Comic.Viewer.ViewModels;
using Xamarin.Forms;

namespace Comic.Viewer.Models
{
    public class Item : View
    {
        private static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(propertyName: "IsChecked",
                     returnType: typeof(bool),
                     declaringType: typeof(Item),
                     defaultValue: null,
                     defaultBindingMode: BindingMode.OneWay,
                     validateValue: null,
                     propertyChanged: (source, oValue, nValue) =>
                     {
                         (source as Item).CheckedChanged?.Invoke(source as Item);
                     },
                     propertyChanging: null,
                     coerceValue: null,
                     defaultValueCreator: null);

        /// <summary>
        /// This is a single callback field, not an event. Assigning it replaces any earlier
        /// handler, and while it is null nobody is notified.
        /// </summary>
        public System.Action<Item> CheckedChanged;

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Text and Name are plain properties, not bindable ones, so bindings to them get no change
        /// notice.
        /// </summary>
        public string Text { get; set; }

        public string Name { get; set; }
    }
}
