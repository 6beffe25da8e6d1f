/*
 * Exposes the owning ExportersViewModel as Parent and has no behavior of its own.
 */
using GalaSoft.MvvmLight;

namespace Velvotro.ViewModels
{
    public class ExporterFormatCustomViewModel : ViewModelBase
    {
        public ExportersViewModel Parent { get; }

        public ExporterFormatCustomViewModel(ExportersViewModel parent)
        {
            Parent = parent;
        }
    }
}
