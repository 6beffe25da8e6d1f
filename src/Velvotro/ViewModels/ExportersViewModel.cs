/*
 * Drives the export panel's format and size pickers and turns the user's choice into an exporter
 * stored on the parent IconsList. Eight size view models, seven fixed slots plus one custom slot,
 * are held both as the Size0..Size6/SizeC properties and in the _sizes list. A
 * CategoryChangedMessage with a new platform rebuilds all of them. The license and the category
 * set the IsOnlyFreeFormats and IsOnlyFreeSizes flags, which SetExporter checks before building an
 * exporter; when a choice is locked it shows a sale panel instead. Nothing is subscribed until the
 * Loaded command runs OnLoaded, and Refresh re-raises the computed properties after every change.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Exporters;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.Messages;
using NLog;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Velvotro.Core;

namespace Velvotro.ViewModels
{
    public class ExportersViewModel : ViewModelBase
    {
        #region constructor

        /// <summary>
        /// The parameterless form builds its own empty IconsList as the parent.
        /// </summary>
        public ExportersViewModel() : this(new IconsList())
        {
        }

        /// <summary>
        /// Both flags start true, so until a license is applied the view treats formats and sizes
        /// as restricted.
        /// </summary>
        private bool _isOnlyFreeFormats = true;
        private bool _isOnlyFreeSizes = true;

        /// <summary>
        /// Only builds state; subscriptions to Parent and the messenger wait for OnLoaded. The
        /// license service comes from SimpleIoc, so ILicenseService must be registered before this
        /// constructor runs.
        /// </summary>
        public ExportersViewModel(IconsList parent)
        {
            Parent = parent;

            Loaded = new RelayCommand(OnLoaded);
            Unloaded = new RelayCommand(OnUnloaded);
            ShowAllSizes = new RelayCommand(OnShowAllSizes);
            
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();

            // The initial slots use the Default platform's pixel table and set no SizeIndex. The
            // 25, 150, 200 and 250 slots start hidden until ShowAllSizes reveals them.
            Size0 = new ExporterFormatSizeViewModel(this, size: 25, isAvaliable: true, isCustom: false) { IsHided = true };
            Size1 = new ExporterFormatSizeViewModel(this, size: 50, isAvaliable: true, isCustom: false);
            Size2 = new ExporterFormatSizeViewModel(this, size: 100, isAvaliable: true, isCustom: false);
            Size3 = new ExporterFormatSizeViewModel(this, size: 150, isAvaliable: true, isCustom: false) { IsHided = true };
            Size4 = new ExporterFormatSizeViewModel(this, size: 200, isAvaliable: true, isCustom: false) { IsHided = true };
            Size5 = new ExporterFormatSizeViewModel(this, size: 250, isAvaliable: true, isCustom: false) { IsHided = true };
            Size6 = new ExporterFormatSizeViewModel(this, size: 500, isAvaliable: true, isCustom: false);
            SizeC = new ExporterFormatSizeViewModel(this, size: 50, isAvaliable: false, isCustom: true);

            // List order matters: GetSelectedSize and SetExporter search in this order, and the
            // custom entry comes last.
            _sizes = new List<ExporterFormatSizeViewModel>();
            _sizes.Add(Size0);
            _sizes.Add(Size1);
            _sizes.Add(Size2);
            _sizes.Add(Size3);
            _sizes.Add(Size4);
            _sizes.Add(Size5);
            _sizes.Add(Size6);
            _sizes.Add(SizeC);

            // SaleFormats gets its message per format in SetExporter; SaleSizes keeps this fixed
            // one.
            SaleFormats = new ExporterSalePanelViewModel(this);
            SaleSizes = new ExporterSalePanelViewModel(this) { Message = "Unlock large PNGs" };
        }

        #endregion constructor

        #region category changed

        /// <summary>
        /// Handles CategoryChangedMessage, registered in OnLoaded. Capabilities are recomputed
        /// first for the new category. The fixed slots are then replaced with the new platform's
        /// pixel table and the list is rebuilt from them. Finally the current format is re-applied
        /// to the matching new slot so the exporter follows the platform.
        /// </summary>
        private void OnCategoryChanged(CategoryChangedMessage message)
        {
            _currentCategoryName = message.SelectedCategory;
            _currentPlatform = message.SelectedPlatform;
            RefreshСapabilities();

            // Each platform branch replaces all seven fixed slots with fresh instances carrying
            // SizeIndex 0..6. The custom slot is rebuilt only in this branch, with index -1, so
            // other platforms keep the existing SizeC. A platform matching no branch keeps the
            // previous fixed slots.
            if (message.SelectedPlatform == PlatformType.Any)
            {
                Size0 = new ExporterFormatSizeViewModel(this, size: 25, isAvaliable: true, isCustom: false) { SizeIndex = 0, IsHided = true };
                Size1 = new ExporterFormatSizeViewModel(this, size: 50, isAvaliable: true, isCustom: false) { SizeIndex = 1 };
                Size2 = new ExporterFormatSizeViewModel(this, size: 100, isAvaliable: true, isCustom: false) { SizeIndex = 2 };
                Size3 = new ExporterFormatSizeViewModel(this, size: 150, isAvaliable: true, isCustom: false) { SizeIndex = 3, IsHided = true };
                Size4 = new ExporterFormatSizeViewModel(this, size: 200, isAvaliable: true, isCustom: false) { SizeIndex = 4, IsHided = true };
                Size5 = new ExporterFormatSizeViewModel(this, size: 250, isAvaliable: true, isCustom: false) { SizeIndex = 5, IsHided = true };
                Size6 = new ExporterFormatSizeViewModel(this, size: 500, isAvaliable: true, isCustom: false) { SizeIndex = 6 };
                SizeC = new ExporterFormatSizeViewModel(this, size: 50, isAvaliable: false, isCustom: true) { SizeIndex = -1 };
            }

            // Windows uses the Default pixel sizes but also disables the 25 slot, so ShowAllSizes
            // never reveals it.
            if (message.SelectedPlatform == PlatformType.Windows)
            {
                Size0 = new ExporterFormatSizeViewModel(this, size: 25, isAvaliable: false, isCustom: false) { SizeIndex = 0, IsHided = true, IsDisabled = true };
                Size1 = new ExporterFormatSizeViewModel(this, size: 50, isAvaliable: false, isCustom: false) { SizeIndex = 1 };
                Size2 = new ExporterFormatSizeViewModel(this, size: 100, isAvaliable: false, isCustom: false) { SizeIndex = 2 };
                Size3 = new ExporterFormatSizeViewModel(this, size: 150, isAvaliable: false, isCustom: false) { SizeIndex = 3, IsHided = true };
                Size4 = new ExporterFormatSizeViewModel(this, size: 200, isAvaliable: false, isCustom: false) { SizeIndex = 4, IsHided = true };
                Size5 = new ExporterFormatSizeViewModel(this, size: 250, isAvaliable: false, isCustom: false) { SizeIndex = 5, IsHided = true };
                Size6 = new ExporterFormatSizeViewModel(this, size: 500, isAvaliable: false, isCustom: false) { SizeIndex = 6 };
            }

            // IOS disables slot 4, as Android does. For example, IOS starts with 64, 96 and 512
            // visible; ShowAllSizes then adds 32, 128 and 256 but never 192.
            if (message.SelectedPlatform == PlatformType.IOS)
            {
                Size0 = new ExporterFormatSizeViewModel(this, size: 32, isAvaliable: false, isCustom: false) { SizeIndex = 0, IsHided = true };
                Size1 = new ExporterFormatSizeViewModel(this, size: 64, isAvaliable: false, isCustom: false) { SizeIndex = 1 };
                Size2 = new ExporterFormatSizeViewModel(this, size: 96, isAvaliable: false, isCustom: false) { SizeIndex = 2 };
                Size3 = new ExporterFormatSizeViewModel(this, size: 128, isAvaliable: false, isCustom: false) { SizeIndex = 3, IsHided = true };
                Size4 = new ExporterFormatSizeViewModel(this, size: 192, isAvaliable: false, isCustom: false) { SizeIndex = 4, IsHided = true, IsDisabled = true };
                Size5 = new ExporterFormatSizeViewModel(this, size: 256, isAvaliable: false, isCustom: false) { SizeIndex = 5, IsHided = true };
                Size6 = new ExporterFormatSizeViewModel(this, size: 512, isAvaliable: false, isCustom: false) { SizeIndex = 6 };
            }

            if (message.SelectedPlatform == PlatformType.Android)
            {
                Size0 = new ExporterFormatSizeViewModel(this, size: 26, isAvaliable: false, isCustom: false) { SizeIndex = 0, IsHided = true };
                Size1 = new ExporterFormatSizeViewModel(this, size: 52, isAvaliable: false, isCustom: false) { SizeIndex = 1 };
                Size2 = new ExporterFormatSizeViewModel(this, size: 104, isAvaliable: false, isCustom: false) { SizeIndex = 2 };
                Size3 = new ExporterFormatSizeViewModel(this, size: 130, isAvaliable: false, isCustom: false) { SizeIndex = 3, IsHided = true };
                Size4 = new ExporterFormatSizeViewModel(this, size: 182, isAvaliable: false, isCustom: false) { SizeIndex = 4, IsHided = true, IsDisabled = true };
                Size5 = new ExporterFormatSizeViewModel(this, size: 260, isAvaliable: false, isCustom: false) { SizeIndex = 5, IsHided = true };
                Size6 = new ExporterFormatSizeViewModel(this, size: 520, isAvaliable: false, isCustom: false) { SizeIndex = 6 };
            }

            // WindowsPhone and MacOS share one table.
            if (message.SelectedPlatform == PlatformType.WindowsPhone || message.SelectedPlatform == PlatformType.MacOS)
            {
                Size0 = new ExporterFormatSizeViewModel(this, size: 24, isAvaliable: false, isCustom: false) { SizeIndex = 0, IsHided = true };
                Size1 = new ExporterFormatSizeViewModel(this, size: 48, isAvaliable: false, isCustom: false) { SizeIndex = 1 };
                Size2 = new ExporterFormatSizeViewModel(this, size: 96, isAvaliable: false, isCustom: false) { SizeIndex = 2 };
                Size3 = new ExporterFormatSizeViewModel(this, size: 144, isAvaliable: false, isCustom: false) { SizeIndex = 3, IsHided = true };
                Size4 = new ExporterFormatSizeViewModel(this, size: 192, isAvaliable: false, isCustom: false) { SizeIndex = 4, IsHided = true, IsDisabled = true };
                Size5 = new ExporterFormatSizeViewModel(this, size: 252, isAvaliable: false, isCustom: false) { SizeIndex = 5, IsHided = true };
                Size6 = new ExporterFormatSizeViewModel(this, size: 512, isAvaliable: false, isCustom: false) { SizeIndex = 6 };
            }

            if (message.SelectedPlatform == PlatformType.BlackBerry)
            {
                Size0 = new ExporterFormatSizeViewModel(this, size: 24, isAvaliable: false, isCustom: false) { SizeIndex = 0, IsHided = true, IsDisabled = true };
                Size1 = new ExporterFormatSizeViewModel(this, size: 48, isAvaliable: false, isCustom: false) { SizeIndex = 1 };
                Size2 = new ExporterFormatSizeViewModel(this, size: 96, isAvaliable: false, isCustom: false) { SizeIndex = 2 };
                Size3 = new ExporterFormatSizeViewModel(this, size: 144, isAvaliable: false, isCustom: false) { SizeIndex = 3, IsHided = true };
                Size4 = new ExporterFormatSizeViewModel(this, size: 192, isAvaliable: false, isCustom: false) { SizeIndex = 4, IsHided = true, IsDisabled = true };
                Size5 = new ExporterFormatSizeViewModel(this, size: 252, isAvaliable: false, isCustom: false) { SizeIndex = 5, IsHided = true };
                Size6 = new ExporterFormatSizeViewModel(this, size: 528, isAvaliable: false, isCustom: false) { SizeIndex = 6 };
            }

            // Office shows its four smallest sizes, 16 to 80, from the start. Its three largest
            // slots are both hidden and disabled, so ShowAllSizes never reveals them.
            if (message.SelectedPlatform == PlatformType.Office)
            {
                Size0 = new ExporterFormatSizeViewModel(this, size: 16, isAvaliable: false, isCustom: false) { SizeIndex = 0 };
                Size1 = new ExporterFormatSizeViewModel(this, size: 30, isAvaliable: false, isCustom: false) { SizeIndex = 1 };
                Size2 = new ExporterFormatSizeViewModel(this, size: 40, isAvaliable: false, isCustom: false) { SizeIndex = 2 };
                Size3 = new ExporterFormatSizeViewModel(this, size: 80, isAvaliable: false, isCustom: false) { SizeIndex = 3 };
                Size4 = new ExporterFormatSizeViewModel(this, size: 180, isAvaliable: false, isCustom: false) { SizeIndex = 4, IsHided = true, IsDisabled = true };
                Size5 = new ExporterFormatSizeViewModel(this, size: 240, isAvaliable: false, isCustom: false) { SizeIndex = 5, IsHided = true, IsDisabled = true };
                Size6 = new ExporterFormatSizeViewModel(this, size: 480, isAvaliable: false, isCustom: false) { SizeIndex = 6, IsHided = true, IsDisabled = true };
            }

            // The list still holds the replaced instances, so it must be rebuilt; otherwise Sizes
            // and GetSelectedSize would keep reading the old platform's slots.
            _sizes = new List<ExporterFormatSizeViewModel>();
            _sizes.Add(Size0);
            _sizes.Add(Size1);
            _sizes.Add(Size2);
            _sizes.Add(Size3);
            _sizes.Add(Size4);
            _sizes.Add(Size5);
            _sizes.Add(Size6);
            _sizes.Add(SizeC);

            // The new instances start hidden again, so an earlier ShowAllSizes is re-applied to
            // keep the expanded state.
            if (IsAllSizesShown) OnShowAllSizes();

            RaisePropertyChanged(() => Size0);
            RaisePropertyChanged(() => Size1);
            RaisePropertyChanged(() => Size2);
            RaisePropertyChanged(() => Size3);
            RaisePropertyChanged(() => Size4);
            RaisePropertyChanged(() => Size5);
            RaisePropertyChanged(() => Size6);
            RaisePropertyChanged(() => SizeC);
            RaisePropertyChanged(() => Sizes);

            // Any sale prompt left from the previous platform is dismissed.
            SaleFormats.IsShown = false;
            SaleSizes.IsShown = false;

            Refresh();
            // SelectedSize picks the new slot with the current exporter's SizeIndex, and
            // SetExporter rebuilds the exporter from it. For example, index 2 moves from 100 on
            // Default to 96 on IOS.
            SetExporter(CoreSelectedFormatName, SelectedSize);
        }

        #endregion category changed

        /// <summary>
        /// Slots in display order; a platform change replaces the whole list rather than editing
        /// it.
        /// </summary>
        private List<ExporterFormatSizeViewModel> _sizes;
        private readonly ILicenseService _licenseService;

        private string _currentCategoryName;
        private PlatformType _currentPlatform;
        /// <summary>
        /// Assigned by LicenseChanged. RefreshСapabilities calls methods on it, so it must be set
        /// before that method runs.
        /// </summary>
        private UserLicenseInfo _currentLicenseInfo;

        private bool _isUserAuthentificated;
        private bool _isCustomSizeSelected;
        private bool _isMoreSizesShown;
        private bool _isAllSizesShown;
        private bool _isPanelOpened;

        #region exporters

        /// <summary>
        /// Each read creates a new name view model, so bindings never share an instance; the checks
        /// below compare only its Name.
        /// </summary>
        public ExporterFormatNameViewModel PngFormatName => new ExporterFormatNameViewModel(this, "PNG");
        public ExporterFormatNameViewModel SvgFormatName => new ExporterFormatNameViewModel(this, "SVG");
        public ExporterFormatNameViewModel PdfFormatName => new ExporterFormatNameViewModel(this, "PDF");
        public ExporterFormatNameViewModel EpsFormatName => new ExporterFormatNameViewModel(this, "EPS");
        public ExporterFormatNameViewModel IcoFormatName => new ExporterFormatNameViewModel(this, "ICO");

        public string CoreSelectedFormat => Parent?.SelectedExporter?.Name;

        /// <summary>
        /// Exporter names are the format, a space, then the size, such as 'PNG ~100' or 'SVG 50',
        /// so the first token is the bare format. 'ICO' has no space and comes back whole. The
        /// result is null when there is no parent or exporter.
        /// </summary>
        public string CoreSelectedFormatName => Parent?.SelectedExporter?.Name?.Split(' ')[0];

        /// <summary>
        /// Each flag compares with that first token, so at most one of them is true, and none is
        /// when no exporter is selected.
        /// </summary>
        public bool IsPngFormatSelected => PngFormatName.Name == CoreSelectedFormatName;

        public bool IsSvgFormatSelected => SvgFormatName.Name == CoreSelectedFormatName;

        public bool IsPdfFormatSelected => PdfFormatName.Name == CoreSelectedFormatName;

        public bool IsEpsFormatSelected => EpsFormatName.Name == CoreSelectedFormatName;

        public bool IsIcoFormatSelected => IcoFormatName.Name == CoreSelectedFormatName;

        /// <summary>
        /// Falls back to the current format when no blocked format has been recorded.
        /// </summary>
        public string BlockedFormatName => this.LastBlockedFormatName ?? CoreSelectedFormatName;

        public string LastBlockedFormatName { get; set; }

        #endregion exporters

        #region main properties

        public IconsList Parent { get; }

        public ExporterFormatSizeViewModel Size0 { get; private set; }

        public ExporterFormatSizeViewModel Size1 { get; private set; }

        public ExporterFormatSizeViewModel Size2 { get; private set; }

        public ExporterFormatSizeViewModel Size3 { get; private set; }

        public ExporterFormatSizeViewModel Size4 { get; private set; }

        public ExporterFormatSizeViewModel Size5 { get; private set; }

        public ExporterFormatSizeViewModel Size6 { get; private set; }

        public ExporterFormatSizeViewModel SizeC { get; private set; }

        public IEnumerable<ExporterFormatSizeViewModel> Sizes => _sizes;

        public ExporterFormatSizeViewModel SelectedSize => GetSelectedSize();

        /// <summary>
        /// Returns the first visible slot whose SizeIndex equals the current exporter's, or else
        /// the first visible slot. As a side effect it clears IsSelected on every slot and sets it
        /// on the result, so raising SelectedSize re-syncs the checked state.
        /// Parent.SelectedExporter must be set, and at least one slot must be visible or First
        /// throws.
        /// </summary>
        private ExporterFormatSizeViewModel GetSelectedSize()
        {
            var size = this._sizes.FirstOrDefault(s => s.IsHided == false && s.SizeIndex == Parent.SelectedExporter.SizeIndex);
            if (size == null)
            {
                size = this._sizes.First(s => s.IsHided == false);
            }
            this._sizes.ForEach(s => s.IsSelected = false);
            size.IsSelected = true;
            return size;
        }

        /// <summary>
        /// True only when sizes are not limited and the hidden slots have not yet been revealed.
        /// </summary>
        public bool IsMoreSizesAvaliable => !IsOnlyFreeSizes && !IsAllSizesShown;

        #endregion main properties

        #region commands

        public RelayCommand Loaded { get; }
        public RelayCommand Unloaded { get; }

        public RelayCommand ShowAllSizes { get; }

        /// <summary>
        /// SetExporter shows these in place of a locked format or size. On every path here at most
        /// one of the two is shown at a time.
        /// </summary>
        public ExporterSalePanelViewModel SaleFormats { get; }

        public ExporterSalePanelViewModel SaleSizes { get; }

        #endregion commands

        #region saving properties

        public bool IsUserAuthentificated
        {
            get { return _isUserAuthentificated; }
            set { _isUserAuthentificated = value; RaisePropertyChanged(nameof(IsUserAuthentificated)); }
        }

        /// <summary>
        /// RefreshСapabilities recomputes these two flags. SetExporter reads them as the gates for
        /// non-PNG formats and for custom sizes.
        /// </summary>
        public bool IsOnlyFreeFormats
        {
            get { return _isOnlyFreeFormats; }
            set { _isOnlyFreeFormats = value; RaisePropertyChanged(nameof(IsOnlyFreeFormats)); }
        }

        public bool IsOnlyFreeSizes
        {
            get { return _isOnlyFreeSizes; }
            set { _isOnlyFreeSizes = value; RaisePropertyChanged(nameof(IsOnlyFreeSizes)); }
        }

        public bool IsCustomSizeSelected
        {
            get { return _isCustomSizeSelected; }
            set { _isCustomSizeSelected = value; RaisePropertyChanged(nameof(IsCustomSizeSelected)); }
        }

        public bool IsMoreSizesShown
        {
            get { return _isMoreSizesShown; }
            set
            {
                _isMoreSizesShown = value;
                RaisePropertyChanged(nameof(IsMoreSizesShown));
            }
        }

        /// <summary>
        /// Only OnShowAllSizes sets this, and only to true. Once expanded, the view stays expanded,
        /// even across platform changes.
        /// </summary>
        public bool IsAllSizesShown
        {
            get { return _isAllSizesShown; }
            private set
            {
                _isAllSizesShown = value;
                RaisePropertyChanged(nameof(IsAllSizesShown));
            }
        }

        /// <summary>
        /// SetExporter closes the panel after a fixed size is picked; picking a custom size leaves
        /// it as it is.
        /// </summary>
        public bool IsPanelOpened
        {
            get { return _isPanelOpened; }
            set
            {
                _isPanelOpened = value;
                RaisePropertyChanged(nameof(IsPanelOpened));
            }
        }

        #endregion saving properties

        #region handlers

        #region base api

        /// <summary>
        /// Any change of SelectedExporter on Parent triggers Refresh, whoever makes it; other
        /// property changes are ignored.
        /// </summary>
        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IconsList.SelectedExporter))
            {
                Refresh();
            }
        }

        #endregion base api

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion handlers

        #region wpf api

        /// <summary>
        /// Reveals every hidden slot that is not disabled, such as 25, 150, 200 and 250 on Default.
        /// It then records the expanded state and re-raises IsMoreSizesAvaliable, which is now
        /// false.
        /// </summary>
        private void OnShowAllSizes()
        {
            foreach (var size in Sizes.Where(size => size.IsHided && !size.IsDisabled))
            {
                size.IsHided = false;
            }
            IsAllSizesShown = true;

            RaisePropertyChanged(() => IsMoreSizesAvaliable);
        }

        /// <summary>
        /// Subscribes to Parent and to both messages, then applies the license the service holds
        /// now, so the flags are correct before any message arrives.
        /// </summary>
        private void OnLoaded()
        {
            Parent.PropertyChanged += Parent_PropertyChanged;
            Messenger.Default.Register<LicenseAppliedMessage>(this, OnLicenseApplied);
            Messenger.Default.Register<CategoryChangedMessage>(this, OnCategoryChanged);

            LicenseChanged(_licenseService.UserLicenseInfo);
        }

        /// <summary>
        /// Detaches the Parent handler and the license and category subscriptions added in
        /// OnLoaded.
        /// </summary>
        private void OnUnloaded()
        {
            Parent.PropertyChanged -= Parent_PropertyChanged;
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
            Messenger.Default.Unregister<CategoryChangedMessage>(this);
        }

        #endregion wpf api

        #region informating api

        private void OnLicenseApplied(LicenseAppliedMessage message)
        {
            LicenseChanged(message.LicenseInfo);
        }

        private void LicenseChanged(UserLicenseInfo licenseInfo)
        {
            _currentLicenseInfo = licenseInfo;
            RefreshСapabilities();
        }

        /// <summary>
        /// Formats are limited only for a free license outside a free category, while sizes are
        /// limited for any free license. For example, a free user in a free category gets
        /// IsOnlyFreeFormats false but IsOnlyFreeSizes true.
        /// </summary>
        private void RefreshСapabilities()
        {
            IsUserAuthentificated = _currentLicenseInfo.IsAuthentificated();
            
            IsOnlyFreeFormats =
                _currentLicenseInfo.IsFreeLicense() &&
                !Icons8Core.IsFreeCategory(_currentCategoryName);

            IsOnlyFreeSizes = _currentLicenseInfo.IsFreeLicense();
            
            Refresh();
        }

        #endregion informating api

        #region exporter api

        /// <summary>
        /// The format flags, SelectedSize and IsMoreSizesAvaliable are computed getters with no
        /// notifications of their own, so every change of exporter, license or slots must pass
        /// through here to reach the view. Raising SelectedSize makes bindings read it again, which
        /// re-marks IsSelected; each slot also refreshes itself.
        /// </summary>
        private void Refresh()
        {
            RaisePropertyChanged(() => CoreSelectedFormat);
            RaisePropertyChanged(() => CoreSelectedFormatName);

            RaisePropertyChanged(() => IsPngFormatSelected);
            RaisePropertyChanged(() => IsSvgFormatSelected);
            RaisePropertyChanged(() => IsPdfFormatSelected);
            RaisePropertyChanged(() => IsEpsFormatSelected);
            RaisePropertyChanged(() => IsIcoFormatSelected);

            RaisePropertyChanged(() => BlockedFormatName);

            RaisePropertyChanged(() => SelectedSize);
            Size0.Refresh();
            Size1.Refresh();
            Size2.Refresh();
            Size3.Refresh();
            Size4.Refresh();
            Size5.Refresh();
            Size6.Refresh();
            SizeC.Refresh();

            RaisePropertyChanged(() => IsMoreSizesAvaliable);
        }

        /// <summary>
        /// Keeps the currently selected size and swaps only the format.
        /// </summary>
        public void SetFormat(string format)
        {
            SetExporter(format, SelectedSize);
        }

        /// <summary>
        /// Keeps the current format and swaps only the size. On Office the slot's index is also
        /// broadcast as a NeedToSwitchOfficeSize message.
        /// </summary>
        public void SetSize(ExporterFormatSizeViewModel formatSize)
        {
            SetExporter(CoreSelectedFormatName, formatSize);

            if (_currentPlatform == PlatformType.Office)
                Messenger.Default.Send(new NeedToSwitchOfficeSize(formatSize.SizeIndex));
        }

        /// <summary>
        /// Checks three gates in order, then builds the exporter. A locked format, or a fixed size
        /// that is not available, only shows a sale panel and returns, leaving
        /// Parent.SelectedExporter unchanged. A locked custom size shows the size panel but
        /// continues with a clamped size. Every other case hides both panels.
        /// </summary>
        private void SetExporter(string format, ExporterFormatSizeViewModel formatSize)
        {
            IIconExporter exporter = null;

            // While formats are limited, any non-PNG format is refused; for example 'SVG' shows
            // 'Unlock SVG'. This check runs first, so a format prompt wins over a size prompt.
            if (IsOnlyFreeFormats && format != "PNG")
            {
                SaleFormats.Message = "Unlock " + format;
                SaleFormats.IsShown = true;
                SaleSizes.IsShown = false;

                return;
            }

            // A fixed slot that is not available is refused outright; custom slots are judged by
            // the next check instead.
            if (!formatSize.IsCustom && !formatSize.IsAvaliable)
            {
                SaleFormats.IsShown = false;
                SaleSizes.IsShown = true;
                return;
            }

            // Unlike the gates above, this one does not return. It overwrites the custom value
            // with the size of the last visible, available fixed slot in list order, which is the
            // largest such slot because each table ascends, and the exporter is still built. At
            // least one such slot must exist, or reading Size fails.
            if (formatSize.IsCustom && !formatSize.IsCustomAvaliable && IsOnlyFreeSizes)
            {
                SaleFormats.IsShown = false;
                SaleSizes.IsShown = true;
                formatSize.Size = this.Sizes.LastOrDefault(s => s.IsAvaliable && s.IsCustom == false && s.IsHided == false).Size;
            }
            else
            {
                SaleFormats.IsShown = false;
                SaleSizes.IsShown = false;
            }
            
            // Slots flagged IsGeneral get a '~' before the number, as in 'PNG ~100';
            // CoreSelectedFormatName relies on the space after the format.
            var simNotation = formatSize.IsGeneral ? "~" : "";
            
            switch (format)
            {
                case "PNG":
                    // The name, size, units and SizeIndex all come from the slot, and
                    // GetSelectedSize later matches on that SizeIndex.
                    exporter = new PngExporter($"PNG {simNotation}{formatSize.Size}", formatSize.Size, formatSize.Units) { SizeIndex = formatSize.SizeIndex };
                    break;

                case "SVG":
                    exporter = new SvgExporter($"SVG {simNotation}{formatSize.Size}", formatSize.Size, formatSize.Units) { SizeIndex = formatSize.SizeIndex };
                    break;

                case "PDF":
                    exporter = new PdfExporter($"PDF {simNotation}{formatSize.Size}", formatSize.Size, formatSize.Units) { SizeIndex = formatSize.SizeIndex };
                    break;

                case "EPS":
                    exporter = new EpsExporter($"EPS {simNotation}{formatSize.Size}", formatSize.Size, formatSize.Units) { SizeIndex = formatSize.SizeIndex };
                    break;

                case "ICO":
                    // ICO ignores the slot's size and index and is named just 'ICO'.
                    exporter = new IcoExporter("ICO");
                    break;

                // An unknown format is only logged: the current exporter is kept, but the refresh
                // below still runs.
                default:
                    Log.Error("undefined exporter format " + format);
                    break;
            }

            // IsCustomSizeSelected follows the slot only when an exporter was actually built.
            if (exporter != null)
            {
                Parent.SelectedExporter = exporter;
                IsCustomSizeSelected = formatSize.IsCustom;
            }

            Refresh();
            if (!formatSize.IsCustom)
            {
                IsPanelOpened = false;
            }
        }
        #endregion exporter api
    }
}
