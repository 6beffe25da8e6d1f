/*
 * Backs one collection tile. Four preview slots render the first four icons of the wrapped
 * Collection from SVG on a background scheduler, then raise change notification through the
 * dispatcher. Icons arrive by drop, paste, file dialog or file paths, and every route ends in
 * UploadIcons. UploadIcons clones the icons with fresh ids and drops SVG duplicates off the UI
 * thread. It then appends them, saves and syncs in the background, and refreshes the previews.
 * Create, sync, delete and rename are handed to callbacks from the owner, while share fetches or
 * reuses a cloud link and copies it to the clipboard.
 */
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Common;
using Velvotro.Core;
using Velvotro.Core.Exceptions;
using Velvotro.Core.Extensions;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Model;
using Velvotro.Messages;
using Velvotro.Messages.FUE;
using Velvotro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Clipboard = Velvotro.Utils.ClipboardHelper;
using CommandWpf = GalaSoft.MvvmLight.CommandWpf;

namespace Velvotro.ViewModels
{
	public class CollectionViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		private readonly IUserRepository _repository;
		private readonly ISyncService _syncService;
		private readonly Action<CollectionViewModel> _applyRename;
		private readonly Action<CollectionViewModel> _deleteCollection;
		private readonly CollectionsListViewModel _collectionsListViewModel;

		/// <summary>
		/// Cached previews for Icons[0] to Icons[3]; null means not yet rendered, and each getter
		/// starts a render on its first read.
		/// </summary>
		private ImageSource _icon0;
		private ImageSource _icon1;
		private ImageSource _icon2;
		private ImageSource _icon3;

		public Collection Collection { get; protected set; }

		public ImageSource Icon0
		{
			get
			{
				// The read only queues an asynchronous render, so the first call returns null and
				// the binding refreshes when the render raises the Icon0 change.
				if (_icon0 == null && Collection.Icons.Count > 0)
				{
					CreateBitmapSource(Collection.Icons[0], x => { _icon0 = x; }, nameof(Icon0));
				}
				return _icon0;
			}
			set => _icon0 = value;
		}

		public ImageSource Icon1
		{
			get
			{
				if (_icon1 == null && Collection.Icons.Count > 1)
				{
					CreateBitmapSource(Collection.Icons[1], x => { _icon1 = x; }, nameof(Icon1));
				}
				return _icon1;
			}
			set => _icon1 = value;
		}

		public ImageSource Icon2
		{
			get
			{
				if (_icon2 == null && Collection.Icons.Count > 2)
				{
					CreateBitmapSource(Collection.Icons[2], x => _icon2 = x, nameof(Icon2));
				}
				return _icon2;
			}
			set => _icon2 = value;
		}

		public ImageSource Icon3
		{
			get
			{
				if (_icon3 == null && Collection.Icons.Count > 3)
				{
					CreateBitmapSource(Collection.Icons[3], x => { _icon3 = x; }, nameof(Icon3));
				}
				return _icon3;
			}
			set => _icon3 = value;
		}

		public ICommand UploadSvgCommand { get; }

		public ICommand SyncCollectionCommand { get; }
		public ICommand ShareCommand { get; }
		public ICommand DeleteCommand { get; }
		public ICommand CreateCollectionCommand { get; }

