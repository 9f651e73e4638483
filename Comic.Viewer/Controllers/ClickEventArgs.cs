using System;

namespace Comic.Viewer.Controllers
{
    /// <summary>
    /// What the page's script sent: the clicked element, or the scroll position.
    /// </summary>
    public class ClickEventArgs : EventArgs
    {
        public string Element { get; set; }
    }

    public enum PageOrientation
    {
        Vertical,
        Horizontal
    }
}
