/*
 * The list of the user's collections that CollectionsListView shows and edits, ending with the
 * blank entry, and the tooltip settings that every collection tile shares.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace Velvotro.ViewModels
{
    public class CollectionsListViewModel : ViewModelBase
    {
        /// <summary>
        /// Loaded once; turning it off hides the hints of every collection.
        /// </summary>
        public static TooltipSettings TooltipSettings { get; } = Settings.Load<TooltipSettings>();

        public ObservableCollection<CollectionViewModel> Collections { get; } = new ObservableCollection<CollectionViewModel>();
    }

    /// <summary>
    /// Whether the collections show their hint popups; on by default.
    /// </summary>
    public class TooltipSettings : Settings
    {
        public bool Enabled { get; set; }

        public override void SetDefaults()
        {
            Enabled = true;
        }
    }
}
