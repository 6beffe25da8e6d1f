/*
 * Models one entry in the size list, either a standard size or a user-typed custom one, and
 * reports whether that entry fits the free tier. Choosing the entry or typing a custom value runs
 * OnSetSize, which may clamp Size against the parent's size list before calling Parent.SetSize
 * with this entry. Availability depends on Parent.IsOnlyFreeSizes, which this class cannot
 * observe, so Refresh re-raises IsAvaliable for bindings.
 */
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Velvotro.Interfaces;

namespace Velvotro.ViewModels
{
    public class ExporterFormatSizeViewModel : ViewModelBase
    {
        private bool _isHided;
        private int _size;
        private bool _isSelected;
        private int? _customSize;

        public ExportersViewModel Parent { get; }

        public bool IsGeneral { get; }

        public bool IsCustom { get; }

        public RelayCommand SetSize { get; }

        public bool IsDisabled { get; set; }

        public int SizeIndex { get; set; }

        public ExporterFormatSizeViewModel(ExportersViewModel parent, int size, bool isAvaliable = false, bool isCustom = false)
        {
            Size = size;

            Parent = parent;
            IsGeneral = isAvaliable;
            IsCustom = isCustom;

            SetSize = new RelayCommand(OnSetSize);
        }

        private void OnSetSize()
        {
            // If free-only limits reject the value, as with CustomSize 150, Size falls back to the
            // last visible, available standard size, or to MaxFreeSize (100) if there is none.
            // CustomSize itself still reads 150.
            if (IsCustom && !GetIsAvaliable(CustomSize))
            {
                var freeSize = Parent.Sizes.LastOrDefault(s => s.IsAvaliable && !s.IsCustom && !s.IsHided);
                Size = freeSize?.Size ?? MaxFreeSize;
            }
            else if (IsCustom && CustomSize < 10)
            {
                // Custom values below 10 are replaced by the first visible entry's size.
                var firstSize = Parent.Sizes.FirstOrDefault(s => !s.IsHided);
                Size = firstSize?.Size ?? CustomSize;
            }
            else if (IsCustom)
            {
                Size = CustomSize;
            }

            Parent.SetSize(this);
        }

        public SizeUnits Units => !IsGeneral ? SizeUnits.Percents : SizeUnits.Pixels;

        public bool IsHided
        {
            get { return _isHided; }
            set
            {
                _isHided = value;
                RaisePropertyChanged(nameof(IsHided));
            }
        }

        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                RaisePropertyChanged(nameof(Size));
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public int CustomSize
        {
            // Until a custom value is set, this mirrors Size.
            get { return _customSize ?? Size; }
            set
            {
                _customSize = value;
                // Runs the same path as the command, so typing a value also selects this entry.
                OnSetSize();

                RaisePropertyChanged(() => IsAvaliable);
                RaisePropertyChanged(() => IsCustomAvaliable);
            }
        }

        public static int MaxFreeSize => 100;

        public bool IsAvaliable => GetIsAvaliable(Size);

        private bool GetIsAvaliable(int size)
        {
            if (!Parent.IsOnlyFreeSizes) return true;
            if (IsCustom && IsCustomAvaliable) return true;
            // General (pixel) sizes get 10% headroom: 105 passes here, while a non-general 105
            // fails the next check.
            if (IsGeneral && size < MaxFreeSize * 1.1) return true;
            if (size <= MaxFreeSize) return true;
            return false;
        }

        /// <summary>
        /// Strictly below 100, so a custom 100 fails this check but still passes the size &lt;=
        /// MaxFreeSize check.
        /// </summary>
        public bool IsCustomAvaliable => CustomSize < MaxFreeSize;

        public void Refresh()
        {
            RaisePropertyChanged(() => IsAvaliable);
        }

        public override string ToString()
        {
            // Produces, for example, "C 64" for a custom entry and "S 64" for a standard one.
            return string.Format("{0} {1}", IsCustom ? 'C' : 'S', Size);
        }
    }
}
