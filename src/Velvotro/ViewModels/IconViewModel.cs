/*
 * Wraps one icon for display in a list: it renders the icon's SVG to an image on a background
 * scheduler and raises the change notification on the UI thread. Clipboard, export and collection
 * actions read the owning list's selected exporter, colour and collection. Paid-only actions check
 * IsExportable first and send a message instead. `_imageLoadingTokenSource` is shared between the
 * property getter, the loaders and the cancel call. While it is non-null, a load is in flight and
 * no second one starts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using Velvotro.Common;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Velvotro.Messages;
using Velvotro.Messages.FUE;
using Velvotro.Repository;
using Velvotro.Services;
using Velvotro.Utils;

namespace Velvotro.ViewModels {
    /// <summary>
    /// Holds a back-reference to the owning list, which supplies the exporter, colour and
    /// collection used by the commands, and to the icon model whose SVG fields it loads and clears.
    /// </summary>
    public class IconViewModel : ViewModelBase {
        private readonly IconsListViewModel _iconsListViewModel;
        private ImageSource _imageSource;
        public bool _isExportable;
        public bool _isCollectionMode;
        /// <summary>
        /// Non-null only while a background load is queued or running. It serves both as the cancel
        /// handle and as the guard against starting a second load.
        /// </summary>
        private CancellationTokenSource _imageLoadingTokenSource;
        private bool _isSelected;

        public Icon Icon { get; }
        public long Rating { get; set; }

        /// <summary>
        /// Underscores become spaces before title-casing, so "arrow_left" shows as "Arrow Left". A
        /// null or empty name yields an empty string.
        /// </summary>
        public string Name => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(string.IsNullOrEmpty(Icon.Name) ? string.Empty : Icon.Name.Replace("_", " "));
        public PlatformType Platform => Icon.Platform;

        public ImageSource ImageSource {
            // Reading the image starts a background load when none is cached. It returns whatever
            // is cached now, possibly null. The later property-changed notification makes bindings
            // read it again.
            get {
                // Returns null while a cancelled load has not yet cleared its token source, so a
                // binding read does not restart work that was just cancelled.
                if(_imageLoadingTokenSource != null && _imageLoadingTokenSource.IsCancellationRequested)
                    return null;

                LoadImage();

                return _imageSource;
            }

            set { _imageSource = value; }
        }

        public bool IsExportable {
            get { return _isExportable; }
            set {
                // Raises the notification only on a real change, unlike IsCollectionMode and
                // IsSelected, which raise on every assignment.
                if(_isExportable == value)
                    return;

                _isExportable = value;
                RaisePropertyChanged("IsExportable");
            }
        }

        public bool IsCollectionMode {
            get { return _isCollectionMode; }
            set {
                _isCollectionMode = value;
                RaisePropertyChanged("IsCollectionMode");
            }
        }

        /// <summary>
        /// Icons of the Common platform get Find Similar but no web links; the next two properties
        /// hide the links for them.
        /// </summary>
        public Visibility IsFindSimilarVisibility {
            get {
                if(Platform == PlatformType.Common)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        public Visibility IsCopyLinkToIcons8IconVisibility {
            get {
                if(Platform == PlatformType.Common)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility IsCopyLinkToCdnIconVisibility {
            get {
                // The CDN link is offered only for a known, non-Common platform while the current
                // format is the image format. UpdateState re-raises this when that format changes.
                if(Platform == PlatformType.Common || Platform == PlatformType.Unknown ||
                   Icons8Core.CurrentFormat != FormatType.FormatImage)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Each read of these properties builds a new command bound to the handler below; the
        /// commands keep no state of their own.
        /// </summary>
        public RelayCommand CopyShortcutCommand => new RelayCommand(OnCopyShortcutCommandExecute);
        public RelayCommand CopyImageCommand => new RelayCommand(OnCopyImageCommandExecute);
        public RelayCommand FindSimilarCommand => new RelayCommand(OnFindSimilarCommandExecute);
        public RelayCommand ExportIconCommand => new RelayCommand(OnExportIconCommandExecute);
        public RelayCommand DeleteIconCommand => new RelayCommand(OnDeleteIconCommandExecute);
        public RelayCommand CopyLinkToIcons8Command => new RelayCommand(OnCopyLinkToIcons8CommandExecute);
        public RelayCommand CopyLinkToCdnCommand => new RelayCommand(OnCopyLinkToCdnCommandExecute);
        public RelayCommand<CollectionViewModel> AddToCollectionCommand => new RelayCommand<CollectionViewModel>(OnAddToCollectionCommandExecute);

        public IconViewModel(IconsListViewModel iconsListViewModel, Icon icon, bool isExportable, bool isCollectionMode) {
            _iconsListViewModel = iconsListViewModel;
            Icon = icon;
            // Assigns the backing fields directly, so no change notifications fire during
            // construction.
            _isExportable = isExportable;
            _isCollectionMode = isCollectionMode;
        }

        private void OnCopyLinkToCdnCommandExecute() {
            // Looks the icon up again in the list's full icon set and does nothing if it is no
            // longer there.
            var icon = _iconsListViewModel.AllIcons.FirstOrDefault(i => i.Icon.Id == Icon.Id)?.Icon;

            if(icon == null)
                return;

            var iconName = icon.Name.ToLower().Replace(" ", "_");
            var platformType = icon.Platform.GetName();
            var size = Icons8Core.CurrentSize.ToString();
            var colorPostfix = "";
            // Single-colour icons carry the current colour as a hex path segment without the '#'
            // and without alpha. For example, opaque red (255,255,0,0) becomes "/FF0000".
            // Multicolour icons get no colour segment.
            if(!Icon.IsMulticolor) {
                var c = Icons8Core.CurrentColor;
                colorPostfix = "/" + System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B)).TrimStart('#');
            }

            var url = "https://png.velvotro.com/" + iconName + "/" + platformType + "/" + size + colorPostfix;

            ClipboardHelper.SetText(url);
        }

        private void OnAddToCollectionCommandExecute(CollectionViewModel vm) {
            Messenger.Default.Send(new AddIconToCollectionMessage(vm));
        }

        private void OnCopyShortcutCommandExecute() {
            if(!IsExportable) {
                ShowPaidFUE();
                return;
            }

            try {
                // Writes the icon to a temp file and puts that path on the clipboard as a file
                // drop, so it pastes as a file rather than as image data.
                string path = ExportToTempFile();

                Clipboard.SetFileDropList(new StringCollection() { path });
            } catch(Exception e) {
                Icons8Core.Log.Error(e, "Failed to copy image file to clipboard");
            }
        }

        public void ShowPaidFUE() {
            // Picks which paid-feature message to send; the non-UWP message carries the selected
            // exporter's format, or null if no list or exporter is set.
            if(Icons8Core.IsUWP)
                Messenger.Default.Send(new PaidIconMessage(this));
            else
                Messenger.Default.Send(new PaidFeatureMessage(_iconsListViewModel?.SelectedExporter?.Type));
        }
        
        public void OnCopyLinkToIcons8CommandExecute() {
            var icon = _iconsListViewModel.AllIcons.FirstOrDefault(i => i.Icon.Id == Icon.Id)?.Icon;

            if(icon == null)
                return;

            ClipboardHelper.SetText("https://velvotro.com/icon/" + Icon.Id + "/icon");
        }
        
        public void OnDeleteIconCommandExecute() {
            var collection = _iconsListViewModel.SelectedCollection;

            if(collection == null)
                return;

            // Sends the removal to collection handlers first, then drops the item from the visible
            // list if it is present.
            Messenger.Default.Send(new DeleteIconFromCollectionMessage(Icon, collection));

            var iconModel = _iconsListViewModel.Icons.FirstOrDefault(i => i.Icon.Id == Icon.Id);
            if(iconModel == null)
                return;

            _iconsListViewModel.Icons.Remove(iconModel);
        }
        
        private void OnCopyImageCommandExecute() {
            if(!IsExportable) {
                ShowPaidFUE();
                return;
            }

            try {
                // Image formats copy the rendered picture at the exporter's platform size, for
                // example 48×48. Other formats put the exporter's SVG-derived bytes on the
                // clipboard under its MIME type.
                if(_iconsListViewModel.SelectedExporter.Type == FormatType.FormatImage) {
                    int size = _iconsListViewModel.SelectedExporter.GetPlatformSize(Platform);
                    ImageSource.CopyToClipboard(size, size);
                } else {
                    int size = _iconsListViewModel.SelectedExporter.GetPlatformSize(Platform);
                    using(var stream = new MemoryStream(_iconsListViewModel.SelectedExporter.GetIconSvgData(Icon, _iconsListViewModel.SelectedColor, size))) {
                        Clipboard.SetData(_iconsListViewModel.SelectedExporter.MimeType, stream);
                    }
                }
            } catch(Exception e) {
                Icons8Core.Log.Error(e, "Failed to copy image data to clipboard");
            }
        }
        
        private void OnFindSimilarCommandExecute() {
            _iconsListViewModel.FindSimilarIcons(this, Icon);
        }

        private void OnExportIconCommandExecute() {
            if(!IsExportable) {
                ShowPaidFUE();
                return;
            }

            try {
                // A null file name is passed here, unlike ExportToTempFile, which supplies a path.
                _iconsListViewModel.SelectedExporter.ExportIcon(Icon, _iconsListViewModel.SelectedColor, null);
            } catch(Exception e) {
                Icons8Core.Log.Error(e, "Failed to export image file");
            }
        }

        public void UpdateColor() {
            // Re-renders only single-colour icons that already have an image and no load in
            // flight; multicolour icons keep their own colours.
            if(_imageSource == null || Icon.IsMulticolor || _imageLoadingTokenSource != null)
                return;

            CreateImageSource();
        }

        public void CreateImageSource() {
            if(_imageLoadingTokenSource != null)
                return;

            _imageLoadingTokenSource = new CancellationTokenSource();
            CancellationToken token = _imageLoadingTokenSource.Token;

            // Captures the token now, so the queued action still sees a later cancel even after
            // CancelIconLoad clears the field.
            LifoPriorityScheduler.BelowNormal.AddAction(() => CreateImageSourceInternal(token));
        }

        private void CreateImageSourceInternal(CancellationToken token) {
            try {
                // The token is checked before and after the possibly slow data load, so a cancel
                // during either step skips the rendering.
                if(token.IsCancellationRequested)
                    return;

                if(!Icon.IsSvgDataLoaded)
                    LoadIconData();

                if(token.IsCancellationRequested)
                    return;

                // Prefers the SvgS data and falls back to Svg.
                _imageSource = SvgToDrawingConverter.GetDrawingImage(Icon.IsMulticolor, Icon.SvgS ?? Icon.Svg, token);
                if(_imageSource != null) {
                    // Raised through the dispatcher because this runs on the scheduler's thread,
                    // not the UI thread.
                    DispatcherHelper.RunAsync(() => RaisePropertyChanged("ImageSource"));
                }
            } catch(DatabaseCorruptedException) {
                DispatcherHelper.RunAsync(() => Messenger.Default.Send(new DatabaseCorruptedMessage()));
            } finally {
                // Clears the in-flight marker, whether the load succeeded, was cancelled or failed,
                // so a later request can start a new load; a newer load's marker is left alone.
                if(_imageLoadingTokenSource?.Token == token)
                    _imageLoadingTokenSource = null;
            }
        }

        private void LoadIconData() {
            // In collection mode the user repository is asked for the data first, then the main
            // repository.
            if(IsCollectionMode) {
                SimpleIoc.Default.GetInstance<IUserRepository>().GetIconData(Icon);
                IconsApp.Repo.GetIconData(Icon);
            } else {
                IconsApp.Repo.GetIconData(Icon);
            }
        }

        public void UpdateState() {
            RaisePropertyChanged(() => IsCopyLinkToCdnIconVisibility);
        }

        public void LoadImage() {
            // Starts a load only when no image is cached; CreateImageSource also ignores the call
            // while a load is in flight.
            if(_imageSource != null)
                return;

            CreateImageSource();
        }

        public void CancelIconLoad() {
            // Cancels the running load and clears the marker at once. The next ImageSource read
            // may therefore queue a fresh load.
            _imageLoadingTokenSource?.Cancel();
            _imageLoadingTokenSource = null;
        }
        
        public void ClearIconData() {
            _imageSource = null;

            // Drops the rendered image. For platforms other than Common it also drops the SVG
            // text, so the next render reloads it from the repository.
            if(Icon.Platform != PlatformType.Common) {
                Icon.Svg = Icon.SvgS = null;
            }
        }

        public int Size => Icon.Platform.GetRenderSize();

        public bool IsSelected {
            get { return _isSelected; }
            set {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public string ExportToTempFile() {
            if(!Icon.IsSvgDataLoaded)
                LoadIconData();

            string tempDir = Path.GetTempPath();
            string filename;
            int postfix = 0;
            int size = _iconsListViewModel.SelectedExporter.GetPlatformSize(Icon.Platform);

            // Tries names until one does not exist, at most ten times. If all ten exist, the last
            // name tried is used anyway. For example, "home page" exported to PNG at 48 px tries
            // "velvotro_home_page_48px", then "velvotro_home_page_48px_1", and so on.
            do {
                string extendedName = Icon.Name.Replace(" ", "_");
                // Vector-style formats (XAML, EPS, AI, SVG, PDF) leave the pixel size out of the
                // name; other formats add "_<size>px" when the size is positive.
                if(_iconsListViewModel.SelectedExporter.Type == FormatType.FormatXaml ||
                   _iconsListViewModel.SelectedExporter.Type == FormatType.FormatEps ||
                   _iconsListViewModel.SelectedExporter.Type == FormatType.FormatAi ||
                   _iconsListViewModel.SelectedExporter.Type == FormatType.FormatSvg ||
                   _iconsListViewModel.SelectedExporter.Type == FormatType.FormatPdf) {
                    extendedName += postfix == 0 ? string.Empty : "_" + postfix;
                } else {
                    extendedName += (size > 0 ? "_" + size + "px" : string.Empty) + (postfix == 0 ? string.Empty : "_" + postfix);
                }

                string filenameWithoutExtension = "velvotro_" + extendedName;

                filename = Path.Combine(tempDir, filenameWithoutExtension + _iconsListViewModel.SelectedExporter.FileExtension);
                postfix++;
            } while(File.Exists(filename) && postfix < 10);

            // The icon is written only after the name is chosen, and the chosen path is returned
            // for the clipboard file drop.
            _iconsListViewModel.SelectedExporter.ExportIcon(Icon, _iconsListViewModel.SelectedColor, filename);
            return filename;
        }
    }
}
