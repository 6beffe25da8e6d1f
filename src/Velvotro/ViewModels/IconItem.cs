/*
 * Wraps one icon as a tile view model, with its display name, visibility flags and a vector
 * drawing built on demand, and turns the tile's commands into clipboard, export, find-similar and
 * delete actions. Every copy and export goes through the owning IconsList's selected exporter and
 * color. When the tile is not exportable, the action is refused with a paid-feature dialog.
 * Successful copies and exports report a download event, and failures are logged and swallowed.
 * Setting Color repaints the drawing in place once LoadImage has built it.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Api;
using Velvotro.Common;
using Velvotro.Data;
using Velvotro.Interfaces;
using Velvotro.Messages;
using Velvotro.Views;
using NLog;
using Velvotro.Core;

namespace Velvotro.ViewModels
{
    public class IconItem : ViewModelBase
    {
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Supplies the selected exporter, color and collection, and holds the Icons collection
        /// that copy-link and delete search by Id.
        /// </summary>
        private readonly IconsList _iconsList;

        private readonly Interfaces.Icon _icon;
        private Color _color;
        private bool _isExportable;
        private bool _isCollectionMode;

        public Interfaces.Icon GetIcon()
        {
            return _icon;
        }

        public string Name
        {
            get
            {
                // Underscores become spaces and each word is title-cased, so "arrow_left" shows as
                // "Arrow Left". A null or empty name gives an empty string.
                string name = string.IsNullOrEmpty(_icon.Name) ? string.Empty : _icon.Name.Replace("_", " ");
                return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name);
            }
        }
        public PlatformType Platform => _icon.Platform;

        public DateTime CreatedDate => _icon.CreatedDate;

        public string Svg => _icon.Svg;

        public Color Color
        {
            get { return _color; }
            // No change notification is raised; the color is painted into the existing drawing, or
            // applied later by LoadImage if the drawing is not built yet.
            set
            {
                _color = value;
                UpdateColor();
            }
        }

        public DrawingImage VectorImageSource { get; private set; }

        public bool IsExportable
        {
            get { return _isExportable; }
            set
            {
                if (_isExportable == value) { return; }
                _isExportable = value;
                RaisePropertyChanged(nameof(IsExportable));
                // Opacity is derived from IsExportable, so it is announced too: 1 for exportable
                // tiles and 0.5 otherwise.
                RaisePropertyChanged(() => Opacity);
            }
        }

        public bool IsCollectionMode
        {
            get { return _isCollectionMode; }
            set
            {
                _isCollectionMode = value;
                RaisePropertyChanged(nameof(IsCollectionMode));
                RaisePropertyChanged(nameof(IsCollectionModeVisibility));
            }
        }

        public Visibility IsCollectionModeVisibility => IsCollectionMode ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Find-similar is offered only for user icons, and open-icon only for all other platforms.
        /// </summary>
        public Visibility IsFindSimilarVisibility => Platform == PlatformType.My ? Visibility.Visible : Visibility.Collapsed;

        public Visibility IsOpenIconVisibility => Platform != PlatformType.My ? Visibility.Visible : Visibility.Collapsed;

        public double Opacity => IsExportable ? 1d : 0.5;

        public RelayCommand CopyShortcutCommand { get; }

        public RelayCommand CopyImageCommand { get; }

        public RelayCommand FindSimilarCommand { get; }

        public RelayCommand ExportIconCommand { get; }

        public RelayCommand DeleteIconCommand { get; }  

        public RelayCommand CopyLinkCommand { get; }        

        public IconItem(IconsList iconsList, Interfaces.Icon icon, bool isExportable, Color color)
        {
            _analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();

            _iconsList = iconsList;
            _icon = icon;

            _isExportable = isExportable;
            _color = color;

            CopyShortcutCommand = new RelayCommand(OnCopyShortcutCommandExecute);
            CopyImageCommand = new RelayCommand(OnCopyImageCommandExecute);
            FindSimilarCommand = new RelayCommand(OnFindSimilarCommandExecute);
            ExportIconCommand = new RelayCommand(OnExportIconCommandExecute);
            DeleteIconCommand = new RelayCommand(OnDeleteIconCommandExecute);
            CopyLinkCommand = new RelayCommand(OnCopyLinkCommandExecute);
        }

        private void OnCopyShortcutCommandExecute()
        {
            // Locked tiles open the paid-feature dialog modally and copy nothing.
            if (!IsExportable)
            {
                new PaidFeatureWindow(_iconsList, "Clicked on not accessible icon").ShowDialog();
                return;
            }

            try
            {                
                // The icon is written to a temporary file and offered as a file drop, so pasting
                // yields a file in the selected format.
                string file = ExportToTempFile();
                Clipboard.SetFileDropList(new StringCollection {file});
                SendDownloadAnalyticsEvent("copy_to_clipboard");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to copy image file to clipboard");
            }
        }

        private void OnCopyImageCommandExecute()
        {
            if (!IsExportable)
            {
                new PaidFeatureWindow(_iconsList, "Clicked on not accessible icon").ShowDialog();
                return;
            }

            try
            {
                // PNG renders the loaded drawing at the exporter's size for this platform. Other
                // formats put the exporter's raw bytes on the clipboard under its MIME type.
                if (_iconsList.SelectedExporter.Type == FormatType.Png)
                {
                    int size = _iconsList.SelectedExporter.GetPlatformSize(Platform);
                    VectorImageSource.CopyToClipboard(size, size);
                }
                else
                {
                    using (var stream = new MemoryStream(_iconsList.SelectedExporter.GetIconSvgData(_icon, _iconsList.SelectedColor)))
                    {
                        Clipboard.SetData(_iconsList.SelectedExporter.MimeType, stream);
                    }
                }
                SendDownloadAnalyticsEvent("copy_to_clipboard");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to copy image data to clipboard");
            }
        }

        private void OnFindSimilarCommandExecute()
        {
            _iconsList.FindSimilarIcons(this, _icon);
        }

        private void OnExportIconCommandExecute()
        {
            if (!IsExportable)
            {
                new PaidFeatureWindow(_iconsList, "Clicked on not accessible icon").ShowDialog();
                return;
            }

            try
            {
                // The event is sent only when ExportIcon reports true.
                if (_iconsList.SelectedExporter.ExportIcon(_icon, _iconsList.SelectedColor))
                {
                    SendDownloadAnalyticsEvent("export");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to export image file");
            }
        }       

        public void OnCopyLinkCommandExecute()
        {
            // The link is built from the entry in the list that has the same Id; nothing happens
            // when there is no such entry.
            var sourceItem = _iconsList.Icons.FirstOrDefault(i => i.GetIcon().Id == _icon.Id);
            var originIcon = sourceItem?.GetIcon();

            if (originIcon == null) { return; }

            // Lower-cased with spaces turned to hyphens, so "Arrow Left" becomes "arrow-left".
            var originName = originIcon.Name.ToLower().Replace(" ", "-");
            var link = $"https://icons.example/web-app/{originIcon.OriginId}/{originName}";
            // Queued on the dispatcher, so the tracking call below may run before the text reaches
            // the clipboard.
            DispatcherHelper.RunAsync(() =>
            {
                System.Windows.Forms.Clipboard.SetText(link);
            });
            Icons8Core.Log.Track("copy_to_clipboard", "icon_link", originIcon.OriginId.ToString());
        }

        public void OnDeleteIconCommandExecute()
        {
            // Works only while a collection is selected. The message carries the removal from the
            // collection, and the tile is then dropped from the visible list.
            var collection = _iconsList.SelectedCollection;
            if (collection == null) { return; }

            Messenger.Default.Send(new DeleteIconFromCollectionMessage(_icon, collection));

            // Matched by Id, not by reference to this tile.
            var deletedItem = _iconsList.Icons.FirstOrDefault(i => i.GetIcon().Id == _icon.Id);
            if (deletedItem == null) { return; }

            _iconsList.Icons.Remove(deletedItem);
        }

        /// <summary>
        /// Multicolor icons keep their own colors. An icon with unknown coloring has its drawing
        /// checked once with Icons8Core.Svg.IsColor, and the result is stored so later calls skip the
        /// check; IsMulticolor is read again after that. Only a DrawingGroup drawing is recolored.
        /// </summary>
        private void UpdateColor()
        {
            if (_icon.IsMulticolor)
            {
                return;
            }

            if (VectorImageSource != null && VectorImageSource.Drawing is DrawingGroup)
            {
                DrawingGroup source = VectorImageSource.Drawing as DrawingGroup;
                if (_icon.UnknownColoring)
                {
                    _icon.IsMulticolorForce = Icons8Core.Svg.IsColor(source);
                    _icon.UnknownColoring = false;
                }
                if (_icon.IsMulticolor)
                {
                    return;
                }
                source.FillDrawingGroup(Color);
            }
        }

        /// <summary>
        /// Builds the drawing only once, and later calls return at once. A color that is not the
        /// default is applied straight away. The change is raised by hand because the setter is
        /// private and raises nothing.
        /// </summary>
        public void LoadImage()
        {
            if (VectorImageSource != null) { return; }

            VectorImageSource = SvgToDrawingProvider.GetDrawingImage(_icon.GetAppID(), _icon.Svg);

            if (Color != default(Color))
            {
                UpdateColor();
            }

            RaisePropertyChanged(() => VectorImageSource);
        }

        /// <summary>
        /// Picks the first temp-folder name that does not exist yet, adding _1, _2 and so on. For a
        /// PNG exporter of size 24 and an icon named "arrow left", it tries "arrow left_24px", then
        /// "arrow left_24px_1". A size of 0 or less drops the px part. Sketch and Figma names use
        /// underscores for spaces and carry no size. The icon is then exported to the chosen path.
        /// </summary>
        public string ExportToTempFile()
        {
            string path = Path.GetTempPath();

            int i = 0;
            string file;
            var platformSize = _iconsList.SelectedExporter.GetPlatformSize(_icon.Platform);
            do
            {
                string name;
                if (_iconsList.SelectedExporter.Type == FormatType.Sketch || _iconsList.SelectedExporter.Type == FormatType.Figma)
                {
                    name = $"{_icon.Name.Replace(" ", "_")}{(i == 0 ? string.Empty : "_" + i)}";
                }
                else
                {
                    name = _icon.Name + (platformSize > 0 ? "_" + platformSize + "px" : string.Empty) + (i == 0 ? string.Empty : "_" + i);
                }
                file = Path.Combine(path, name + _iconsList.SelectedExporter.FileExtension);
                i++;
            } while (File.Exists(file));
            _iconsList.SelectedExporter.ExportIcon(_icon, _iconsList.SelectedColor, file);
            return file;
        }

        public void SendDownloadAnalyticsEvent(string downloadType)
        {
            // Reports the lower-cased format name, such as "png", the exporter's size for this
            // platform, the platform and how the icon was taken.
            _analyticsService.DownloadedIcon(_iconsList.SelectedExporter.Type.ToString().ToLowerInvariant(), _iconsList.SelectedExporter.GetPlatformSize(Platform), Platform, downloadType);
        }

        /// <summary>
        /// One logger shared by all tiles for command failures.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    }
}