		private bool _isSelected;
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				RaisePropertyChanged(nameof(IsSelected));
				// Losing selection commits any pending rename, so a name typed in the tile is
				// applied when another tile is chosen.
				if (!_isSelected)
				{
					TryApplyRename();
				}
			}
		}


		/// <summary>
		/// Caps the display name at 20 characters, so a 25-character name shows its first 20; a
		/// null collection or name gives the fallback text.
		/// </summary>
		public string ShortName
		{
			get
			{
				if (Collection?.Name != null)
				{
					if (Collection.Name.Length > 20)
					{
						return Collection.Name.Substring(0, 20);
					}
					return Collection.Name;
				}
				return "Collection";
			}
		}

		/// <summary>
		/// Holds an edit not yet committed; Name shows it over the stored name until TryApplyRename
		/// clears it.
		/// </summary>
		private string _newName;
		public string Name
		{
			get { return _newName ?? Collection.Name ?? ""; }
			set
			{
				_newName = value;
				RaisePropertyChanged(nameof(Name));
				// Each set tries to commit at once, so after a value that differs from
				// Collection.Name, _newName is back to null.
				TryApplyRename();
			}
		}

		public string CtrlHotKey { get; set; }


		/// <summary>
		/// The owner supplies the create, sync, delete and rename callbacks, so list-level changes
		/// stay with it; the repository and sync service come from the default container and must
		/// be registered before construction.
		/// </summary>
		public CollectionViewModel(
			Collection collection,
			Action createCollection,
			Action syncCollections,
			Action<CollectionViewModel> deleteCollection,
			Action<CollectionViewModel> applyRename,
			CollectionsListViewModel collectionsListViewModel)
		{
			Collection = collection;
			_applyRename = applyRename;
			_collectionsListViewModel = collectionsListViewModel;
			_deleteCollection = deleteCollection;
			_repository = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IUserRepository>();
			_syncService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ISyncService>();

			CreateCollectionCommand = new CommandWpf.RelayCommand(createCollection);
			DeleteCommand = new CommandWpf.RelayCommand(OnDeleteExecute);
			SyncCollectionCommand = new CommandWpf.RelayCommand(syncCollections);
			ShareCommand = new CommandWpf.RelayCommand(OnShareCommand);
			UploadSvgCommand = new CommandWpf.RelayCommand(OnUploadSvgFilesCommand);
		}

		private void OnDeleteExecute()
		{
			_deleteCollection(this);
		}

		public override string ToString()
		{
			return Collection.ToString();
		}

		/// <summary>
		/// Clears all four caches and raises their changes, so bound previews re-read and re-render
		/// the collection's current first four icons, as needed after an append.
		/// </summary>
		public void ShowIcons()
		{
			_icon0 = _icon1 = _icon2 = _icon3 = null;
			RaisePropertyChanged(() => Name);
			RaisePropertyChanged(() => Icon0);
			RaisePropertyChanged(() => Icon1);
			RaisePropertyChanged(() => Icon2);
			RaisePropertyChanged(() => Icon3);
		}

		/// <summary>
		/// Re-renders only single-color previews and leaves multicolor ones as cached; the old
		/// image stays until the new one replaces it.
		/// </summary>
		public void UpdateColor()
		{
			var icons = Collection.Icons;
			if (icons.Count > 0 && !icons[0].IsMulticolor)
			{
				CreateBitmapSource(icons[0], x => { _icon0 = x; }, nameof(Icon0));
			}

			if (icons.Count > 1 && !icons[1].IsMulticolor)
			{
				CreateBitmapSource(icons[1], x => { _icon1 = x; }, nameof(Icon1));
			}

			if (icons.Count > 2 && !icons[2].IsMulticolor)
			{
				CreateBitmapSource(icons[2], x => { _icon2 = x; }, nameof(Icon2));
			}

			if (icons.Count > 3 && !icons[3].IsMulticolor)
			{
				CreateBitmapSource(icons[3], x => { _icon3 = x; }, nameof(Icon3));
			}
		}

		/// <summary>
		/// Queued on a below-normal LIFO scheduler, so the most recent requests render first; the
		/// cache is written from that worker, and only the change notification goes to the UI
		/// thread.
		/// </summary>
		private void CreateBitmapSource(Icon icon, Action<ImageSource> setter, string propName)
		{
			LifoPriorityScheduler.BelowNormal.AddAction(
				() =>
				{
					// SVG data loads on demand, first from the user repository and then, if still
					// missing, from the app repository.
					if (!icon.IsSvgDataLoaded)
					{
						GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IUserRepository>().GetIconData(icon);
					}
					if (!icon.IsSvgDataLoaded)
					{
						IconsApp.Repo.GetIconData(icon);
					}

					// SvgS is preferred over Svg when present; if conversion yields null, the
					// cache stays null and no change is raised, so a later read tries again.
					var drawingImage = SvgToDrawingConverter.GetDrawingImage(icon.IsMulticolor, icon.SvgS ?? icon.Svg);
					if (drawingImage != null)
					{
						setter(drawingImage);
						GalaSoft.MvvmLight.Threading.DispatcherHelper.RunAsync(() => RaisePropertyChanged(propName));
					}
				});
		}

		/// <summary>
		/// Icon view models dragged inside the app, in the custom format, take precedence over
		/// dropped file paths. Any other format uploads nothing, but the cloud-store message is
		/// still sent.
		/// </summary>
		public void HandleDrop(IDataObject data)
		{
			var dataFormats = data.GetFormats();

			if (dataFormats.Contains("icons8svg"))
			{
				var icons = data.GetData("icons8svg") as IconViewModel[];
				UploadIcons(icons.Select(i => i.Icon));
			}
			else if (dataFormats.Contains("FileName"))
			{
				var i = data.GetData("FileName") as string[];
				UploadSvg(i.Select(f => new FileInfo(f)));
			}

			Messenger.Default.Send(new RegisterToStoreInCloudMessage());
		}

		/// <summary>
		/// UploadIcons is async void and cannot be awaited, so the selection message goes out after
		/// a fixed 500 ms delay, not when the upload completes.
		/// </summary>
		public async void Paste(IconViewModel[] serviceCopiedIcons)
		{
			UploadIcons(serviceCopiedIcons.Select(i => i.Icon));
			await Task.Delay(500);
			Messenger.Default.Send(new CollectionSelectedMessage(Collection));
		}

		private void OnUploadSvgFilesCommand()
		{
			var files = FileSystemHelper.GetSvgFilesByDialog();
			UploadSvg(files);
		}

		private async void UploadSvg(IEnumerable<FileInfo> svgFiles)
		{
			if (svgFiles == null)
			{
				return;
			}

			try
			{
				// Select is lazy, so the files are actually read later, when CloneAndSelectIcons
				// enumerates them on its worker; parse errors surface there and end in
				// UploadIcons' catch.
				var icons = await Task.Run(() => svgFiles.Select(x => FileSystemHelper.GetIconFromFile(x.FullName)));
				UploadIcons(icons);
			}
			catch (Exception)
			{
			}
		}

		public async void UploadIcons(IEnumerable<Icon> newIcons)
		{
			if (newIcons == null)
			{
				return;
			}

			try
			{
				// Cloning and duplicate filtering run off the UI thread, and the append and
				// refresh continue on the caller's context after the await.
				var newIconsList = await Task.Run(() => CloneAndSelectIcons(ref newIcons));

				Collection.Icons.AddRange(newIconsList);
				// Cloud sync, only when authenticated, and the local saves run unawaited, so the
				// tile refreshes without waiting for disk or network.
				Velvotro.Core.Extensions.TaskExtensions.DoNotWait(Task.Run(() =>
				{
					if (Icons8Core.IsAuthentificated)
					{
						_syncService.AddIconsToCollection(newIconsList.ToArray(), Collection);
					}

					_repository.SaveIcons(newIconsList);
					_repository.SaveIconsIndex();
				}));

				ShowIcons();
				Messenger.Default.Send(new CollectionSelectedMessage(Collection));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Each icon is cloned with a new GUID id, so one source icon can sit in several
		/// collections. Clones whose Svg matches an icon already in the collection are dropped, so
		/// pasting three icons where one matches adds two. Incoming icons are compared only to the
		/// collection, not to each other. ToList forces the lazy query here, on the worker.
		/// </summary>
		private List<Icon> CloneAndSelectIcons(ref IEnumerable<Icon> newIcons)
		{
			newIcons = newIcons.Select(CloneIconForCollection);

			if (Collection.Icons != null)
			{
				newIcons = newIcons.Where(x => Collection.Icons.All(y => x.Svg != y.Svg));
			}

			return newIcons.ToList();
		}

		private static Icon CloneIconForCollection(Icon icon)
		{
			return icon.Clone(Guid.NewGuid().ToString());
		}

		private void TryApplyRename()
		{
			// Commits only a real change: it sets the model name, clears the pending edit and then
			// lets the owner persist it through the callback.
			if (_newName != null && _newName != Collection.Name)
			{
				Collection.Name = _newName;
				_newName = null;
				_applyRename(this);
			}
		}

		/// <summary>
		/// A cached link is copied at once. Otherwise the link is requested, and on failure a
		/// NoConnectionMessage carrying TryGetShareLink as its retry is sent; the copy happens only
		/// if its ResultTask reports success.
		/// </summary>
		private async void OnShareCommand()
		{
			if (Collection.Link != null)
			{
				Clipboard.SetText(Collection.Link);
				return;
			}

			if (!await TryGetShareLink())
			{
				var err = new NoConnectionMessage("We cannot get a share link from the server", TryGetShareLink);
				Messenger.Default.Send(err);
				if (!await err.ResultTask)
				{
					return;
				}
			}

			Clipboard.SetText(Collection.Link);
		}

		/// <summary>
		/// Calls the sync service on a worker and stores a non-null link on the collection, so
		/// later shares reuse it.
		/// </summary>
		private Task<bool> TryGetShareLink()
		{
			return Task.Run(() =>
			{
				var link = _syncService.ShareCollection(Collection);
				if (link != null)
				{
					Collection.Link = link;
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// Same flow as UploadSvg but from path strings; a null array throws inside the task and
		/// ends in the catch with nothing uploaded.
		/// </summary>
		public async void AddIcons(string[] svgFiles)
		{
			try
			{
				var icons = await Task.Run(() => svgFiles.Select(x => FileSystemHelper.GetIconFromFile(x)));
				UploadIcons(icons);
			}
			catch (Exception)
			{
			}
		}
	}
}
