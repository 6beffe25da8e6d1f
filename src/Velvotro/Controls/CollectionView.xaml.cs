/*
 * Drives one collection tile. It listens on the MVVM Light messenger for load begin, complete and
 * failure messages about its own collection, switches the four preview slots in and out of their
 * loading state, and pushes the name, icons and last chosen fill color into the
 * CollectionViewModel. Icons arrive in three ways: dragged in, read from SVG files chosen in a
 * dialog or dropped, or delivered by messages. AddIcons clones them with fresh ids, filters out
 * duplicates, stores them through the user repository and, for signed-in users, sends them to the
 * sync service. Messenger handlers are registered in OnLoaded and removed in OnUnloaded, so they
 * only fire while the tile is loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Velvotro.Api.Sync.Messages;
using Velvotro.Data;
using Velvotro.Interfaces;
using Velvotro.Messages;
using Velvotro.ViewModels;
using Velvotro.Views;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Clipboard = System.Windows.Forms.Clipboard;
using System.IO;
using Velvotro.Core;
using Microsoft.Win32;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using DataObject = System.Windows.DataObject;
using DragEventArgs = System.Windows.DragEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using Svg = Velvotro.Core.Icons8Core.Svg;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Velvotro.Controls
{
    /// <summary>
    ///     Interaction logic for CollectionView.xaml
    /// </summary>
    public partial class CollectionView
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Loaded once and shared by every tile, so the once-a-day login prompt throttle in
        /// NeedToShowLoginTooltip applies across all collections, not per tile.
        /// </summary>
        private static CollectionTooltipSettings _CollectionTooltipSettings = Settings.Load<CollectionTooltipSettings>();
        /// <summary>
        /// Only its Enabled flag is read here, as one of the conditions for the login prompt.
        /// </summary>
        private static TooltipSettings _TooltipSettings = Settings.Load<TooltipSettings>();

        private readonly ILicenseService _licenseService;
        private readonly ISyncService _syncService;
        private readonly ISettingsService _settingsService;
        private readonly IUserRepository _repository;
        /// <summary>
        /// The collection that AddIcons works on. It is filled from ViewModel.Collection on the
        /// first AddIcons call and refreshed by each UploadSvg; between those, AddIcons keeps using
        /// it even if ViewModel.Collection is replaced.
        /// </summary>
        private Collection _collection;
        /// <summary>
        /// Taken while the icon array of _collection is read and replaced, since upload workers
        /// add their files' icons at the same time.
        /// </summary>
        private readonly object _iconsLock = new object();

        /// <summary>
        /// The TextBox sits inside the NameEdit Thumb's ControlTemplate, so it is looked up through
        /// the template on every access and is null until that template has been applied.
        /// </summary>
        public TextBox NameTextBox => NameEdit.Template.FindName("NameTextBox", NameEdit) as TextBox;

        public CollectionView()
        {
            this.InitializeComponent();
            // The bar is only shown during SVG uploads; UploadSvg reveals it and the last
            // completed worker hides it again.
            ProgressBar.Visibility = Visibility.Hidden;
            // Services are resolved from the SimpleIoc container rather than passed in, so the
            // container must be set up before any tile is created.
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _syncService = SimpleIoc.Default.GetInstance<ISyncService>();
            _settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            _repository = SimpleIoc.Default.GetInstance<IUserRepository>();
        }

        public CollectionViewModel ViewModel
        {
            // Returns null when the DataContext is any other type.
            get { return DataContext as CollectionViewModel; }
            private set { DataContext = value; }
        }


        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Mirrors the registrations in OnLoaded, so a removed tile stops receiving these
            // messages.
            Messenger.Default.Unregister<LoadIconsFromCollectionBeginMessage>(this);
            Messenger.Default.Unregister<LoadIconsFromCollectionCompleteMessage>(this);
            Messenger.Default.Unregister<LoadIconsFromCollectionFailureMessage>(this);
            Messenger.Default.Unregister<ColorChangedMessage>(this);
            Messenger.Default.Unregister<NewUserIconsForCollectionMessage>(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Registering before the load call below ensures the begin, complete and failure
            // messages for that load reach this tile.
            Messenger.Default.Register<LoadIconsFromCollectionBeginMessage>(this, GetCollectionBegin);
            Messenger.Default.Register<LoadIconsFromCollectionCompleteMessage>(this, GetIconsComplete);
            Messenger.Default.Register<LoadIconsFromCollectionFailureMessage>(this, GetIconsFailure);
            Messenger.Default.Register<ColorChangedMessage>(this, ColorChanged);
            Messenger.Default.Register<NewUserIconsForCollectionMessage>(this, NewUserIcons);
            // Icons already in memory are shown at once and the slots leave their loading state.
            // Otherwise a saved collection asks the sync service to load them, and the result
            // comes back through GetIconsComplete or GetIconsFailure. A new collection has nothing
            // to load.
            if (ViewModel?.Collection?.Icons != null)
            {
                ViewModel.SetIcons(ViewModel.Collection.Icons);
                IconSlot1.IsLoading = false;
                IconSlot2.IsLoading = false;
                IconSlot3.IsLoading = false;
                IconSlot4.IsLoading = false;
                FillColor(GetLastChoosenColor());
            }
            else if (!ViewModel.IsNew)
            {
                _syncService.LoadIconsFromCollection(ViewModel.Collection.Id);
            }

            // New collections open straight into rename mode.
            if (ViewModel.IsNew)
            {
                EditName();
            }
        }

        private void NewUserIcons(NewUserIconsForCollectionMessage message)
        {
            // Each message reaches every tile, so the collection id check ensures only the
            // matching tile adds the icons.
            if (ViewModel.Collection.Id == message.CollectionID)
            {
                AddIcons(message.Icons);
            }
        }

        private void ColorChanged(ColorChangedMessage message)
        {
            // Unlike the load messages, color changes are not filtered by id and apply to every
            // tile.
            FillColor(message.Color);
        }

        private void FillColor(Color color)
        {
            ViewModel.FillColor(color);
        }

        private void GetIconsFailure(LoadIconsFromCollectionFailureMessage message)
        {
            // Messages may arrive on another thread, so the work is posted to the UI dispatcher
            // before the view model is touched. The matching tile shows an empty icon set.
            DispatcherHelper.RunAsync(() =>
            {
                if (message.CollectionId == ViewModel.Collection.Id)
                {
                    ViewModel.SetIcons(new Icon[] { });
                }
            });
        }

        private void GetIconsComplete(LoadIconsFromCollectionCompleteMessage message)
        {
            // Posted to the dispatcher for the same reason as the failure handler.
            DispatcherHelper.RunAsync(() =>
            {
                OnGetIconsComplete(message.Collection);
            });
        }

        private void OnGetIconsComplete(Collection collection)
        {

            // Server data is applied only to the tile whose collection id matches. The slots then
            // leave their loading state and the saved color is applied.
            if (collection?.Id == ViewModel.Collection.Id)
            {
                ViewModel.SetName(collection?.Name);
                ViewModel.SetIcons(collection?.Icons);
                IconSlot1.IsLoading = false;
                IconSlot2.IsLoading = false;
                IconSlot3.IsLoading = false;
                IconSlot4.IsLoading = false;
                ViewModel.FillColor(GetLastChoosenColor());

                // The collection is saved locally on a thread-pool thread, so the UI thread does
                // not wait on storage.
                ThreadPool.QueueUserWorkItem((s) =>
                {
                    _repository.SaveCollection(collection);
                });
            }
        }

        Color GetLastChoosenColor()
        {
            // Parses the stored string with WPF's ColorConverter; for example "#FF0000" gives red.
            // Empty values and values that fail to parse fall back to RGB 5B,5B,5B, and parse
            // failures are logged instead of thrown.
            var color = _settingsService.LastChoosenColor;
            var defaultColor = Color.FromRgb(0x5B, 0x5B, 0x5B);
            try
            {
                if (string.IsNullOrEmpty(color))
                    return defaultColor;

                return (Color)ColorConverter.ConvertFromString(color);
            }
            catch (Exception e)
            {
                Log.Error(e, $"Failure to parse last color from settings: {color}");
                return defaultColor;
            }
        }

        void GetCollectionBegin(LoadIconsFromCollectionBeginMessage message)
        {
            DispatcherHelper.RunAsync(() =>
            {
                OnGetCollectionBegin(message.CollectionId);
            });
        }

        private void OnGetCollectionBegin(string id)
        {
            // Puts all four slots into loading state for the matching collection;
            // OnGetIconsComplete or OnLoaded clears it.
            if (ViewModel.Collection.Id == id)
            {
                IconSlot1.IsLoading = true;
                IconSlot2.IsLoading = true;
                IconSlot3.IsLoading = true;
                IconSlot4.IsLoading = true;
            }
        }


        private void EditName(object sender, RoutedEventArgs e)
        {
            EditName();
        }

        private void EditName()
        {
            // Shows the editor, focuses it and puts the caret at the end. Names starting with
            // "Collection " are fully selected so typing replaces them. Example: "Collection 3" is
            // selected whole, while "Logos" keeps the caret after the "s".
            NameEdit.Visibility = Visibility.Visible;
            NameTextBox.Focus();
            NameTextBox.SelectionStart = NameTextBox.Text.Length;
            NameTextBox.SelectionLength = 0;
            if (NameTextBox.Text.StartsWith("Collection "))
            {
                NameTextBox.SelectAll();
            }
        }

        private void SyncCollections(object sender, RoutedEventArgs e)
        {
            // Guests get no sync. The true argument is passed to LoadCollections as is.
            if (Icons8Core.IsAuthentificated.Not()) return;
            _syncService.LoadCollections(true);
        }

        private void AddCollection(object sender, RoutedEventArgs e)
        {
            // The tile only announces the request; whatever receives NewCollectionMessage creates
            // the collection.
            Messenger.Default.Send(new NewCollectionMessage());
        }

        private void NameKeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the typed name; Escape only hides the editor and sends no rename from
            // this branch.
            if (e.Key == Key.Return)
            {
                EditCollection(NameTextBox.Text);
            }
            if (e.Key == Key.Escape)
            {
                NameEdit.Visibility = Visibility.Hidden;
            }
        }

        private void EditCollection(string collectionName)
        {
            // Called from both Enter and LostFocus. It updates the name through the view model,
            // queues a local save of the collection on a thread-pool thread, then hands the same
            // object to the sync service on the calling thread.
            var collection = ViewModel.Collection;
            ViewModel.SetName(collectionName);

            NameEdit.Visibility = Visibility.Hidden;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                _repository.SaveCollection(collection);
            });
            _syncService.EditCollection(collection);
        }

        private void NameTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            EditCollection(NameTextBox.Text);
        }

        #region Load icons

        private void OnDrop(object sender, DragEventArgs e)
        {
            // Two drop sources. IconItem arrays under the custom format are converted and added
            // directly; dropped files arrive as paths under the "FileName" format and go through
            // the SVG upload path. Other formats are ignored.
            if (e.Data.GetFormats().Contains("icons8svg"))
            {
                var iconItems = e.Data.GetData("icons8svg") as IconItem[];
                AddIcons(iconItems.Select(i => i.GetIcon()).ToArray());
            }
            else if (e.Data.GetFormats().Contains("FileName"))
            {
                var files = e.Data.GetData("FileName") as string[];
                UploadSvg(files.Select(f => new FileInfo(f)).ToArray());
            }
        }

        Icon GetIconFromFile(string filePath)
        {
            try
            {
                // Any exception while reading the file is logged, and null is returned instead.
                return FileSystemHelper.GetIconFromFile(filePath);
            }
            catch (Exception e)
            {
                Log.Error(e, $"Failure to load a icon from file: {filePath}");
                return null;
            }
        }

        /// <summary>
        /// Returns count of icons added after filtering
        /// </summary>
        int AddIcons(Icon[] newIcons)
        {
            // Runs on the UI thread for drops and messages, and on BackgroundWorker threads for
            // uploads, so every view model update below is posted through DispatcherHelper.
            if (newIcons == null) return 0;
            // Falls back to the view model's collection on first use; if neither exists, nothing
            // is added.
            if (_collection == null)
            {
                _collection = ViewModel.Collection;
                if (_collection == null) return 0;
            }
            try
            {
                // correct Id, delete useless svgs
                newIcons = newIcons.Select(i => CloneIconForCollection(i)).ToArray();
                // The checks and the update below run under the lock, so concurrent upload
                // workers neither overwrite each other's icons nor let a duplicate through.
                lock (_iconsLock)
                {
                    // Removes incoming icons whose id already exists in the collection.
                    if (_collection.Icons != null)
                    {
                        newIcons = newIcons.Where(ni => _collection.Icons.All(ei => ei.Id != ni.Id)).ToArray();
                    }
                    // A user's own icon (My) is also dropped when a stored icon has identical Svg
                    // text, while icons of other platforms skip this check. Example: an own SVG
                    // matching a stored Svg is removed, but a Stencil icon with the same Svg is kept.
                    if (_collection.Icons != null)
                    {
                        //to finally get rid of duplicated icons
                        newIcons = newIcons.Where(i => i.Platform != PlatformType.My
                        || (i.Platform == PlatformType.My && _collection.Icons.All(ei => ei.Svg != i.Svg))).ToArray();
                    }
                    // Returning 0 here means nothing is new, so no prompt, save or sync happens.
                    if (newIcons.Length == 0) return 0;

                    // The check sets ShowTooltip, which opens CollectionPopup through its two-way
                    // binding, so it has to run on the UI thread.
                    DispatcherHelper.RunAsync(() =>
                    {
                        if (NeedToShowLoginTooltip(ViewModel.Collection, newIcons))
                        {
                            ViewModel.ShowTooltip = true;
                        }
                    });

                    // New icons go ahead of existing ones in the stored array. Example: existing
                    // [A, B] plus new [C] gives [C, A, B].
                    var iconList = newIcons.ToList();
                    if (_collection.Icons != null)
                    {
                        iconList.AddRange(_collection.Icons);
                    }
                    _collection.Icons = iconList.ToArray();
                }
                // The view model receives a copy of the array, not the array stored on the
                // collection; SetIcons stores that copy back on the collection, so it takes the
                // lock too.
                DispatcherHelper.RunAsync(() => { lock (_iconsLock) ViewModel.SetIcons(_collection.Icons.ToArray()); });
                DispatcherHelper.RunAsync(() => { ViewModel.FillColor(GetLastChoosenColor()); });
                // Every new icon is saved locally on the calling thread. Only signed-in users also
                // send them to the sync service, so guests keep their icons locally; false is
                // passed to the service as is.
                foreach (var newIcon in newIcons)
                {
                    _repository.SaveIcon(newIcon, _collection);
                }
                if (Icons8Core.IsAuthentificated)
                {
                    _syncService.AddIconsToCollection(newIcons, _collection, false);
                }
                return newIcons.Length;
            }
            catch (Exception e)
            {
                // Any failure while cloning, filtering or saving is logged, and 0 is returned.
                Log.Error(e, $"Failure to add {newIcons?.Length} icons to collection {_collection?.Id}");
                return 0;
            }
        }

        bool NeedToShowLoginTooltip(Collection collection, Icon[] newIcons)
        {
            // All must hold for the prompt: the collection already has more than one icon, fewer
            // than five are being added, tooltips are enabled, the user is not signed in, and more
            // than a day has passed since the last prompt. Example: a guest with 3 icons who drops
            // 1, last prompted 30 hours ago (1.25 days), gets the prompt.
            var icons = collection.Icons;
            if (icons != null && newIcons != null)
            {
                if (icons.Length > 1 && newIcons.Length < 5)
                {
                    if ((DateTime.UtcNow - _CollectionTooltipSettings.LastDisplayNeedToLogin).TotalDays > 1
                        && _TooltipSettings.Enabled
                        && Icons8Core.IsAuthentificated.Not())
                    {
                        // Saving the time before returning is what throttles the prompt; because
                        // the settings object is static, the next prompt from any tile waits
                        // another day.
                        _CollectionTooltipSettings.LastDisplayNeedToLogin = DateTime.UtcNow;
                        _CollectionTooltipSettings.Save();
                        return true;
                    }
                }
            }
            return false;
        }

        private static Icon CloneIconForCollection(Icon icon)
        {
            // The clone gets a fresh id. BaseId is copied from the source's BaseId, or else from
            // its OriginId, since BaseId is assigned second. Example: OriginId 7 with BaseId 0
            // gives BaseId 7, while BaseId 12 wins over any OriginId. If neither is above 0,
            // BaseId stays as Clone set it.
            Icon clone = icon.Clone(GetIconID());
            if (icon.OriginId > 0)
            {
                clone.BaseId = icon.OriginId;
            }
            if (icon.BaseId > 0)
            {
                clone.BaseId = icon.BaseId;
            }
            // Platform is set again after SwitchSize, so the clone stays a Stencil icon whatever
            // SwitchSize changes. The four sized SVG variants are cleared and SizeIndex is reset.
            if (clone.Platform == PlatformType.Stencil)
            {
                clone.SwitchSize();
                clone.Platform = PlatformType.Stencil;
                clone.SvgR16 = null;
                clone.SvgR30 = null;
                clone.SvgR40 = null;
                clone.SvgR80 = null;
                clone.SizeIndex = 0;
            }
            return clone;
        }

        static string GetIconID()
        {
            // A new GUID with its hyphens removed, giving 32 hex characters.
            return Guid.NewGuid().ToString().Replace("-", "");
        }

        #endregion

        private void Remove(object sender, RoutedEventArgs e)
        {
            // Only sends the request; the DeleteCollectionMessage receiver does the deleting.
            Messenger.Default.Send(new DeleteCollectionMessage(ViewModel.Collection));
        }
        private void UploadSVG_Click(object sender, RoutedEventArgs e)
        {
            UploadSvg();
        }

        private void UploadSVG_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UploadSvg();
        }
        private void UploadSvg()
        {
            // A null or empty result makes the overload below return at once.
            UploadSvg(FileSystemHelper.GetSvgFilesByDialog());
        }

        private void UploadSvg(FileInfo[] svgFiles)
        {
            // Starts one BackgroundWorker per file, all at once. Maximum is set to the file count
            // and each completion adds one, so the last completion hides the bar and reloads
            // collections. Example: 3 files set Maximum to 3, and the bar hides when Value reaches
            // 3.
            if (svgFiles == null || svgFiles.Length == 0) return;
            try
            {
                ProgressBar.Minimum = 0;
                ProgressBar.Maximum = svgFiles.Count();
                ProgressBar.Value = 0;
                ProgressBar.Visibility = Visibility.Visible;
                // Refreshed here so that AddIcons on the worker threads targets this tile's
                // current collection.
                _collection = ViewModel.Collection;
                foreach (var file in svgFiles)
                {
                    var worker = new BackgroundWorker();
                    worker.DoWork += UploadIcon_DoWork;
                    worker.RunWorkerCompleted += UploadIcon_RunWorkerCompleted;
                    worker.RunWorkerAsync(file);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failure to add icons from files to collection");
            }
        }

        private void UploadIcon_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread where the workers were started. Failed files count too,
            // because DoWork catches its own errors, so the bar still reaches Maximum.
            ProgressBar.Value++;
            if (ProgressBar.Value == ProgressBar.Maximum)
            {
                ProgressBar.Visibility = Visibility.Hidden;
                _syncService.LoadCollections(true);
            }
        }

        private void UploadIcon_DoWork(object sender, DoWorkEventArgs e)
        {
            // Worker thread: parses the file and adds the icon; AddIcons posts its view model
            // updates to the dispatcher.
            var file = (FileInfo)e.Argument;
            try
            {
                var icon = FileSystemHelper.GetIconFromFile(file.FullName);
                AddIcons(new Icon[] { icon });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failure to uplload icon from " + file.FullName);
            }
        }

        private void CollectionPopup_Opened(object sender, EventArgs e)
        {
            // Picks the popup content first, then which arrow points at the tile. If the tile's
            // screen top plus its height plus the popup height exceeds the work area height, the
            // bottom arrow is shown, otherwise the top one. Example: top 700, tile 120, popup 150
            // on a 900-high work area gives 970 > 900, so the bottom arrow.
            SelectTooltipMode();

            var location = this.PointToScreen(new Point(0, 0));
            var workingAreaHeight = SystemParameters.WorkArea.Height;
            var tooltipHeight = CollectionPopupCanvas.ActualHeight;
            var collectionViewHeight = this.ActualHeight;
            if (location.Y + collectionViewHeight + tooltipHeight > workingAreaHeight)
            {
                BottomTriangle.Visibility = Visibility.Visible;
            }
            else
            {
                TopTriangle.Visibility = Visibility.Visible;
            }
        }

        void SelectTooltipMode()
        {
            // Both grids are collapsed first so only one is visible. Empty collections get the
            // drag-or-upload hint; others get the sign-up prompt.
            EmptyCollectionGrid.Visibility = Visibility.Collapsed;
            FilledCollectionGrid.Visibility = Visibility.Collapsed;
            if (ViewModel.Collection.Icons == null
                || ViewModel.Collection.Icons.Length == 0)
            {
                EmptyCollectionGrid.Visibility = Visibility.Visible;
                return;
            }
            FilledCollectionGrid.Visibility = Visibility.Visible;
        }

        private void CollectionPopup_Closed(object sender, EventArgs e)
        {
            // Both arrows are hidden on close, so only the one chosen at the next open is visible.
            TopTriangle.Visibility = Visibility.Hidden;
            BottomTriangle.Visibility = Visibility.Hidden;
        }

        private void DisableTooltips_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Tooltips are turned off at once through the shared
            // CollectionsListViewModel.TooltipSettings; saving and tracking run through
            // Icons8Core.Async.
            CollectionPopup.IsOpen = false;
            CollectionsListViewModel.TooltipSettings.Enabled = false;
            Icons8Core.Async("Disable tooltips", () =>
            {
                CollectionsListViewModel.TooltipSettings.Save();
                Icons8Core.Log.Track("tooltip", "disabled", "empty_collection");
            }, true);
        }

        private void UploadSVG_MouseEnter(object sender, MouseEventArgs e)
        {
            // On hover the border takes a fixed color; on leave it takes the button's own
            // background.
            UploadSVG.BorderBrush = new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF9999"));
        }

        private void UploadSVG_MouseLeave(object sender, MouseEventArgs e)
        {
            UploadSVG.BorderBrush = UploadSVG.Background;
        }

        private void HideToolTips_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving restores the foreground set in the XAML; entering makes it white.
            HideToolTips.Foreground = new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString("#E1E1E1"));
        }

        private void HideToolTips_MouseEnter(object sender, MouseEventArgs e)
        {
            HideToolTips.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
        }

        private void Share(object sender, RoutedEventArgs e)
        {
            // The tile's collection is handed to the overload below through Icons8Core.Async.
            Icons8Core.Async("Share collection", Share, ViewModel.Collection, true);
        }

        private void Share(Collection collection)
        {
            // A stored link is copied right away. Otherwise the sync service creates one, which is
            // copied, saved with the collection so later shares skip the request, and tracked. A
            // null link changes nothing.
            if (collection.Link != null)
            {
                CopyCollectionLinkToClipboard(collection.Link);
                return;
            }
            Icons8Core.Async("Share collection", () =>
            {
                var link = _syncService.ShareCollection(collection);
                if (link != null)
                {
                    collection.Link = link;
                    CopyCollectionLinkToClipboard(link);
                    _repository.SaveCollection(collection);
                    Icons8Core.Log.Track("share_collection");
                }
            }, true);
        }

        static void CopyCollectionLinkToClipboard(string link)
        {
            // The Windows Forms clipboard needs an STA thread and Share runs through Icons8Core.Async,
            // so setting the text is posted to the dispatcher; tracking happens right away.
            DispatcherHelper.RunAsync(() =>
            {
                Clipboard.SetText(link);
            });
            Icons8Core.Log.Track("copy_to_clipboard", "collection_link", link);
        }

        #region CollectionPopup methods
        private void CloseImage_MouseMove(object sender, MouseEventArgs e)
        {
            var wColor = System.Windows.Media.Colors.White;
            // The close cross turns white under the mouse, and the leave handler restores its XAML
            // color.
            Svg.FillColor(CloseImage_Drawing1, wColor);
            Svg.FillColor(CloseImage_Drawing2, wColor);
        }

        private void CloseImage_MouseLeave(object sender, MouseEventArgs e)
        {
            Color defaultColor = (Color)ColorConverter.ConvertFromString("#A9A9A9");
            Svg.FillColor(CloseImage_Drawing1, defaultColor);
            Svg.FillColor(CloseImage_Drawing2, defaultColor);
        }

        private void CloseImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CollectionPopup.IsOpen = false;
        }

        private void RegisterButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closes the popup, then opens the options window modally on its register page. The
            // window is owned by the main window, whose taskbar and topmost choices it applies;
            // ShowDialog blocks until it closes.
            CollectionPopup.IsOpen = false;
            var optionsWindow = new OptionsWindow();
            optionsWindow.Owner = Application.Current.MainWindow;
            optionsWindow.ShowRegister();
            optionsWindow.ShowDialog();
        }

        private void RegisterButton_MouseEnter(object sender, MouseEventArgs e)
        {
           RegisterButton.BorderBrush = new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF9999"));
        }

        private void RegisterButton_MouseLeave(object sender, MouseEventArgs e)
        {
           RegisterButton.BorderBrush = RegisterButton.Background;
        }

        private void LoginButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same as the register handler, but opens the login page.
            CollectionPopup.IsOpen = false;
            var optionsWindow = new OptionsWindow();
            optionsWindow.Owner = Application.Current.MainWindow;
            optionsWindow.ShowLogin();
            optionsWindow.ShowDialog();
        }

        private void LoginButton_MouseEnter(object sender, MouseEventArgs e)
        {
            LoginButton.BorderBrush = new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF9999"));
        }

        private void LoginButton_MouseLeave(object sender, MouseEventArgs e)
        {
            LoginButton.BorderBrush = LoginButton.Background;
        }

        #endregion
    }
}
