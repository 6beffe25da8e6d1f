/*
 * Collection view model that adds nothing to CollectionViewModel.
 */
namespace Velvotro.ViewModels
{
    public class BlankCollectionViewModel : CollectionViewModel
    {
    }
}
