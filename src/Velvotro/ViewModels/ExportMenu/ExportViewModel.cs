/*
 * Backs an export panel where the user picks one output format and either a single size or, for
 * ICO, several checked sizes, with sizes locked for unlicensed users. Load wires messenger
 * handlers and restores saved choices. Each format, platform, license or size change then rebuilds
 * the six fixed size slots and recomputes locks, checkbox mode and selection. The result is
 * broadcast as an ExportChangedMessage and written back to ExportSettings. FormatItemViewModel
 * buttons do not call the view model directly: they send FormatChangedMessage, which
 * ExportViewModel receives through the messenger. SizeItemViewModel raises CheckedChanged, which
 * the view model uses to keep at least one ICO size checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Messages;
using Velvotro.Settings;
using Velvotro.ViewModels.ExportMenu.Base;
using IExportViewModelBase = Velvotro.ViewModels.ExportMenu.Base.IExportViewModelBase;

namespace Velvotro.ViewModels.ExportMenu
{
    public class ExportViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Set at the end of Load so that a second Load call registers no duplicate handlers.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Resolved in Load before anything that calls UpdateLocks or SizeC_ChangedSize, since both
        /// dereference it.
        /// </summary>
        private ILicenseService _licenseService;
        #region Props
        public FormatItemViewModel PngFormat { get; } = new FormatItemViewModel(FormatType.PNG) { IsSelected = true };
        public FormatItemViewModel SvgFormat { get; } = new FormatItemViewModel(FormatType.SVG);
        public FormatItemViewModel PdfFormat { get; } = new FormatItemViewModel(FormatType.PDF);
        public FormatItemViewModel EpsFormat { get; } = new FormatItemViewModel(FormatType.EPS);

        public FormatItemViewModel IcoFormat { get; } = new FormatItemViewModel(FormatType.ICO);

        public FormatItemViewModel XamlFormat { get; } = new FormatItemViewModel(FormatType.XAML);

        /// <summary>
        /// The formats whose selection locks every size for an unlicensed user in UpdateLocks; PNG
        /// and ICO are absent.
        /// </summary>
        public FormatItemViewModel[] LicenseFormats => new[] { SvgFormat, PdfFormat, EpsFormat, XamlFormat };
        public FormatItemViewModel[] Formats => new[] { PngFormat, SvgFormat, PdfFormat, EpsFormat, XamlFormat, IcoFormat };
        /// <summary>
        /// Rebuilt on every access and skips slots still null before the first size rebuild. Once
        /// built, SizeC is always the last entry, at index 6.
        /// </summary>
        public ISizeItem[] Sizes => new ISizeItem[] { Size0, Size1, Size2, Size3, Size4, Size5, SizeC }.Where(s => s != null).ToArray();
        public SizeItemViewModel[] StaticSizes => new SizeItemViewModel[] { Size0, Size1, Size2, Size3, Size4, Size5 }.Where(s => s != null).ToArray();

        /// <summary>
        /// Index into Sizes, not into StaticSizes. It survives size rebuilds so that
        /// SetSelectionIndex can re-select the same slot for a new platform.
        /// </summary>
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Equals the custom item's index, because SizeC is last in Sizes.
        /// </summary>
        public int MaxSelectedIndex => Sizes.Length - 1;

        private PlatformType _platform;
        private string _category = "All";
        private string _selectedFormat = "SVG";
        private SizeItemViewModel _size0;
        private SizeItemViewModel _size1;
        private SizeItemViewModel _size2;
        private SizeItemViewModel _size3;
        private SizeItemViewModel _size4;
        private SizeItemViewModel _size5;
        private CustomSizeItemViewModel _sizeC = new CustomSizeItemViewModel();
        private int _customSize = 50;
        private bool _isLicensed;
        private bool _isMultisizeIco;

        public ExportSettings Settings { get; set; }

        /// <summary>
        /// Order matters here. The license service must exist before LoadSettings, because
        /// SetFormat reaches UpdateLocks. ChangePlatform then replaces the sizes built from the
        /// default platform, and InitSizesLocksSelections runs last so the slots and handlers match
        /// the final format and platform.
        /// </summary>
        public void Load()
        {
            if (_isInitialized)
                return;
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();

            Messenger.Default.Register<FormatChangedMessage>(this, FormatChanged);
            Messenger.Default.Register<SizeChangedMessage>(this, SizeChanged);
            Messenger.Default.Register<LicenseEnabledMessage>(this, m => LicenseChanged());
            Messenger.Default.Register<LicenseDisabledMessage>(this, m => LicenseChanged());
            Messenger.Default.Register<CategoryChangedMessage>(this, PlatformChanged);
            SizeC.ChangedSize += SizeC_ChangedSize;
            IsLicensed = !Icons8Core.LicenseIsFree;
            LoadSettings();
            ChangePlatform(PlatformType.All, "All");

            SendExportChangedMessage();
            InitSizesLocksSelections();
            _isInitialized = true;
        }


        public void Dispose()
        {
            Messenger.Default.Unregister<FormatChangedMessage>(this);
            Messenger.Default.Unregister<SizeChangedMessage>(this);
            Messenger.Default.Unregister<LicenseEnabledMessage>(this);
            Messenger.Default.Unregister<LicenseDisabledMessage>(this);
            Messenger.Default.Unregister<CategoryChangedMessage>(this);
            SizeC.ChangedSize -= SizeC_ChangedSize;
        }

        /// <summary>
        /// Locks the custom size only by whether that size is free. Unlike UpdateLocks, it ignores
        /// whether a paid format is selected.
        /// </summary>
        private void SizeC_ChangedSize(int size)
        {
            SizeC.IsLocked = !_licenseService.IsFreeSize(size) && !IsLicensed;
            SendExportChangedMessage();
        }

        #endregion

        /// <summary>
        /// skipFUE is true so restoring a paid format at startup does not raise the pricing
        /// prompts.
        /// </summary>
        private void LoadSettings()
        {
            Settings = SettingsBase.Load<ExportSettings>();
            SetFormat(Settings.GetFormatType(Settings.SelectedFormat), true);


            // The custom size is restored before the unchecks, whose handler saves the settings.
            SizeC.Size = Settings.CustomSize;
            UnselectSizes();
            UncheckedSizes();
            // The loop stops at the first hidden or locked slot, so later slots are never
            // considered. A slot is selected only when it is strictly closer to the saved size
            // than every slot of another size. For example, with 16, 32 and 48 and a saved 30,
            // slot 32 is off by 2 against a best of 14 and is chosen, while 16 is off by 14
            // against 2 and is not.
            foreach (SizeItemViewModel sizeViewModel in StaticSizes)
            {
                if (!sizeViewModel.IsVisible || sizeViewModel.IsLocked)
                    break;
                if (Math.Abs(sizeViewModel.Size - Settings.SelectedSize) < StaticSizes.Where(s => s.Size != sizeViewModel.Size).Min(s => Math.Abs(s.Size - Settings.SelectedSize)))
                    sizeViewModel.IsSelected = true;
            }
            SelectedIndex = GetSelectedIndex();
            SendExportChangedMessage();
        }
        /// <summary>
        /// Stores the first selected format. SelectedSize becomes the last selected static size, so
        /// the custom size only reaches the file through CustomSize.
        /// </summary>
        private void SaveSettings()
        {
            foreach (FormatItemViewModel formatItemViewModel in Formats)
            {
                if (formatItemViewModel.IsSelected)
                {
                    Settings.SelectedFormat = formatItemViewModel.Format.ToString();
                    break;
                }
            }
            var checkedSizes = new List<int>();
            foreach (SizeItemViewModel sizeViewModel in StaticSizes)
            {
                if (sizeViewModel.IsSelected)
                {
                    Settings.SelectedSize = sizeViewModel.Size;
                }
                if (sizeViewModel.IsChecked)
                {
                    checkedSizes.Add(sizeViewModel.Size);
                }
            }
            Settings.CheckedSizes = checkedSizes.ToArray();
            Settings.CustomSize = SizeC.Size;
            Settings.Save();
        }

        /// <summary>
        /// Unlike ChangePlatform, this tests for an active license rather than a non-free one.
        /// Either way, a free category counts as licensed.
        /// </summary>
        public void LicenseChanged()
        {
            IsLicensed = Icons8Core.LicenseIsActive || Icons8Core.IsFreeCategory(Category);
            UpdateLocks();
        }
        /// <summary>
        /// A size is locked only for an unlicensed user, and then when its size is not free or any
        /// format in LicenseFormats is selected. With SVG selected, every size is locked, free ones
        /// included.
        /// </summary>
        private void UpdateLocks()
        {
            foreach (ISizeItem sizeViewModel in Sizes)
            {
                sizeViewModel.IsLocked = !IsLicensed && (!_licenseService.IsFreeSize(sizeViewModel.Size) || LicenseFormats.Any(x=>x.IsSelected));
            }
        }

        #region Platform

        public PlatformType Platform
        {
            get => _platform;
            set
            {
                _platform = value;
                RaisePropertyChanged();
            }
        }
        public string Category
        {
            get => _category;
            set
            {
                _category = value;
                RaisePropertyChanged();
            }
        }
        public string SelectedFormat
        {
            get => _selectedFormat;
            set
            {
                _selectedFormat = value;
                RaisePropertyChanged();
            }
        }
        public SizeItemViewModel Size0
        {
            get => _size0;
            set
            {
                _size0 = value;
                RaisePropertyChanged();
            }
        }
        public SizeItemViewModel Size1
        {
            get => _size1;
            set
            {
                _size1 = value;
                RaisePropertyChanged();
            }
        }
        public SizeItemViewModel Size2
        {
            get => _size2;
            set
            {
                _size2 = value;
                RaisePropertyChanged();
            }
        }
        public SizeItemViewModel Size3
        {
            get => _size3;
            set
            {
                _size3 = value;
                RaisePropertyChanged();
            }
        }
        public SizeItemViewModel Size4
        {
            get => _size4;
            set
            {
                _size4 = value;
                RaisePropertyChanged();
            }
        }
        public SizeItemViewModel Size5
        {
            get => _size5;
            set
            {
                _size5 = value;
                RaisePropertyChanged();
            }
        }
        public CustomSizeItemViewModel SizeC
        {
            get => _sizeC;
            set
            {
                _sizeC = value;
                RaisePropertyChanged();
            }
        }

        public int CustomSize
        {
            get => _customSize;
            set
            {
                _customSize = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLicensed
        {
            get => _isLicensed;
            set
            {
                _isLicensed = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Pushes the flag to every current size item, so item views can switch between single
        /// selection and checkboxes.
        /// </summary>
        public bool IsMultisizeIco
        {
            get => _isMultisizeIco;
            set
            {
                _isMultisizeIco = value;
                RaisePropertyChanged();
                UpdateCheckboxes();
            }
        }

        private void UpdateCheckboxes()
        {
            foreach (var size in Sizes)
            {
                size.IsMultisize = IsMultisizeIco;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Format first, then save, then broadcast, so the saved and announced state already
        /// reflect the rebuilt sizes.
        /// </summary>
        public void FormatChanged(FormatChangedMessage message)
        {
            SetFormat(message.Format);
            SaveSettings();
            SendExportChangedMessage();
        }
        /// <summary>
        /// Every call starts from no format selected and multisize off. Only ICO turns multisize
        /// back on, so leaving ICO always returns to single selection. Paid formats chosen by an
        /// unlicensed user send the paid-feature and locked-size UI messages unless skipFUE is set.
        /// </summary>
        private void SetFormat(FormatType format, bool skipFUE = false)
        {
            UnselectFormats();
            IsMultisizeIco = false;
            if (format == FormatType.PNG)
                PngFormat.IsSelected = true;

            if (format == FormatType.SVG)
            {
                SvgFormat.IsSelected = true;
                if (!IsLicensed && !skipFUE)
                {
                    Messenger.Default.Send(new PaidFeatureMessage(format));
                    Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
                }
            }

            if (format == FormatType.PDF)
            {
                PdfFormat.IsSelected = true;
                if (!IsLicensed && !skipFUE)
                {
                    Messenger.Default.Send(new PaidFeatureMessage(format));
                    Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
                }

            }
            if (format == FormatType.EPS)
            {
                EpsFormat.IsSelected = true;
                if (!IsLicensed && !skipFUE)
                {
                    Messenger.Default.Send(new PaidFeatureMessage(format));
                    Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
                }
            }
            if (format == FormatType.XAML)
            {
                XamlFormat.IsSelected = true;
                if (!IsLicensed && !skipFUE)
                {
                    Messenger.Default.Send(new PaidFeatureMessage(format));
                    Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
                }
            }
            if (format == FormatType.ICO)
            {
                IcoFormat.IsSelected = true;
                IsMultisizeIco = true;
            }

            // Then rebuilds the size slots, because ICO uses its own fixed sizes and the other
            // formats use the platform's list.
            SelectedFormat = Formats.FirstOrDefault(f => f.IsSelected).Format.ToString().ToUpper();
            InitSizesLocksSelections();
        }
        private void UnselectFormats()
        {
            foreach (FormatItemViewModel formatItemViewModel in Formats)
            {
                formatItemViewModel.IsSelected = false;
            }
        }
        /// <summary>
        /// In ICO multisize mode a click only clears single selection, because export there uses
        /// checked sizes. Otherwise a custom click selects SizeC and moves it into input mode. A
        /// fixed-size click selects matching slots and sends the paid prompts if the choice is
        /// locked.
        /// </summary>
        private void SizeChanged(SizeChangedMessage message)
        {
            UnselectSizes();
            if (!IsMultisizeIco)
            {
                if (message.IsCustom)
                {
                    SizeC.IsSelected = true;
                    SelectedIndex = MaxSelectedIndex;
                    if (SizeC.IsCustomMode || SizeC.IsDisplayMode)
                    {
                        SizeC.IsCustomMode = false;
                        SizeC.IsInputMode = true;
                        SizeC.IsDisplayMode = false;
                    }
                }
                else
                {
                    // SizeC is last in Sizes, so breaking on it only skips the custom item.
                    foreach (ISizeItem sizeViewModel in Sizes)
                    {
                        if (sizeViewModel is CustomSizeItemViewModel)
                            break;
                        sizeViewModel.IsSelected = sizeViewModel.Size == message.Size;
                    }
                    SelectedIndex = GetSelectedIndex();
                    if (Sizes.Any(s => s.IsSelected && s.IsLocked))
                    {
                        Messenger.Default.Send(new PaidFeatureMessage(Formats.FirstOrDefault(f => f.IsSelected)?.Format));
                        Messenger.Default.Send(new UIMessage("LockedSize_PreviewMouseDown"));
                    }

                    // Leaving the custom item for a fixed size returns it from input mode to
                    // display mode.
                    if (SizeC.IsInputMode)
                    {
                        SizeC.IsCustomMode = false;
                        SizeC.IsInputMode = false;
                        SizeC.IsDisplayMode = true;
                    }
                }
            }
            SendExportChangedMessage();
            SaveSettings();
        }
        private void UnselectSizes()
        {
            foreach (ISizeItem sizeViewModel in Sizes)
            {
                sizeViewModel.IsSelected = false;
            }
        }

        private void UncheckedSizes()
        {
            foreach (ISizeItem size in Sizes)
            {
                size.IsChecked = false;
            }
        }

        private void PlatformChanged(CategoryChangedMessage message)
        {
            ChangePlatform(message.SelectedPlatform, message.SelectedCategory);
        }

        /// <summary>
        /// The category decides licensing, so the license flag is recomputed before sizes are
        /// rebuilt and locked.
        /// </summary>
        private void ChangePlatform(PlatformType platform, string category)
        {
            Platform = platform;
            Category = category;
            IsLicensed = !Icons8Core.LicenseIsFree || Icons8Core.IsFreeCategory(Category);
            InitSizesLocksSelections();
            SendExportChangedMessage();
        }
        /// <summary>
        /// Fresh items each time, with 16 and 32 checked. The initial checks fire only each item's
        /// empty default CheckedChanged, because InitSizeHandles subscribes afterwards, so building
        /// them saves nothing.
        /// </summary>
        private void InitIcoSizes()
        {
            Size0 = new SizeItemViewModel(16) { IsChecked = true };
            Size1 = new SizeItemViewModel(32) { IsChecked = true };
            Size2 = new SizeItemViewModel(48);
            Size3 = new SizeItemViewModel(64);
            Size4 = new SizeItemViewModel(128);
            Size5 = new SizeItemViewModel(256);
        }
        /// <summary>
        /// The steps run in this order because each later step reads the items the earlier one
        /// created. Locks and multisize flags must be in place before selection. Handlers are
        /// attached last, to the new instances.
        /// </summary>
        private void InitSizesLocksSelections()
        {

            if (IcoFormat.IsSelected)
            {
                InitIcoSizes();
                SizeC.IsVisible = false;
            }
            else
            {
                InitPlatformSizes(Platform);
                SizeC.IsVisible = true;
            }
            UpdateLocks();
            UpdateCheckboxes();
            UpdateSelections();
            InitSizeHandles();
        }

        /// <summary>
        /// Removing before adding keeps each slot at most one subscription even if the same
        /// instance is passed through twice.
        /// </summary>
        private void InitSizeHandles()
        {
            Size0.CheckedChanged -= SizeCheckedChanged;
            Size1.CheckedChanged -= SizeCheckedChanged;
            Size2.CheckedChanged -= SizeCheckedChanged;
            Size3.CheckedChanged -= SizeCheckedChanged;
            Size4.CheckedChanged -= SizeCheckedChanged;
            Size5.CheckedChanged -= SizeCheckedChanged;
            Size0.CheckedChanged += SizeCheckedChanged;
            Size1.CheckedChanged += SizeCheckedChanged;
            Size2.CheckedChanged += SizeCheckedChanged;
            Size3.CheckedChanged += SizeCheckedChanged;
            Size4.CheckedChanged += SizeCheckedChanged;
            Size5.CheckedChanged += SizeCheckedChanged;
        }

        /// <summary>
        /// In ICO mode at least one visible, unlocked size must stay checked. If the user unchecks
        /// the last one, the item is checked again, which raises CheckedChanged and runs this
        /// handler once more before saving.
        /// </summary>
        private void SizeCheckedChanged(ISizeItem sizeItem, SizeCheckedChangeEventArgs e)
        {
            if (IsMultisizeIco)
            {
                if (Sizes.Count(s => s.IsVisible && !s.IsLocked && s.IsChecked) == 0)
                {
                    sizeItem.IsChecked = true;
                }
            }
            SaveSettings();
            SendExportChangedMessage();
        }

        /// <summary>
        /// Multisize ICO export has no single selected size, so only the non-ICO path restores a
        /// selection.
        /// </summary>
        private void UpdateSelections()
        {
            if (IsMultisizeIco)
            {
                UnselectSizes();
                return;
            }
            SetSelectionIndex(SelectedIndex);
        }

        /// <summary>
        /// Clamps to the last slot, then walks back past hidden slots but never below index 0. For
        /// example, a platform with three sizes hides slots 3 to 5, so index 4 lands on slot 2. In
        /// ICO mode SizeC is hidden, so index 6 lands on slot 5 (256).
        /// </summary>
        private void SetSelectionIndex(int selectedIndex)
        {
            ISizeItem sizeItem;
            if (selectedIndex >= Sizes.Length)
                sizeItem = Sizes[Sizes.Length - 1];
            else
                sizeItem = Sizes[selectedIndex];

            while (!sizeItem.IsVisible && selectedIndex > 0)
            {
                selectedIndex--;
                sizeItem = Sizes[selectedIndex];
            }

            sizeItem.IsSelected = true;
        }

        /// <summary>
        /// Falls back to 0 when nothing visible is selected, such as in multisize mode.
        /// </summary>
        private int GetSelectedIndex()
        {
            for (var i = 0; i < Sizes.Length; i++)
            {
                if (Sizes[i].IsSelected && Sizes[i].IsVisible)
                    return i;
            }
            return 0;
        }
        /// <summary>
        /// Fills slots 0 to 4 from the platform's export sizes and ignores any beyond five. Missing
        /// slots become hidden size-0 placeholders. Slot 5 is always hidden for platform sizes, so
        /// only ICO uses six visible fixed sizes.
        /// </summary>
        private void InitPlatformSizes(PlatformType platform)
        {
            var sizes = platform.GetExportSizes();
            Size0 = sizes.Length == 0 ? new SizeItemViewModel(0) { IsVisible = false } : new SizeItemViewModel(sizes[0]);
            Size1 = sizes.Length <= 1 ? new SizeItemViewModel(0) { IsVisible = false } : new SizeItemViewModel(sizes[1]);
            Size2 = sizes.Length <= 2 ? new SizeItemViewModel(0) { IsVisible = false } : new SizeItemViewModel(sizes[2]);
            Size3 = sizes.Length <= 3 ? new SizeItemViewModel(0) { IsVisible = false } : new SizeItemViewModel(sizes[3]);
            Size4 = sizes.Length <= 4 ? new SizeItemViewModel(0) { IsVisible = false } : new SizeItemViewModel(sizes[4]);
            Size5 = new SizeItemViewModel(0) { IsVisible = false };
        }

        /// <summary>
        /// Sends nothing when no size qualifies. In ICO mode these are visible, unlocked, checked
        /// sizes; otherwise visible, selected ones, locked included. IsAbstract is forced false for
        /// the custom size, and CurrentFormat is set before the message goes out.
        /// </summary>
        public void SendExportChangedMessage()
        {
            var format = Formats.FirstOrDefault(f => f.IsSelected).Format;
            var selectedSizeViewModels = IsMultisizeIco ? Sizes.Where(s => s.IsVisible && !s.IsLocked && s.IsChecked).ToArray() : Sizes.Where(s => s.IsVisible && s.IsSelected).ToArray();
            if (selectedSizeViewModels.Length == 0)
                return;

            var sizes = new List<ExportSize>();
            foreach (var selectedSizeViewModel in selectedSizeViewModels)
            {
                var isCustomSize = selectedSizeViewModel is CustomSizeItemViewModel;
                var exportSize = new ExportSize(selectedSizeViewModel.Size, selectedSizeViewModel.IsAbstract && !isCustomSize, isCustomSize);
                sizes.Add(exportSize);
            }

            Icons8Core.CurrentFormat = format;
            Messenger.Default.Send(new ExportChangedMessage(format, sizes.ToArray()));
        }
        #endregion

        #region ISeePricing
        public Func<string, string> GetAnalyticsParameters { get; set; }
        /// <summary>
        /// On UWP a signed-in user goes straight to the store purchase, and everyone else only gets
        /// the login prompt. Elsewhere the pricing page always opens and, when not signed in, the
        /// login prompt follows.
        /// </summary>
        public void SeePricing()
        {
            if (Icons8Core.IsUWP)
            {
                if (Icons8Core.IsAuthentificated)
                {
                    var storeService = SimpleIoc.Default.GetInstance<IStoreService>();
                    storeService.PurchaseUnlock();
                }
                else
                {
                    Messenger.Default.Send(new NeedToShowLogin());
                }
            }
            else
            {
                string url = Icons8Core.Urls.Pricing;
                string analyticsParameters = "";
                // The analytics suffix is added only when a provider delegate was assigned, since
                // GetSeePricingAnalyticsParameters calls it unchecked.
                if (GetAnalyticsParameters != null)
                    analyticsParameters = GetSeePricingAnalyticsParameters();
                Icons8Core.NavigatePath(url + analyticsParameters);

                if (!Icons8Core.IsAuthentificated)
                    Messenger.Default.Send(new NeedToShowLogin());
            }
        }

        private string GetSeePricingAnalyticsParameters()
        {
            // SelectedFormat is the upper-case name set by SetFormat, which is what these cases
            // match. Any other value falls back to an "unlock" key built from the format text.
            switch (SelectedFormat)
            {
                case "PNG":
                    return GetAnalyticsParameters(AnalyticsEventType.Png.ToString());
                case "SVG":
                    return GetAnalyticsParameters(AnalyticsEventType.Svg.ToString());
                case "PDF":
                    return GetAnalyticsParameters(AnalyticsEventType.Pdf.ToString());
                case "EPS":
                    return GetAnalyticsParameters(AnalyticsEventType.Eps.ToString());
                case "ICO":
                    return GetAnalyticsParameters(AnalyticsEventType.Ico.ToString());
                case "XAML":
                    return GetAnalyticsParameters(AnalyticsEventType.Xaml.ToString());
                default:
                    return GetAnalyticsParameters("unlock" + SelectedFormat);
            }
        }

        #endregion
    }

    /// <summary>
    /// Name is the upper-case format text, which matches the strings compared in
    /// GetSeePricingAnalyticsParameters.
    /// </summary>
    public class FormatItemViewModel : ExportViewModelBase
    {
        public FormatType Format { get; }
        public System.Windows.Input.ICommand FormatChangedCommand { get; }
        public FormatItemViewModel(FormatType format)
        {
            Format = format;
            Name = Format.ToString().ToUpper();
            FormatChangedCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(FormatChanged);
        }

        /// <summary>
        /// Selection is not set here. ExportViewModel.FormatChanged handles the message and marks
        /// the chosen item through SetFormat.
        /// </summary>
        public void FormatChanged(object parameter)
        {
            Messenger.Default.Send(new FormatChangedMessage(Format));
        }
    }

    public class SizeItemViewModel :  ExportViewModelBase, ISizeItem, IExportViewModelBase
    {
        private bool _isAbstract;
        private bool _isMultiSize;
        private bool _isChecked;

        public int Size { get; set; }
        /// <summary>
        /// Starts with an empty handler so Invoke never meets a null delegate before
        /// InitSizeHandles subscribes.
        /// </summary>
        public event SizeCheckedChangeHandler CheckedChanged = (a, c) => { };

        public SizeItemViewModel(int size)
        {
            Size = size;
            // Sizes above 8 are labelled in pixels, others as multipliers: 16 gives "16px", while
            // 2 and the hidden placeholder 0 give "2x" and "0x".
            Name = Size > 8 ? $"{Size}px" : $"{Size}x";
        }

        public bool IsAbstract
        {
            get => _isAbstract;
            set
            {
                _isAbstract = value;
                RaisePropertyChanged();
            }
        }
        public bool IsMultisize
        {
            get => _isMultiSize;
            set
            {
                _isMultiSize = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Raises CheckedChanged on every assignment, even when the value is unchanged, so
        /// resetting a checked item still triggers a save in ExportViewModel.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                RaisePropertyChanged();
                CheckedChanged.Invoke(this, new SizeCheckedChangeEventArgs(Size, value));
            }
        }

        public override string ToString()
        {
            return $"{Size}";
        }
    }
}
