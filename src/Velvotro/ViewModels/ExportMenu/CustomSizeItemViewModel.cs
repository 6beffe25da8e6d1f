/*
 * Represents the export menu's custom pixel size entry, holding the size plus several display-mode
 * flags that the view binds to. Text typed into SizeStr is validated, clamped and copied into
 * Size, after which ChangedSize reports the new value. Toggling IsTextMode raises CheckedChanged
 * with the current size, and SizePX gives the size as a px label.
 */
using GalaSoft.MvvmLight;
using Velvotro.ViewModels.ExportMenu.Base;

namespace Velvotro.ViewModels.ExportMenu
{
    public class CustomSizeItemViewModel : ExportViewModelBase, ISizeItem
    {
        #region Delegates

        public delegate void ChangedSizeHandler(int size);

        #endregion Delegates

        #region Events

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event SizeCheckedChangeHandler CheckedChanged = delegate { };
        public event ChangedSizeHandler ChangedSize = delegate { };

        #endregion Events

        #region Fields

        /// <summary>
        /// Starts at 50 pixels with custom mode on.
        /// </summary>
        private int _size = 50;
        private bool _isAbstract;
        private bool _isCustomMode = true;
        private bool _isInputMode;
        private bool _isDisplayMode;
        private bool _isMultisize;
        private bool _isChecked;
        private bool _isTextMode;
        private string _sizeStr;

        #endregion Fields

        #region Properties

        public bool IsAbstract
        {
            get => _isAbstract;
            set
            {
                _isAbstract = value;
                RaisePropertyChanged(nameof(IsAbstract));
            }
        }

        public int Size
        {
            get => _size;
            set
            {
                _size = value;

                // SizePX is derived from Size, so its change is raised here too.
                RaisePropertyChanged(nameof(Size));
                RaisePropertyChanged(nameof(SizePX));
            }
        }

        public bool IsCustomMode
        {
            get => _isCustomMode;
            set
            {
                _isCustomMode = value;
                RaisePropertyChanged(nameof(IsCustomMode));
            }
        }

        public bool IsInputMode
        {
            get => _isInputMode;
            set
            {
                _isInputMode = value;
                RaisePropertyChanged(nameof(IsInputMode));
            }
        }

        public bool IsDisplayMode
        {
            get => _isDisplayMode;
            set
            {
                _isDisplayMode = value;
                RaisePropertyChanged(nameof(IsDisplayMode));
            }
        }

        public bool IsMultisize
        {
            get => _isMultisize;
            set
            {
                _isMultisize = value;
                RaisePropertyChanged(nameof(IsMultisize));
            }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsTextMode
        {
            get => _isTextMode;
            set
            {
                _isTextMode = value;
                RaisePropertyChanged(nameof(IsTextMode));

                // Raised on every set, including a set to the same value, with the current Size
                // and the new flag.
                CheckedChanged(this, new SizeCheckedChangeEventArgs(Size, value));
            }
        }

        public string SizeStr
        {
            // The text is cached on first read. After that only the SizeStr setter replaces it, so
            // a direct change to Size does not alter the cached text.
            get => _sizeStr ?? (_sizeStr = _size.ToString());
            set
            {
                int newSize;

                // Only positive whole numbers are accepted, and anything above 4096 is clamped:
                // "5000" becomes 4096 and "128" stays 128. ChangedSize is raised only after that.
                if (int.TryParse(value, out newSize) && newSize > 0)
                {
                    if (newSize > 4096)
                        newSize = 4096;
                    Size = newSize;
                    _sizeStr = newSize.ToString();
                    RaisePropertyChanged(nameof(SizeStr));
                    ChangedSize(newSize);
                }
                else
                {
                    // Empty, non-numeric, zero or negative input is rejected and the text reverts
                    // to the current Size; for example "-3" shows "50" at the default size. No
                    // ChangedSize is raised.
                    _sizeStr = Size.ToString();
                    RaisePropertyChanged(nameof(SizeStr));
                }
            }
        }

        public string SizePX => Size.ToString() + " px";

        #endregion Properties
    }
}
