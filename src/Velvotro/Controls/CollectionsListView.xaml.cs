/*
 * Shows the user's icon collections as a list whose last entry is a blank placeholder that creates
 * a new collection when selected. On load it registers for Messenger messages, fills the list from
 * the local repository and, for signed-in users, asks the sync service for server collections and
 * repeats that on a timer. Server results come back as messages and are merged on the UI
 * dispatcher: new collections are added, changed ones reload their icons, and ones the server no
 * longer lists are removed. Creations and deletions go to the view model list, the repository and
 * the sync service together, so the three stay in step.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Api.Sync.Messages;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.Messages;
using Velvotro.ViewModels;
using NLog;
using Velvotro.Core;
using Colors = System.Windows.Media.Colors;
using Key = System.Windows.Input.Key;

namespace Velvotro.Controls
{
    public partial class CollectionsListView
    {
        private readonly ISettingsService _settingsService;
        private readonly ISyncService _syncService;
        private readonly ILicenseService _licenseService;
        private readonly IUserRepository _repository;

        /// <summary>
        /// Holds the periodic server reload while it runs; null when no timer is active.
        /// </summary>
        private DispatcherTimer _updateTimer;

        /// <summary>
        /// The window whose moves and focus changes close the hints while the control is loaded;
        /// null while none is.
        /// </summary>
        private Window _popupWindow;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Loaded once for the type; a collection's empty hint is shown only when this and the view
        /// model's tooltip settings are both enabled.
        /// </summary>
        private static TooltipSettings _TooltipSettings = Settings.Load<TooltipSettings>();

        public CollectionsListView()
        {
            InitializeComponent();

            // The same view model serves as both the binding source for the XAML and the list this
            // code edits directly.
            DataContext = ViewModel = new CollectionsListViewModel();

            _settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            _syncService = SimpleIoc.Default.GetInstance<ISyncService>();
            _repository = SimpleIoc.Default.GetInstance<IUserRepository>();

            UpdateVisibility();
        }

        public CollectionsListViewModel ViewModel { get; set; }

        /// <summary>
        /// Undoes every OnLoaded registration so Messenger stops sending messages to a control that
        /// is no longer in the tree; load and unload can repeat.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
           Messenger.Default.Unregister<LoadCollectionsBeginMessage>(this);
            Messenger.Default.Unregister<LoadCollectionsCompleteMessage>(this);
            Messenger.Default.Unregister<LoadCollectionsFailureMessage>(this);
            Messenger.Default.Unregister<LicenseAppliedMessage>(this);
            Messenger.Default.Unregister<NewCollectionMessage>(this);
            Messenger.Default.Unregister<DeleteCollectionMessage>(this);
            Messenger.Default.Unregister<DeleteIconFromCollectionMessage>(this);
            Messenger.Default.Unregister<AddUserIconsToCollectionMessage>(this);
            Messenger.Default.Unregister<UpdatedCollectionIdentifierMessage>(this);
            Messenger.Default.Unregister<UpdatedIconsIdentifierMessage>(this);
            UnregisterClosePopupHandles();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<LoadCollectionsBeginMessage>(this, GetCollectionsBegin);
            Messenger.Default.Register<LoadCollectionsCompleteMessage>(this, GetCollectionsComplete);
            Messenger.Default.Register<LoadCollectionsFailureMessage>(this, GetCollectionsFailure);
            Messenger.Default.Register<LicenseAppliedMessage>(this, ChangeLicense);
            Messenger.Default.Register<NewCollectionMessage>(this, NewCollection);
            Messenger.Default.Register<DeleteCollectionMessage>(this, DeleteCollection);
            Messenger.Default.Register<DeleteIconFromCollectionMessage>(this, DeleteIconFromCollection);
            Messenger.Default.Register<AddUserIconsToCollectionMessage>(this, AddUserIconToCollection);
            Messenger.Default.Register<UpdatedCollectionIdentifierMessage>(this, UpdateCollection);
            Messenger.Default.Register<UpdatedIconsIdentifierMessage>(this, UpdateIcons);

            Activate();


            RegisterClosePopupHandles();
        }

        private void RegisterClosePopupHandles()
        {
            // Is null when the control is not yet hosted in a window, in which case no handlers
            // are attached.
            var window = Window.GetWindow(this);

            if (window == null)
                return;

            // Moving, resizing, hiding or deactivating the window would leave a hint floating out
            // of place, so each one closes all hints. OnUnloaded removes them again.
            window.LocationChanged += ClosePopups;
            window.SizeChanged += ClosePopups;
            window.IsVisibleChanged += ClosePopups;
            window.Deactivated += ClosePopups;
            _popupWindow = window;
        }

        private void UnregisterClosePopupHandles()
        {
            if (_popupWindow == null)
                return;

            _popupWindow.LocationChanged -= ClosePopups;
            _popupWindow.SizeChanged -= ClosePopups;
            _popupWindow.IsVisibleChanged -= ClosePopups;
            _popupWindow.Deactivated -= ClosePopups;
            _popupWindow = null;
        }

        private void ClosePopups(object sender, EventArgs e) => ClosePopups();

        private void ClosePopups(object sender, DependencyPropertyChangedEventArgs e) => ClosePopups();

        private void ClosePopups()
        {
            // Clears ShowTooltip on every collection view model, including the blank entry.
            ViewModel.Collections.Foreach(c => c.ShowTooltip = false);
        }

        private void UpdateCollection(UpdatedCollectionIdentifierMessage message)
        {
            if (message.Collection == null)
                return;

            // Saving runs on a thread-pool thread so the message handler does not wait on storage;
            // a null collection is ignored.
            ThreadPool.QueueUserWorkItem(s => { _repository.SaveCollection(message.Collection); });
        }

        private void UpdateIcons(UpdatedIconsIdentifierMessage message)
        {
            if (message.Icons == null)
                return;

            // Unlike collections, icons are saved one by one on the calling thread.
            message.Icons.ToList().ForEach(
                i => { _repository.SaveIcon(i, null); }
                );
        }

        private void AddUserIconToCollection(AddUserIconsToCollectionMessage message)
        {
            // Files that fail to load become null and are filtered out, so one bad file does not
            // stop the rest of the batch.
            Icon[] icons = message.Files.Select(GetIconFromFile).Where(i => i != null).ToArray<Icon>();
            // The icons are sent only when a collection is selected; otherwise they are dropped.
            if (CollectionsList.SelectedValue != null)
            {
                string collectionId = (CollectionsList.SelectedValue as CollectionViewModel).Collection.Id;

                Messenger.Default.Send(new NewUserIconsForCollectionMessage(collectionId, icons));
            }
        }

        private Icon GetIconFromFile(string filePath)
        {
            try
            {
                // Any exception is logged with the path and turned into null, which the caller
                // filters out.
                return FileSystemHelper.GetIconFromFile(filePath);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failure to load a icon from file: " + filePath);

                return null;
            }
        }

        private void DeleteIconFromCollection(DeleteIconFromCollectionMessage message)
        {
            // Matches by Id rather than by reference, because the message carries a Collection
            // object, not the view model in the list.
            CollectionViewModel collection =
                ViewModel.Collections.FirstOrDefault(c => c.Collection.Id == message.Collection.Id);

            // An unknown Id does nothing at all, so the repository and sync service are not
            // touched either.
            if (collection == null)
                return;

            collection.RemoveIcon(message.Icon);
            // Refills the collection's display with the last colour the user chose after the icon
            // set changes.
            collection.FillColor(GetLastChoosenColor());

            _repository.RemoveIcon(message.Collection, message.Icon);
            _syncService.RemoveIconFromCollection(message.Collection, message.Icon);
        }

        private Color GetLastChoosenColor()
        {
            string colorStr = _settingsService.LastChoosenColor;

            // Used when the setting is null or empty, or when ColorConverter cannot parse it; a
            // parse failure is also logged.
            Color defaultColor = Color.FromRgb(0x5b, 0x5b, 0x5b);
            try
            {
                return string.IsNullOrEmpty(colorStr) ? defaultColor : (Color) ColorConverter.ConvertFromString(colorStr);
            }
            catch (Exception e)
            {
                Log.Error(e, string.Format("Failure to parse last color from settings: {0}", colorStr));

                return defaultColor;
            }
        }

        private void DeleteCollection(DeleteCollectionMessage message)
        {
            CollectionViewModel collection =
                ViewModel.Collections.FirstOrDefault(c => c.Collection.Id == message.Collection.Id);

            if (collection == null)
                return;

            DeleteCollection(collection);
        }

        private void DeleteCollection(CollectionViewModel viewModel, bool requestConfirmation = false)
        {
            // The index is read before removal so the selection can stay near where the deleted
            // item was.
            int idx = CollectionsList.SelectedIndex;

            ViewModel.Collections.Remove(viewModel);

            _repository.RemoveCollection(viewModel.Collection.Id);

            _syncService.RemoveCollection(viewModel.Collection);

            // The blank entry stays last, so Count - 2 is the last real collection. Example: with
            // three collections plus the blank, deleting index 2 leaves three items and selects
            // min(2, 1) = 1; Math.Max keeps the index at least 0. With only the blank entry left
            // nothing is selected, since selecting the blank entry creates a collection.
            CollectionsList.SelectedIndex = CollectionsList.Items.Count > 1 ? Math.Max(0, Math.Min(idx, CollectionsList.Items.Count - 2)) : -1;

            // With no collection left, only the blank entry, the category is reset to all
            // platforms, both by message and in Core's shared state.
            if (CollectionsList.Items.Count < 2)
            {
                Messenger.Default.Send(new CategoryChangedMessage(PlatformType.None, "All"));

                Icons8Core.CurrentPlatform = PlatformType.None;
                Icons8Core.CurrentCategory = "All";
            }
        }

        private void NewCollection(NewCollectionMessage message)
        {
            // Collections created by message go to the top of the list.
            NewCollection((vm) => { ViewModel.Collections.Insert(0, vm); });
        }

        /// <summary>
        /// The caller chooses where the new view model goes; the blank entry path inserts it just
        /// before the blank item instead.
        /// </summary>
        private void NewCollection(Action<CollectionViewModel> insertFunction)
        {
            // A fresh Guid Id and revision 1 mark a collection that exists only locally until the
            // sync service creates it on the server.
            var collection = new Collection
            {
                Id = Guid.NewGuid().ToString(),
                Created = DateTimeOffset.UtcNow,
                IsDefault = false,
                IsRecentlyDownloaded = false,
                Revision = 1,
                Name = GetNewName()
            };

            var collectionViewModel = new CollectionViewModel(collection) {IsNew = true};

            insertFunction(collectionViewModel);

            // The repository save is queued to the thread pool while the sync call below runs on
            // the current thread, so the two are not ordered.
            ThreadPool.QueueUserWorkItem(s => { _repository.SaveCollection(collection); });

            _syncService.CreateCollection(collection, true);
        }

        private string GetNewName()
        {
            // Picks the lowest free number from 1 to 100. Example: with "Collection 1" and
            // "Collection 3" present, the result is "Collection 2"; if all hundred names are taken
            // it falls back to plain "Collection".
            for (int i = 1; i <= 100; i++)
            {
                var name = string.Format("Collection {0}", i);
                if (ViewModel.Collections.All(c => c.Name != name))
                {
                    return name;
                }
            }

            return "Collection";
        }

        /// <summary>
        /// Local data is always shown first; the server is queried and the timer started only for
        /// signed-in users.
        /// </summary>
        private void Activate()
        {
            LoadCollectionsFromLocalStorage();

            UpdateVisibility();

            if (Icons8Core.IsAuthentificated)
            {
                LoadCollectionsFromRemoteServer();

                ActivateTimer();
            }
        }

        private void Deactivate()
        {
            UpdateVisibility();

            // Clearing also drops the blank entry; the Activate call that follows rebuilds it from
            // local storage.
            ViewModel.Collections.Clear();

            // Runs after sign-out, so the timer is stopped whatever the licence now says.
            DeactivateTimer();
        }

        private void ChangeLicense(LicenseAppliedMessage licenseAppliedMessage)
        {
            // Runs the switch on the UI dispatcher, where the Collections list is edited.
            DispatcherHelper.RunAsync(() => OnChangeLicense(licenseAppliedMessage));
        }

        private void OnChangeLicense(LicenseAppliedMessage licenseAppliedMessage)
        {
            if (Icons8Core.IsAuthentificated)
            {
                // Before reloading, local collections not yet linked to the server are pushed up
                // so the sign-in does not lose them.
                AttachLocalCollections();

                Activate();
            }
            else
            {
                Deactivate();

                Activate();
            }
        }

        private void AttachLocalCollections()
        {
            foreach (var viewModel in ViewModel.Collections)
            {
                // Default collections and those with an OriginID already exist on the server and
                // are skipped.
                if (viewModel.Collection != null && !viewModel.Collection.IsDefault &&
                    viewModel.Collection.OriginID == null)
                {
                    CreateCollection(viewModel.Collection);
                }
            }
        }

        private void CreateCollection(Collection collection)
        {
            try
            {
                // Creates the collection, then uploads its icons; any failure is logged with the
                // Id so the loop in AttachLocalCollections continues.
                _syncService.CreateCollection(collection, false);
                _syncService.AddIconsToCollection(collection.Icons, collection, false);
            }
            catch (Exception e)
            {
                Icons8Core.Log.Error(e, "Failure to creat collection " + collection.Id);
            }
        }

        private void ActivateTimer()
        {
            // The period is read in minutes from app settings; int.Parse throws if the key is
            // missing or not an integer.
            var updateTime = TimeSpan.FromMinutes(int.Parse(ConfigurationManager.AppSettings["ApiSyncLoadCollectionsPeriodMin"]));
            // Each licence message activates again, so a running timer is replaced, not doubled.
            DeactivateTimer();
            // The timer ticks on the current dispatcher at Background priority, so the reload
            // request does not compete with input and rendering.
            _updateTimer = new DispatcherTimer(updateTime, DispatcherPriority.Background, UpdateCollectionsByTimer, Dispatcher.CurrentDispatcher);
            _updateTimer.Start();
        }

        private void DeactivateTimer()
        {
            // Safe to call repeatedly: a missing timer means there is nothing to stop.
            if (_updateTimer == null)
                return;

            _updateTimer.Stop();
            _updateTimer = null;
        }
        private void UpdateCollectionsByTimer(object sender, EventArgs e)
        {
            // Only requests a reload; the results return later through
            // LoadCollectionsCompleteMessage.
            _syncService.LoadCollections(true);
        }

        private void UpdateCollections(Collection[] receivedCollections)
        {
            if (receivedCollections == null)
                return;

            // Takes a snapshot of the local collections before the merge, so collections added in
            // CreateOrUpdateCollections are not checked again by DeleteCollections.
            var localCollections =
                ViewModel.Collections.Select(ics => ics.Collection).Where(c => c != null).ToArray<Collection>();

            CreateOrUpdateCollections(receivedCollections, localCollections);
            DeleteCollections(receivedCollections, localCollections);

            UpdateVisibility();
        }

        private void CreateOrUpdateCollections(Collection[] receivedCollections, Collection[] existCollections)
        {
            if (receivedCollections == null)
                return;

            foreach (var collection in receivedCollections)
            {
                try
                {
                    // A collection unknown locally is added and has its icons fetched.
                    if (existCollections.All(ec => ec.Id != collection.Id))
                    {
                        AddCollection(collection);

                        _syncService.LoadIconsFromCollection(collection.Id);
                    }
                    else
                    {
                        // Single throws if the local list holds the Id twice; the catch below logs
                        // it and moves on to the next received collection.
                        var existCollection = existCollections.Single(ec => ec.Id == collection.Id);
                        // Icons are fetched again when the revision differs, or when the local
                        // copy has no icons, even if the revisions match.
                        if (existCollection.Revision != collection.Revision)
                        {
                            _syncService.LoadIconsFromCollection(collection.Id);
                        }
                        else if (existCollection.Icons == null || existCollection.Icons.Length == 0)
                        {
                            _syncService.LoadIconsFromCollection(collection.Id);
                        }
                    }

                    // Every received collection, new or known, is written to the repository.
                    ThreadPool.QueueUserWorkItem(s => { _repository.SaveCollection(collection); });
                }
                catch (Exception e)
                {
                    Log.Error(e, string.Format("Failure to update a collection {0}", collection?.Id));
                }
            }
        }

        private void AddCollection(CollectionViewModel collectionViewModel)
        {
            // Inserts just before the last item so the blank entry stays at the end; on an empty
            // list the index is 0.
            ViewModel.Collections.Insert(Math.Max(ViewModel.Collections.Count - 1, 0), collectionViewModel);
        }

        private void AddCollection(Collection collection)
        {
            AddCollection(new CollectionViewModel(collection));
        }

        private void DeleteCollections(Collection[] receivedCollections, Collection[] existCollections)
        {
            foreach (var existCollection in existCollections)
            {
                try
                {
                    // A local collection the server did not return is removed from the list and
                    // the repository, but no removal is sent to the sync service, since the server
                    // already lacks it.
                    if (receivedCollections.All(c => c.Id != existCollection.Id))
                    {

                        var viewModel =
                            ViewModel.Collections.FirstOrDefault(ics => ics.Collection.Id == existCollection.Id);
                        if (viewModel != null)
                        {
                            ViewModel.Collections.Remove(viewModel);
                            _repository.RemoveCollection(existCollection.Id);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, string.Format("Failure to delete a collection {0}", existCollection?.Id));
                }
            }
        }

        private void GetCollectionsFailure(LoadCollectionsFailureMessage message)
        {
            // When the server load fails, the list is rebuilt from local storage.
            LoadCollectionsFromLocalStorage();
        }

        private void LoadCollectionsFromRemoteServer()
        {
            _syncService.LoadCollections(true);
        }

        private void LoadCollectionsFromLocalStorage()
        {
            // This list supplies only the Ids; each full collection is read again with
            // GetCollection below.
            var collections = _repository.GetCollections();

            // Clearing and adding the blank entry are queued on the dispatcher ahead of the
            // additions below, so they run first and the blank entry ends up last.
            DispatcherHelper.RunAsync(() =>
            {
                ViewModel.Collections.Clear();

                ViewModel.Collections.Add(new BlankCollectionViewModel());

            });

            foreach (var c in collections)
            {
                var collection = _repository.GetCollection(c.Id);

                DispatcherHelper.RunAsync(() => { AddCollection(collection); });
            }

            UpdateVisibility();
        }

        private void GetCollectionsComplete(LoadCollectionsCompleteMessage message)
        {
            // The merge edits the bound list, so it is moved to the UI dispatcher.
            DispatcherHelper.RunAsync(() => { UpdateCollections(message.Collections); });
        }

        private void GetCollectionsBegin(LoadCollectionsBeginMessage message)
        {
        }

        private void OnCollectionSelected(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = (CollectionViewModel) ((Selector) sender).SelectedItem;

            if (viewModel == null) return;

            // The blank entry acts as an add button: selecting it creates a collection placed just
            // before it.
            if (typeof (BlankCollectionViewModel) == viewModel.GetType())
            {
                NewCollection(vm => AddCollection(vm));
                return;
            }

            CheckToShowEmptyTooltip(viewModel);

            // Only collections with icons are announced; an empty one just shows its hint.
            if (viewModel.Collection?.Icons?.Length > 0)
            {
                Messenger.Default.Send(new CollectionSelectedMessage(viewModel.Collection));
            }

        }

        private void CheckToShowEmptyTooltip(CollectionViewModel viewModel)
        {
            // Other hints are closed first so at most one is visible.
            ClosePopups();

            // Icon0 being null is what makes a collection count as empty.
            if (viewModel.Icon0 == null && CollectionsListViewModel.TooltipSettings.Enabled && _TooltipSettings.Enabled)
            {
                viewModel.ShowTooltip = true;
            }
        }

        private void UpdateVisibility()
        {
        }

        private void SyncCollections(object sender, RoutedEventArgs e)
        {
            // Manual sync is ignored for users who are not signed in.
            if(!Icons8Core.IsAuthentificated)
                return;

            _syncService.LoadCollections(true);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Delete removes the selected collection from the list, the repository and the
                // sync service.
                var viewModel = CollectionsList.SelectedValue as CollectionViewModel;

                if (viewModel != null)
                {
                    var ctrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl);
                    DeleteCollection(viewModel, !ctrlPressed);
                }
            }
        }

        private void CreateCollection(object sender, RoutedEventArgs e)
        {
            // The message is handled by this control's own NewCollection, which puts the new
            // collection at the top.
            Messenger.Default.Send(new NewCollectionMessage());
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus closes any open empty-collection hint.
            ClosePopups();
        }
    }
}
