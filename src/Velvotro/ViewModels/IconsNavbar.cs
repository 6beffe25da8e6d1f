/*
 * Drives the navigation panel's two linked lists: the style (platform) list and the category list
 * that depends on it. Categories arrive in messages and are merged into a shared pool plus
 * per-platform lists, which are cleared when a new load starts. LoadCategories rebuilds the
 * visible list from these caches, with the fixed entries first. Changing either selection saves it
 * to settings, and a category change also broadcasts a CategoryChangedMessage and updates Core's
 * current platform and category. The user-icons platform shows only "All" and joins the list once
 * its icons have loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Data;
using Velvotro.Core;

namespace Velvotro.ViewModels
{
    public class IconsNavbar : ViewModelBase
    {
        /// <summary>
        /// Union of every category received since the last load started; it is the list shown for
        /// Feather.
        /// </summary>
        private List<string> _allCategories;
        /// <summary>
        /// Created on the first CategoriesLoadedMessage; until then it is null, which GetCategories
        /// treats as empty.
        /// </summary>
        private Dictionary<PlatformType, List<string>> _categoriesByPlatform;
        /// <summary>
        /// Shown ahead of the loaded categories; user icons keep only the first one, "All".
        /// </summary>
        readonly string[] _predefinedCategories = { "All", "New", "Randomized" };
        private Platform _selectedPlatform;
        private string _selectedCategory;

        public ObservableCollection<Platform> Platforms { get; }

        public Platform SelectedPlatform
        {
            get { return _selectedPlatform; }
            set
            {
                _selectedPlatform = value;
                RaisePropertyChanged(nameof(SelectedPlatform));

                // Rebuilding the list always reselects a category, so every platform change ends
                // in a CategoryChangedMessage.
                LoadCategories();
                Settings.CurrentPlatform = value.PlatformType.ToString();
                SaveSettings();
            }
        }

        public ObservableCollection<string> Categories { get; }

        public string SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                _selectedCategory = value;
                RaisePropertyChanged(nameof(SelectedCategory));

                // Null still reaches the view but is neither broadcast nor saved.
                if (_selectedCategory == null)
                {
                    return;
                }

                // With no platform, Feather is assumed, and an empty category becomes "All",
                // matching LoadCategories' defaults.
                var platformType = _selectedPlatform?.PlatformType ?? PlatformType.Feather;
                var category = string.IsNullOrEmpty(_selectedCategory) ? "All" : _selectedCategory;
                var message = new CategoryChangedMessage(platformType, category);
                Messenger.Default.Send(message);
                Icons8Core.CurrentPlatform = platformType;
                Icons8Core.CurrentCategory = category;

                // The raw value is saved, not the "All" substitute used in the message.
                Settings.CurrentCategory = value;
                SaveSettings();
            }
        }

        public IconsCategorySettings Settings { get; private set; }

        private void SaveSettings()
        {
            Settings.Save();
        }

        private void LoadSettings()
        {
            Settings = Velvotro.Settings.Load<IconsCategorySettings>();
        }

        public IconsNavbar()
        {
            LoadSettings();
            
            // Feather and Line come first; the loop appends every other enum value not yet listed
            // and skips UserIcons, which is inserted only after its icons load.
            Platforms = new ObservableCollection<Platform>();
            Platforms.Add(new Platform(PlatformType.Feather));
            Platforms.Add(new Platform(PlatformType.Line));
            foreach (PlatformType platform in Enum.GetValues(typeof(PlatformType)))
            {
                if (platform == PlatformType.My || !Platforms.All(p => p.PlatformType != platform))
                {
                    continue;
                }
                Platforms.Add(new Platform(platform));
            }


            _allCategories = new List<string>();

            // The field is set directly because the setter would rebuild Categories, which does
            // not exist yet, and save settings. A stored platform that is not listed yet, such as
            // user icons, falls back to the default one.
            _selectedPlatform = Platforms.FirstOrDefault(x => x.PlatformType == Settings.GetCurrentPlatformType())
                ?? Platforms.First(x => x.PlatformType == IconsCategorySettings.DefaultPlatformType);
            Categories = new ObservableCollection<string>();

            // A new load empties both caches; the visible list is kept for user icons because
            // OnCategoriesLoaded never rebuilds it for that platform.
            Messenger.Default.Register<ContentLoadingStartedMessage>(this, msg =>
            {
                DispatcherHelper.RunAsync(() =>
                {
                    _allCategories?.Clear();
                    _categoriesByPlatform?.Clear();

                    if (_selectedPlatform == null || _selectedPlatform.PlatformType != PlatformType.My)
                    {
                        Categories.Clear();
                    }
                });
            });
            Messenger.Default.Register<CategoriesLoadedMessage>(this, msg => OnCategoriesLoaded(msg));
            // Index 1 places user icons right after Feather, and the check stops repeated messages
            // from adding the entry twice.
            Messenger.Default.Register<UserIconsLoadedMessage>(this, msg => DispatcherHelper.RunAsync(() =>
            {
                if (Platforms.All(x => x.PlatformType != PlatformType.My))
                {
                    Platforms.Insert(1, new Platform(PlatformType.My));
                }
            }));
        }

        /// <summary>
        /// Appends only unseen categories, so several messages per load accumulate until the next
        /// ContentLoadingStartedMessage clears them. Runs on the dispatcher because it ends by
        /// changing the bound Categories collection.
        /// </summary>
        private void OnCategoriesLoaded(CategoriesLoadedMessage message) => DispatcherHelper.RunAsync(() =>
        {
            _allCategories.AddRange(message.AllCategories.Where(c => !_allCategories.Contains(c)));

            if (_categoriesByPlatform == null)
            {
                _categoriesByPlatform = new Dictionary<PlatformType, List<string>>();
            }
            foreach (var platform in message.CategoriesByPlatform.Keys)
            {
                if (!_categoriesByPlatform.ContainsKey(platform))
                {
                    _categoriesByPlatform[platform] = new List<string>();
                }
                _categoriesByPlatform[platform].AddRange(message.CategoriesByPlatform[platform].Where(c => !_categoriesByPlatform[platform].Contains(c)));
            }

            if (SelectedPlatform == null || SelectedPlatform.PlatformType != PlatformType.My)
            {
                LoadCategories();
            }
        });       

        private void LoadCategories()
        {
            var platformType = SelectedPlatform?.PlatformType ?? PlatformType.Feather;
            // Captured before clearing so the same category can be reselected if it still exists
            // after the rebuild.
            var oldSelectedCategory = SelectedCategory;

            Categories.Clear();

            if (platformType != PlatformType.My)
            {
                foreach (var category in _predefinedCategories)
                {
                    Categories.Add(category);
                }
            }
            else
            {
                Categories.Add(_predefinedCategories[0]);
            }

            var platformCategories = GetCategories(platformType).ToList();            

            ExceptionalCategories(platformCategories);

            foreach (var category in platformCategories)
            {
                Categories.Add(category);
            }

            // Falls back to the first entry, normally "All", when the old category is gone. This
            // assignment always runs the SelectedCategory setter and its broadcast.
            var selectedCategory = oldSelectedCategory != null ? Categories.FirstOrDefault(category => category == oldSelectedCategory) : null;
            SelectedCategory = selectedCategory ?? Categories.FirstOrDefault();
        }

        /// <summary>
        /// Moves "Very Basic" into slot 2, so the three fixed entries become All, New, Very Basic,
        /// Randomized. With fewer entries it is appended instead.
        /// </summary>
        private void ExceptionalCategories(List<string> platformCategories)
        {
            string exCategory = platformCategories.FirstOrDefault(c => c == "Very Basic");
            if (exCategory != null)
            {
                if (Categories.Count > 2)
                {
                    Categories.Insert(2, exCategory);
                }
                else
                {
                    Categories.Add(exCategory);
                }
                platformCategories.Remove(exCategory);
            }
        }

        /// <summary>
        /// Feather gets the shared pool itself, not a copy, which is why LoadCategories copies it
        /// with ToList before entries are removed.
        /// </summary>
        private IEnumerable<string> GetCategories(PlatformType platform)
        {
            if (platform == PlatformType.My)
            {
                return Enumerable.Empty<string>();
            }
            if (platform == PlatformType.Feather)
            {
                return _allCategories;
            }

            if (_categoriesByPlatform == null || !_categoriesByPlatform.ContainsKey(platform))
            {
                return Enumerable.Empty<string>();
            }
            return _categoriesByPlatform[platform];
        }        
    }
}
