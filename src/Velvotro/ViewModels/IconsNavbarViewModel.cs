/*
 * Holds the navbar's platform and category lists and broadcasts each selection as a
 * CategoryChangedMessage, with an empty or null category sent as All. Android and Windows come
 * first, followed by every other defined platform except Undefined. Categories fill once the index
 * has loaded: at once if the load task has already finished, otherwise on
 * SystemIconsLoadedMessage. The list rebuild runs on the UI thread.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Core;
using Velvotro.Messages;
using Velvotro.Services;
using Velvotro.Virtualizing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velvotro.Core.Enums;

namespace Velvotro.ViewModels
{
	public class IconsNavbarViewModel : ViewModelBase
	{
		public ObservableRangeCollection<PlatformViewModel> Platforms { get; }

		private List<string> _allCategories;

		private PlatformViewModel _selectedPlatformViewModel;
		public PlatformViewModel SelectedPlatformViewModel
		{
			get { return _selectedPlatformViewModel; }
			set
			{
				_selectedPlatformViewModel = value;
				RaisePropertyChanged(nameof(SelectedPlatformViewModel));

				// Changing platform clears the icon selection and resends the current category.
				SimpleIoc.Default.GetInstance<ISelectionService>().ClearSelection();

				var message = new CategoryChangedMessage(
					_selectedPlatformViewModel?.PlatformType ?? 0,
					string.IsNullOrEmpty(_selectedCategory) ? "All" : _selectedCategory);
				Messenger.Default.Send(message);
			}
		}
		public ObservableRangeCollection<string> Categories { get; }


		private string _selectedCategory;
		public string SelectedCategory
		{
			get { return _selectedCategory; }
			set
			{
				_selectedCategory = value;

				RaisePropertyChanged(nameof(SelectedCategory));
				// A null category broadcasts nothing; a non-null choice is sent and also stored as
				// the app-wide current platform and category.
				if (_selectedCategory == null) return;
				var message = new CategoryChangedMessage(
					_selectedPlatformViewModel?.PlatformType ?? 0,
					string.IsNullOrEmpty(_selectedCategory) ? "All" : _selectedCategory);
				Messenger.Default.Send(message);
				Icons8Core.CurrentPlatform = _selectedPlatformViewModel?.PlatformType ?? 0;
				Icons8Core.CurrentCategory = string.IsNullOrEmpty(_selectedCategory) ? "All" : _selectedCategory;
			}
		}

		private readonly string[] _predefinedCategories =
		{
			"All",
			"New",
			"Purchased",
			"Popular",
			"Randomized"
		};

		public IconsNavbarViewModel()
		{
			Platforms = new ObservableRangeCollection<PlatformViewModel>();
			Platforms.Add(new PlatformViewModel(PlatformType.Android));
			Platforms.Add(new PlatformViewModel(PlatformType.Windows));
			Platforms.AddRange(
				Enum.GetValues(typeof(PlatformType)).Cast<PlatformType>()
					.Where(x => x != PlatformType.Undefined && Platforms.All(p => p.PlatformType != x))
					.Select(x => new PlatformViewModel(x)));

			_allCategories = new List<string>();

			_selectedPlatformViewModel = Platforms.FirstOrDefault();

			Categories = new ObservableRangeCollection<string>();

			if (IconsApp.IndexLoadTask.Status == TaskStatus.RanToCompletion)
			{
				OnCategoriesLoaded(null);
			}
			Messenger.Default.Register<SystemIconsLoadedMessage>(this, OnCategoriesLoaded);
		}

		private void OnCategoriesLoaded(SystemIconsLoadedMessage message)
		{
			// Runs on the sender's thread; only the rebuild of the bound Categories list is
			// marshalled to the UI thread.
			_allCategories.AddRange(IconsApp.Repo._data.Categories);

			DispatcherHelper.RunAsync(() =>
			{
				// Rebuilds unless the selected platform is Undefined; a null selection still
				// rebuilds.
				if (SelectedPlatformViewModel == null || SelectedPlatformViewModel.PlatformType != PlatformType.Undefined)
				{
					LoadCategories();
				}
			});
		}

		private void LoadCategories()
		{
			var selectedCategory = SelectedCategory;
			Categories.Clear();
			// The fixed entries lead, and the loaded list follows without Popular, since that
			// entry is already among the fixed ones.
			Categories.AddRange(_predefinedCategories.Concat(_allCategories.Where(c => c != "Popular")));

			// Keeps the previous choice if it is still in the rebuilt list, otherwise falls back
			// to the first entry, All; assigning it broadcasts the change.
			var newSelectedCategory = selectedCategory == null
				? null
				: Categories.FirstOrDefault(category => category == selectedCategory);
			SelectedCategory = newSelectedCategory ?? Categories.FirstOrDefault();
		}

		public void SetPlatform(PlatformViewModel platformViewModel)
		{
			// Both setters follow the property change with a PlatformSelectedMessage.
			SelectedPlatformViewModel = platformViewModel;
			Messenger.Default.Send(new PlatformSelectedMessage());
		}

		public void SetCategory(string category)
		{
			SelectedCategory = category;
			Messenger.Default.Send(new PlatformSelectedMessage());
		}
	}
}
