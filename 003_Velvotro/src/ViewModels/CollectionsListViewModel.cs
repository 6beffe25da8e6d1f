/*
 * Keeps the list of the user's icon collections in step with local storage and the online account.
 * The constructor loads saved collections in the background, then keeps polling the server while
 * signed in, merging, refreshing and removing collections. Messenger handlers route added,
 * uploaded and deleted icons, color changes and license events to the right collection view
 * models. Each create, rename or delete writes to the repository first, mirrors the change to the
 * sync service only when the authentication flag is set, and ends by saving the icons index. Each
 * collection view model gets callbacks into this class, so its own commands end up here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Core;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Core.Model;
using Velvotro.Velvotro.Order;
using Velvotro.Messages;
using Velvotro.Services;
using Velvotro.Repository;
using System.Threading.Tasks;
using Velvotro.Utils;
using Action = System.Action;

namespace Velvotro.ViewModels
{
    public class CollectionsListViewModel : ViewModelBase
    {
        private readonly ISyncService _syncService;
        private readonly IUserRepository _repository;

        public ObservableCollection<CollectionViewModel> Collections { get; } = new ObservableCollection<CollectionViewModel>();

        private CollectionViewModel _selectedCollection;

        /// <summary>
        /// The setter keeps IsSelected in step, so only the current collection is flagged. On every
        /// real change, including a change to null, it clears the icon selection service and
        /// broadcasts the new collection model, or null.
        /// </summary>
        public CollectionViewModel SelectedCollection
        {
            get => _selectedCollection;
            set
            {
                if (_selectedCollection == value)
                    return;

                if (_selectedCollection != null)
                {
                    _selectedCollection.IsSelected = false;
                }
                    
                _selectedCollection = value;

                if (_selectedCollection != null)
                {
                    _selectedCollection.IsSelected = true;
                }
                    
                RaisePropertyChanged(nameof(SelectedCollection));
                SimpleIoc.Default.GetInstance<ISelectionService>().ClearSelection();
                Messenger.Default.Send(new CollectionSelectedMessage(_selectedCollection?.Collection));
            }
        }

        public ICommand CreateCollectionCommand { get; }
        public ICommand SyncCollectionsCommand { get; }

        public CollectionsListViewModel()
        {
            _syncService = SimpleIoc.Default.GetInstance<ISyncService>();
            _repository = SimpleIoc.Default.GetInstance<IUserRepository>();

            CreateCollectionCommand = new RelayCommand(OnCreateCollectionCommand);
            SyncCollectionsCommand = new RelayCommand(OnSyncCollectionsCommand);
            
            // Picking a platform clears the collection selection through the setter, so a
            // CollectionSelectedMessage with null is also sent.
            Messenger.Default.Register<PlatformSelectedMessage>(this, s=>SelectedCollection = null);
            Messenger.Default.Register<DeleteIconFromCollectionMessage>(this, OnDeleteIcon);
            Messenger.Default.Register<LicenseAppliedMessage>(this, OnLicenseApplied);
            Messenger.Default.Register<ColorChangedMessage>(this, OnColorChanged);
            Messenger.Default.Register<RequestUploadSvgMessage>(this, OnUploadSvgRequested);
            Messenger.Default.Register<AddIconToCollectionMessage>(this, OnAddIconToCollectionMessage);
            Messenger.Default.Register<AddUserIconsToCollectionMessage>(this, OnAddUserIconsToCollectionMessage);
            
            // The load is async void and runs its polling loop forever, so the constructor returns
            // before any collection is added.
            LoadLocalCollections();
        }

        private void OnAddUserIconsToCollectionMessage(AddUserIconsToCollectionMessage obj)
        {
            // Matches by model reference, not by Id; a message for a collection that is not in the
            // list is dropped.
            var c = Collections.FirstOrDefault(x => x.Collection == obj.Collection);
            if (c == null)
                return;
            
            c.AddIcons(obj.Files);

        }

        private void OnAddIconToCollectionMessage(AddIconToCollectionMessage msg)
        {
            // The icons come from the current selection service, not from the message.
            var icons = SimpleIoc.Default
                .GetInstance<ISelectionService>()
                .SelectedItems
                .Select(x => x.Icon)
                .ToArray();

            if (icons.Length == 0)
                return;

            // With no collections yet, one is created first. OnCreateCollectionCommand adds its
            // view model before its first await, so Collections[0] exists when UploadIcons runs.
            if (Collections.Count == 0)
            {
                OnCreateCollectionCommand();
                Collections[0].UploadIcons(icons);
                return;
            }
            
            // An out-of-range index drops the request even when the message names a collection
            // directly; for example, index 2 with two collections returns here.
            if (Collections.Count <= msg.CollectionIndex)
                return;

            if (msg.Collection == null)
            {
                Collections[msg.CollectionIndex].UploadIcons(icons);
            }
            else
            {
                msg.Collection.UploadIcons(icons);
            }
        }

        private void OnUploadSvgRequested(RequestUploadSvgMessage obj)
        {
            // Does nothing when no collection is selected or it has no upload command.
            SelectedCollection?.UploadSvgCommand?.Execute(null);
        }

        private void OnColorChanged(ColorChangedMessage obj)
        {
            foreach (var c in Collections)
            {
                c.UpdateColor();
            }
        }

        private async void LoadLocalCollections()
        {
            // The icons index must be loaded before the collections are read from the repository.
            await Task.Run(() => IconsApp.UserRepo.LoadIconsIndex());

            var collections = await Task.Run(() => _repository.GetCollections());

            foreach (var c in collections)
            {
                var cvm = CreateCollectionViewModel(c);
                cvm.ShowIcons();
                Collections.Add(cvm);
                // The hotkey number is the 1-based position at the time of adding, so the third
                // collection gets "Ctrl+3". Numbers are not reassigned after a delete.
                cvm.CtrlHotKey = "Ctrl+" + (Collections.IndexOf(cvm) + 1);
            }

            // While signed in, each pass starts a server sync without awaiting it, then waits five
            // minutes plus five seconds. While signed out, the flag is checked every five seconds.
            while (true)
            {
                if (Icons8Core.IsAuthentificated)
                {
                    LoadServerCollections();
                    await Task.Delay(TimeSpan.FromMinutes(5));
                }
                await Task.Delay(TimeSpan.FromSeconds(5));
            }
        }

        private async void LoadServerCollections()
        {
            var receivedCollections = await Task.Run(() => _syncService.LoadCollections());

            // A null result leaves everything as it is, including collections that would otherwise
            // be removed.
            if (receivedCollections == null)
            {
                return;
            }

            // The snapshot is taken before any additions, so collections added in this pass are
            // neither matched again nor removed below.
            var existCollections = Collections.Select(ics => ics.Collection).ToArray();

            foreach (var collection in receivedCollections)
            {
                // Server and local collections are matched only by Id.
                var existCollection = existCollections.FirstOrDefault(ec => ec.Id == collection.Id);
                if (existCollection == null)
                {
                    await Task.Run(() =>
                    {
                        _syncService.LoadIconsFromCollection(collection);
                        _repository.SaveCollection(collection);
                        _repository.SaveIcons(collection.Icons);
                    });
                    
                    var cvm = CreateCollectionViewModel(collection);
                    Collections.Add(cvm);
                    cvm.CtrlHotKey = "Ctrl+" + (Collections.IndexOf(cvm) + 1);
                }
                else if (existCollection.Modified < collection.Modified || existCollection.Icons == null || existCollection.Icons.Count == 0)
                {
                    await Task.Run(() =>
                    {
                        _syncService.LoadIconsFromCollection(existCollection);
                        _repository.SaveIcons(existCollection.Icons);
                    });
                    
                    existCollection.Name = collection.Name;
                    existCollection.Modified = collection.Modified;

                    Collections
                        .First(x => x.Collection.Id == existCollection.Id)
                        .ShowIcons();
                }
            }

            // Every snapshot collection whose Id is missing from the received list is removed from
            // the view and then from the repository.
            foreach (var existCollection in existCollections)
            {
                if (receivedCollections.All(c => c.Id != existCollection.Id))
                {
                    var cvm = Collections.First(ics => ics.Collection.Id == existCollection.Id);
                    Collections.Remove(cvm);

                    await Task.Run(() => _repository.RemoveCollection(existCollection));
                }
            }
            
            // The index is saved once, after all additions, refreshes and removals.
            await Task.Run(() => _repository.SaveIconsIndex());
        }

        /// <summary>
        /// A manual sync is ignored while signed out.
        /// </summary>
        private void OnSyncCollectionsCommand()
        {
            if (Icons8Core.IsAuthentificated)
            {
                LoadServerCollections();
            }
        }

        private async void OnLicenseApplied(LicenseAppliedMessage obj)
        {
            // Uploads only when the message's Saved flag is false.
            if (!obj.Saved)
            {
                await UploadLocalCollections();
            }
        }

        private async Task UploadLocalCollections()
        {
            // Only non-default collections with a null Id are sent. Each one is created and then
            // filled with its icons, one collection at a time.
            foreach (var collection in Collections.Select(x => x.Collection)
                .Where(x => x != null && !x.IsDefault && x.Id == null))
            {
                await Task.Run(() =>
                {
                    _syncService.CreateCollection(collection);
                    _syncService.AddIconsToCollection(collection.Icons.ToArray(), collection);
                });
            }
        }

        private async void OnCreateCollectionCommand()
        {
            // The new collection gets a fresh GUID as its Id and the first free "Collection N"
            // name.
            var collection = CreateCollection();
            var cvm = CreateCollectionViewModel(collection);
            Collections.Add(cvm);
            // The view is updated before persisting, so the collection shows at once even if
            // saving or syncing later fails.
            cvm.CtrlHotKey = "Ctrl+" + (Collections.IndexOf(cvm) + 1);

            await Task.Run(() =>
            {
                _repository.SaveCollection(collection);
                if (Icons8Core.IsAuthentificated)
                {
                    _syncService.CreateCollection(collection);
                }

                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        private async void OnDeleteCollectionCommand(CollectionViewModel collection)
        {
            // After removal, the selection moves to the first remaining collection, or to null
            // when none remain.
            Collections.Remove(collection);
            SelectedCollection = Collections.FirstOrDefault();

            await Task.Run(() =>
            {
                _repository.RemoveCollection(collection.Collection);
                if (Icons8Core.IsAuthentificated)
                {
                    _syncService.RemoveCollection(collection.Collection);
                }

                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Persists the model's current state, including its name. The view is not changed here.
        /// </summary>
        private async void OnRenameCollection(CollectionViewModel collection)
        {
            await Task.Run(() =>
            {
                _repository.SaveCollection(collection.Collection);
                if (Icons8Core.IsAuthentificated)
                {
                    _syncService.EditCollection(collection.Collection);
                }

                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// After the background removal, the currently selected collection is redrawn and announced
        /// again, whichever collection lost the icon.
        /// </summary>
        private async void OnDeleteIcon(DeleteIconFromCollectionMessage message)
        {
            await Task.Run(() =>
            {
                _repository.RemoveIcon(message.Collection, message.Icon);
                if (Icons8Core.IsAuthentificated)
                {
                    _syncService.RemoveIconFromCollection(message.Collection, message.Icon);
                }

                _repository.SaveIconsIndex();
            }).ConfigureAwait(false);

            if (SelectedCollection != null)
            {
                SelectedCollection.ShowIcons();
                Messenger.Default.Send(new CollectionSelectedMessage(SelectedCollection.Collection));
            }
        }

        private Collection CreateCollection()
        {
            return new Collection
            {
                Id = Guid.NewGuid().ToString(),
                Created = DateTime.UtcNow,
                IsDefault = false,
                IsRecentlyDownloaded = false,
                Revision = 1,
                Name = GetNewName()
            };
        }

        private string GetNewName()
        {
            // Names start at "Collection 0" and take the lowest free number. With "Collection 0"
            // and "Collection 2" present, this returns "Collection 1".
            var i = 0;
            while (true)
            {
                var name = $"Collection {i}";
                if (Collections.All(c => c.Name != name))
                {
                    return name;
                }

                i++;
            }
        }

        /// <summary>
        /// Passes this class's create, sync, delete and rename handlers, so the collection view
        /// model's commands delegate back to this list.
        /// </summary>
        private CollectionViewModel CreateCollectionViewModel(Collection c)
            => new CollectionViewModel(c, OnCreateCollectionCommand, OnSyncCollectionsCommand, OnDeleteCollectionCommand,
                OnRenameCollection, this);
    }
}
