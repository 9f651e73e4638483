/*
 * Raises AdLoaded after the base OnAdLoaded runs, so callers can subscribe instead of subclassing.
 */
using System;
using Android.Gms.Ads;

namespace Comic.Viewer.Droid
{
    public class Adlistener : AdListener
    {
        public event Action AdLoaded;

        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            AdLoaded?.Invoke();
        }
    }
}
