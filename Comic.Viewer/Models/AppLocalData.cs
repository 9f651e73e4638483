/*
 * Holds local app state: a review flag and one series collection created in the constructor.
 */
using Comic.Modols;
using Comic.Modols.Interface.API;
using Comic.Modols.Modols;
using Comic.Viewer.ViewModels;
using Xamarin.Forms;

namespace Comic.Viewer.Models
{
    public class AppLocalData 
    {
        public virtual bool HasReviewed { get; set; }

        /// <summary>
        /// This property is getter-only, so the collection instance stays fixed and only its
        /// contents can change.
        /// </summary>
        public DataStartCollections LocalSeries { get; }

        public AppLocalData() 
        {
            LocalSeries = new DataStartCollections();
        }
    }
}
