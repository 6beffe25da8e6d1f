/*
 * Wraps one export format name; its SetFormat command hands that name to the owning
 * ExportersViewModel, which performs the switch.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Velvotro.ViewModels
{
    public class ExporterFormatNameViewModel : ViewModelBase
    {
        public string Name { get; }

        public ExportersViewModel Parent { get; }

        public RelayCommand SetFormat { get; }

        public ExporterFormatNameViewModel(ExportersViewModel parent, string name)
        {
            Name = name;
            Parent = parent;

            SetFormat = new RelayCommand(OnSetFormat);
        }

        private void OnSetFormat()
        {
            // Passes the stored name unchanged.
            Parent.SetFormat(Name);
        }
    }
}
