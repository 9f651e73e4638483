using System;

namespace Comic.Modols
{
    public enum XamlType
    {
        Update,
        Search
    }
}

namespace Comic.Modols.Attributes
{
    /// <summary>
    /// The view that shows the given sources' latest novels (Update) or their search (Search).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class XamlView : Attribute
    {
        public XamlType XamlType { get; }

        public Translator[] Translator { get; }

        public XamlView(XamlType xamlType, params Translator[] translator)
        {
            XamlType = xamlType;
            Translator = translator;
        }
    }

    /// <summary>
    /// The resource key a class is registered under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ClassKey : Attribute
    {
        public string Key { get; }

        public ClassKey(string key)
        {
            Key = key;
        }
    }
}
