/*
 * Backs the icon list by wrapping the loaded catalogue in view models and narrowing them by
 * platform, category, collection or search text. The result is published either as a flat list or
 * as subcategory groups. Search text is debounced and scored word by word, and when nothing
 * matches it is retried through a table of symbol aliases. Filtering runs on worker threads under
 * a cancellation token that each new load replaces, and every change to the bound collections is
 * posted to the UI dispatcher. Colour, exporter and licence changes arrive as messenger messages
 * and are pushed into the shared core settings and into each icon's exportable flag.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Velvotro.Core;
using Velvotro.Core.Enums;
using Velvotro.Core.Extensions;
using Velvotro.Core.Interfaces;
using Velvotro.Core.Messages;
using Velvotro.Core.Model;
using Velvotro.Exporters;
using Velvotro.Messages;
using Velvotro.Repository;
using Velvotro.Services;
using Velvotro.Utils;
using Velvotro.Virtualizing;

#endregion

namespace Velvotro.ViewModels
{
    public class IconsListViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Every catalogue icon, wrapped once by InitIcons. All filtering, the similar-icon search
        /// and the popularity table read from this array, which stays empty until the system icons
        /// have loaded.
        /// </summary>
        public IconViewModel[] FullIcons = new IconViewModel[0];

        /// <summary>
        /// The only source for the in-app purchase platform; GetUserIcons searches and sorts just
        /// these.
        /// </summary>
        private readonly List<IconViewModel>    _userIcons         = new List<IconViewModel>();
        private readonly ILicenseService        _licenseService;
        private readonly ISettingsService       _settingsService;
        private          PlatformType           _selectedPlatform;
        private          string                 _selectedCategory;
        private          Modes                  _mode              = Modes.Primary;
        private          IIconExporter          _selectedExporter;
        private          string                 _searchFilter;
        private          bool                   _isDefaultBrushImageVisible = true;
        private          bool                   _showNothingFoundStub;
        private          IconViewModel          _similarIconSource;
        private          bool                   _similarIconAvaliable;
        private          bool                   _showCollectionIsEmptyStub;
        private          Collection             _selectedCollection;
        /// <summary>
        /// The first CategoryChangedMessage only records platform and category; later ones also
        /// reload the list.
        /// </summary>
        private          bool                   _skipFirstCategoryChange = true;

        /// <summary>
        /// Maps an exact search text, compared case-sensitively, to replacement words that are
        /// searched when the original text finds nothing; typing + searches for plus add increase.
        /// </summary>
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>
        {
            { "?", "question guess help" },
            { "!", "exclamation mark" },
            { "\"", "quotation mark" },
            { "#", "number sign" },
            { "$", "dollar sign" },
            { "%", "percent piece part fraction" },
            { "&", "ampersand and" },
            { "'", "apostrophe" },
            { "(", "left parenthesis smile" },
            { ")", "right parenthesis smile" },
            { "*", "asterisk" },
            { "+", "plus add increase" },
            { ",", "comma" },
            { "-", "minus subtract decrease" },
            { ".", "dot" },
            { "/", "slash" },
            { ":", "colon smile" },
            { ";", "semicolon" },
            { "<", "less than" },
            { "=", "equals sign" },
            { ">", "greater" },
            { "@", "email post gmail yahoo" },
            { "[", "bracket" },
            { "\\", "backslash" },
            { "]", "bracket" },
            { "^", "caret" },
            { "_", "underscore" },

            { ":)", "happy smile face" },
            { ":-)", "happy smile face" },
            { ":D", "smile LOL" },
            { "XD", "smile LOL" },
            { ":(", "smile" },
            { ":-(", "smile" }
        };

        private Color         _selectedColor;
        /// <summary>
        /// Identity markers for the latest debounce and clear delays: a waiting call compares its
        /// own task with the field and gives up if a newer call has replaced it.
        /// </summary>
        private Task          _currentFilterTask = Task.CompletedTask;
        private Task          _clearTask         = Task.CompletedTask;
        /// <summary>
        /// Owned by the parameterless LoadIcons, which cancels the previous source before creating
        /// a new one, so only the newest filter pass keeps running.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        #endregion

        #region Routed Properties

        public bool IsCollectionMode => _mode == Modes.Collection;

        /// <summary>
        /// Grouped icons come first, then the flat list; after a load only one of the two is
        /// filled.
        /// </summary>
        public IEnumerable<IconViewModel> AllIcons => Groups.SelectMany(x => x.Icons).Concat(Icons);

        public bool ShowIcons => Icons.Count > 0;

        public bool ShowGroups => Groups.Count > 0;

        public enum Modes
        {
            Primary,
            Collection
        }

        /// <summary>
        /// On a reset, Icons and Groups are replaced with new instances rather than edited, so the
        /// bindings need these notifications to pick up the new objects.
        /// </summary>
        public void RaiseIconsChanged()
        {
            RaisePropertyChanged(() => IconsContainerSize);
            RaisePropertyChanged(() => IconsContainerSizeVal);
            RaisePropertyChanged(() => Icons);
            RaisePropertyChanged(() => Groups);
            RaisePropertyChanged(() => ShowIcons);
            RaisePropertyChanged(() => ShowGroups);
        }

        public IIconExporter SelectedExporter
        {
            get => _selectedExporter;
            set
            {
                _selectedExporter = value;
                RaisePropertyChanged(() => SelectedExporter);
                // The setter reads value.Size directly, so it needs a non-null exporter; the core
                // size and the licence flags are updated on every assignment.
                Icons8Core.CurrentSize = value.Size;
                ApplyLicenseConditions();
            }
        }

        public string SearchFilter
        {
            get => _searchFilter;
            set => SetSearchFilter(value);
        }

        /// <summary>
        /// Debounces typing: each change starts a 250 ms delay and stores it in _currentFilterTask.
        /// After the delay, the call reloads only if its task is still the stored one, so typing c,
        /// ca, cat quickly loads once, for cat. Passing reloadIcons as false just updates the text.
        /// </summary>
        private async void SetSearchFilter(string value, bool reloadIcons = true)
        {
            if (_searchFilter == value)
                return;
            _searchFilter = value;
            RaisePropertyChanged(() => SearchFilter);
            ShowNothingFoundStub = false;
            if (reloadIcons)
            {
                // The selection is cleared before the delay, so it is dropped even when a later
                // keystroke supersedes this reload.
                SimpleIoc.Default.GetInstance<ISelectionService>()
                    .ClearSelection();
                var task = _currentFilterTask = Task.Delay(250);
                await task;
                // Filtering runs on a worker thread; LoadIcons posts its collection changes back
                // to the dispatcher.
                await Task.Run(() =>
                {
                    if (task != _currentFilterTask) return;
                    LoadIcons();
                });
            }
        }


        public GalaSoft.MvvmLight.Command.RelayCommand ClearSearchTextCommand { get; }

        /// <summary>
        /// The cell size comes from the selected platform's grid size, so it follows the platform
        /// and is raised again by RaiseIconsChanged.
        /// </summary>
        public double IconsContainerSizeVal => _selectedPlatform.GetGridSize();

        public Size IconsContainerSize => new Size(IconsContainerSizeVal, IconsContainerSizeVal);

        public Color SelectedColor
        {
            get => _selectedColor;
            set
            {
                // The core colour is written before the equality check, so it is refreshed even
                // when the same colour is set again.
                Icons8Core.CurrentColor = value;
                if (_selectedColor == value)
                    return;
                _selectedColor = value;
                // Any explicit colour hides the default brush image. The icons recolour and the
                // theme may flip before the new value is saved to settings and broadcast.
                IsDefaultBrushImageVisible = false;
                UpdateIconsColor();
                UpdateIconBackgroundBrush(_selectedColor);

                Icons8Core.CurrentColor = value;
                var message = new ColorChangedMessage(value);
                RaisePropertyChanged(() => SelectedColor);
                RaisePropertyChanged(() => SelectedBrush);
                _settingsService.LastChoosenColor = _selectedColor.ToString();
                _settingsService.Save();
                Messenger.Default.Send(message);
            }
        }

        /// <summary>
        /// A new brush is built on every read, so it follows SelectedColor whenever that property
        /// is raised.
        /// </summary>
        public Brush SelectedBrush => new SolidColorBrush(SelectedColor);

        public bool IsDefaultBrushImageVisible
        {
            get => _isDefaultBrushImageVisible;
            set
            {
                if (_isDefaultBrushImageVisible == value)
                    return;
                _isDefaultBrushImageVisible = value;
                RaisePropertyChanged(() => IsDefaultBrushImageVisible);
            }
        }

        /// <summary>
        /// The flat result list. LoadIcons swaps in a new instance on a reset and appends to the
        /// existing one otherwise.
        /// </summary>
        public ObservableRangeCollection<IconViewModel> Icons { get; set; } =
            new ObservableRangeCollection<IconViewModel>();

        /// <summary>
        /// Subcategory groups, filled only when a named category is browsed without search text and
        /// outside collection mode.
        /// </summary>
        public ObservableRangeCollection<GroupViewModel> Groups { get; set; } =
            new ObservableRangeCollection<GroupViewModel>();

        public bool ShowNothingFoundStub
        {
            get => _showNothingFoundStub;
            set
            {
                if (_showNothingFoundStub == value)
                    return;
                _showNothingFoundStub = value;
                RaisePropertyChanged(() => ShowNothingFoundStub);
            }
        }

        public IconViewModel SimilarIconSource
        {
            get => _similarIconSource;
            set
            {
                _similarIconSource = value;
                RaisePropertyChanged(() => SimilarIconSource);
            }
        }

        public bool SimilarIconAvaliable
        {
            get => _similarIconAvaliable;
            set
            {
                _similarIconAvaliable = value;
                RaisePropertyChanged(() => SimilarIconAvaliable);
            }
        }

        public bool ShowCollectionIsEmptyStub
        {
            get => _showCollectionIsEmptyStub;
            set
            {
                if (_showCollectionIsEmptyStub == value)
                    return;
                _showCollectionIsEmptyStub = value;
                RaisePropertyChanged(() => ShowCollectionIsEmptyStub);
            }
        }

        public Collection SelectedCollection
        {
            get => _selectedCollection;
            set
            {
                _selectedCollection = value;
                RaisePropertyChanged(() => SelectedCollection);
            }
        }

        public ICommand UploadSvgCommand { get; }

        #endregion


        #region Constructor

        /// <summary>
        /// Services are resolved from the SimpleIoc container, so they must be registered before
        /// this view model is created. The lists stay empty until SystemIconsLoadedMessage arrives
        /// and InitIcons runs.
        /// </summary>
        public IconsListViewModel()
        {
            _licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
            _settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            #region Commands

            ClearSearchTextCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() => SearchFilter = null);

            #endregion
            TryRestoreCurrentColor();
            // The default exporter is PNG at size index 1. The field is set directly, so the core
            // size and the licence flags are not touched here.
            _selectedExporter = new PngExporter(50) { SizeIndex = 1 };
            UploadSvgCommand = new RelayCommand(OnUploadSvg);

            Messenger.Default.Register<SystemIconsLoadedMessage>(this, (msg) => InitIcons());
            // Two handlers are registered for CategoryChangedMessage. This one stores the
            // selection and reloads on a worker thread, while CategoryChanged below leaves
            // collection mode on the dispatcher.
            Messenger.Default.Register<CategoryChangedMessage>(this, async (msg) =>
            {
                _selectedPlatform = msg.SelectedPlatform;
                _selectedCategory = msg.SelectedCategory;
                if (_skipFirstCategoryChange)
                {
                    _skipFirstCategoryChange = false;
                    return;
                }
                await Task.Run(() => LoadIcons());
                // Reading the property builds the popularity table off the UI thread, so later
                // searches find it cached.
                await Task.Run(() => TopIconNamesByPopularity);
            });
            // Both licence outcomes re-evaluate the exportable flags on the dispatcher, because
            // those flags are bound icon properties.
            Messenger.Default.Register<LicenseAppliedMessage>(this, (msg) =>
            {
                DispatcherHelper.RunAsync(ApplyLicenseConditions);
            });
            Messenger.Default.Register<LicenseResponceProcessingFailedMessage>(this, (msg) =>
            {
                DispatcherHelper.RunAsync(ApplyLicenseConditions);
            });
         
            Messenger.Default.Register<CollectionSelectedMessage>(this, CollectionSelected);
            Messenger.Default.Register<CategoryChangedMessage>(this, CategoryChanged);
            Messenger.Default.Register<ExportChangedMessage>(this, ExporterChanged);
            // Colour requests from elsewhere go through the full setter, so they are also saved
            // and rebroadcast.
            Messenger.Default.Register<RequestColorChangeMessage>(this, (msg) => SelectedColor = msg.Color);
        }

        /// <summary>
        /// The one-millisecond delay lets the message handler return before the whole catalogue is
        /// wrapped. The first load then shows every icon, with a reset.
        /// </summary>
        private async void InitIcons()
        {
            await Task.Delay(1);
            FullIcons = IconsApp.Repo.Icons.Select(x => new IconViewModel(this, x, true, false)).ToArray();
            Icons8Core.IconsCount = FullIcons.Length;
            LoadIcons(FullIcons, true);
        }

        /// <summary>
        /// Restores the saved colour. An empty or unparsable value, or any exception, falls back to
        /// grey 91,91,91 without touching the theme, while a restored colour also re-evaluates the
        /// dark background.
        /// </summary>
        private void TryRestoreCurrentColor()
        {
            try
            {
                var colorStr = _settingsService.LastChoosenColor;
                object colorObj = string.IsNullOrEmpty(colorStr) ? null : ColorConverter.ConvertFromString(colorStr);
                if (colorObj != null)
                {
                    Icons8Core.CurrentColor =
                        _selectedColor = (Color)colorObj;
                    IsDefaultBrushImageVisible = false;
                    UpdateIconBackgroundBrush(_selectedColor);
                }
                else
                {
                    Icons8Core.CurrentColor =
                        _selectedColor = Color.FromRgb(91, 91, 91);
                }
            }
            catch
            {
                Icons8Core.CurrentColor =
                    _selectedColor = Color.FromRgb(91, 91, 91);
            }
        }

        private void OnUploadSvg()
        {
            Messenger.Default.Send(new RequestUploadSvgMessage());
        }

        #endregion

        private void ExporterChanged(ExportChangedMessage message)
        {
            SetExporter(message);
            ApplyLicenseConditions();
        }

        /// <summary>
        /// Builds a new exporter of the requested format from the message's sizes and keeps the
        /// previous size index, so switching from PNG to SVG stays at the same position in the size
        /// list. An unknown format throws ArgumentException.
        /// </summary>
        private void SetExporter(ExportChangedMessage message)
        {
            var sizes = message.Sizes.Select(s => s.Size).ToArray();
            // Read before the new exporter replaces the old one; with no exporter yet, index 0 is
            // used.
            var index = SelectedExporter?.SizeIndex ?? 0;
            switch (message.Format)
            {
                case FormatType.Png:
                    SelectedExporter = BaseExporter.Create<PngExporter>(sizes);
                    break;
                case FormatType.Svg:
                    SelectedExporter = BaseExporter.Create<SvgExporter>(sizes);
                    break;
                case FormatType.Pdf:
                    SelectedExporter = BaseExporter.Create<PdfExporter>(sizes);
                    break;
                case FormatType.Eps:
                    SelectedExporter = BaseExporter.Create<EpsExporter>(sizes);
                    break;
                case FormatType.Xaml:
                    SelectedExporter = BaseExporter.Create<XamlExporter>(sizes);
                    break;
                case FormatType.Ico:
                    SelectedExporter = BaseExporter.Create<IcoExporter>(sizes);
                    break;
                default:
                    throw new ArgumentException("Unknown format of export: " + message.Format);
            }
            SelectedExporter.SizeIndex = index;
            
        }
        /// <summary>
        /// Replaces the list with icons related to the given one and turns on the similar-icons
        /// banner; the next parameterless LoadIcons turns the banner off again.
        /// </summary>
        public void FindSimilarIcons(IconViewModel iconViewModel, Icon icon)
        {
            var icons = GetSimilarIcons(icon);
            SimilarIconSource = iconViewModel;
            SimilarIconAvaliable = true;
            LoadIcons(icons);
        }

        /// <summary>
        /// An icon counts as similar when its name contains the source name, the source name
        /// contains its name, or any tag contains the source name, all ignoring case. For the
        /// source arrow, the names arrow left and row both match. Duplicate Ids keep their first
        /// view model, and a null icon or name yields nothing.
        /// </summary>
        private IEnumerable<IconViewModel> GetSimilarIcons(Icon source)
        {
            return source?.Name == null ? Enumerable.Empty<IconViewModel>() : FullIcons.Where(i =>
                i.Icon.Name.IndexOf(source.Name, StringComparison.OrdinalIgnoreCase) != -1 ||
                source.Name.IndexOf(i.Icon.Name, StringComparison.OrdinalIgnoreCase) != -1 ||
                i.Icon.Tags != null &&
                i.Icon.Tags.Any(t => t.IndexOf(source.Name, StringComparison.OrdinalIgnoreCase) != -1)).GroupBy(i => i.Icon.Id).Select(g => g.First());
        }

        /// <summary>
        /// Returns a lazy, ordered query over FullIcons. The platform filter applies first, then
        /// the category chooses the ordering: all or empty by popularity, new by creation date,
        /// randomized by a fresh Guid per icon, purchased by the store's id list, and any other
        /// category by an equality filter plus popularity. The in-app purchase platform skips all
        /// of this and searches the user icons.
        /// </summary>
        private IEnumerable<IconViewModel> GetIcons(PlatformType platform, string category, string searchText, CancellationToken token)
        {
            var data = FullIcons.AsEnumerable();
            var searchMode = !string.IsNullOrEmpty(searchText);
            if(platform == PlatformType.InAppPurchase)
            {
                return GetUserIcons(searchText);
            }

            if (platform != PlatformType.All) data = data.Where(x => x.Platform == platform);
            if (string.IsNullOrEmpty(category) ||
                string.Compare(category, "all", StringComparison.OrdinalIgnoreCase) == 0)
            {
                data = data.OrderByDescending(x => x.Icon.Popularity);
            }
            else if (string.Compare(category, "new", StringComparison.OrdinalIgnoreCase) == 0)
            {
                data = data.OrderByDescending(x => x.Icon.CreatedDate);
            }
            else if (string.Compare(category, "randomized", StringComparison.OrdinalIgnoreCase) ==
                     0)
            {
                data = data.OrderBy(x => Guid.NewGuid());
            }
            else if (string.Compare(category, "purchased", StringComparison.OrdinalIgnoreCase) == 0)
            {
                var purchasedIds = SimpleIoc.Default.GetInstance<IStoreService>().PurchasedIconsList.ToArray();
                data = data.Where(x => purchasedIds.Contains(x.Icon.Id));
            }
            else if (platform != PlatformType.All && searchMode)
            {
                data = data.OrderByDescending(x => x.Icon.Popularity);
            }
            else
            {
                data = data.Where(x => x.Icon.Category.Equals(category, StringComparison.OrdinalIgnoreCase)).OrderByDescending(x => x.Icon.Popularity);
            }
            if (token.IsCancellationRequested) return Enumerable.Empty<IconViewModel>();
            // Searching leaves collection mode and tells listeners that a platform view is active
            // again.
            if (searchMode)
            {
                _mode = Modes.Primary;
                _selectedCollection = null;
                Messenger.Default.Send(new PlatformSelectedMessage());
                data = SearchByText(searchText, data, token);

                if (token.IsCancellationRequested) return Enumerable.Empty<IconViewModel>();
                // When nothing matches, the whole search text goes through the alias table and the
                // alias words go through GetIcons again. The alias words are not keys themselves,
                // so a second miss ends with an empty result.
                if (!data.Any()) return FindIconsByAlias(platform, category, searchText, token);
            }
            return data;
        }

        /// <summary>
        /// Each space-separated, lower-cased word is scored, and the sum becomes the rating that is
        /// stored on the view model and used for sorting; icons scoring zero are dropped. Sets of
        /// 2000 or more icons are cut into 2000-icon slices scored in parallel, so 4500 icons give
        /// 3 slices, and AsOrdered keeps the slice order before the final sort. The query is lazy,
        /// so scoring happens when it is enumerated.
        /// </summary>
        private IEnumerable<IconViewModel> SearchByText(string searchText, IEnumerable<IconViewModel> icons, CancellationToken token)
        {
            var searchWords = searchText.Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => new SearchWordContainer(x)).ToArray();
            var iconArray = icons.ToArray();
            return iconArray.Length < 2000
                // ReSharper disable AccessToModifiedClosure
                ? (IEnumerable<IconViewModel>)iconArray
                    .Where(x => (x.Rating = searchWords.Sum(word => GetIconSearchRating(x.Icon, word, token))) > 0)
                    .OrderByDescending(i => i.Rating)
                // ReSharper restore AccessToModifiedClosure
                : ParallelEnumerable.Range(0, (int)Math.Ceiling(iconArray.Length / (double)2000)).AsOrdered()   // Разбиваем внутренний список на части, чтобы можно было использовать все ядра
                    // ReSharper disable AccessToModifiedClosure
                    .SelectMany(x => iconArray
                        .Skip(x * 2000).Take(2000)
                        .Where(i => (i.Rating = searchWords.Sum(word => GetIconSearchRating(i.Icon, word, token))) > 0))
                    // ReSharper restore AccessToModifiedClosure
                    .OrderByDescending(i => i.Rating);
        }

        private IEnumerable<IconViewModel> FindIconsByAlias(PlatformType platform, string category, string searchText, CancellationToken token)
        {
            if (!_aliases.ContainsKey(searchText)) return Enumerable.Empty<IconViewModel>();
            var text = _aliases[searchText];

            return GetIcons(platform, category, text, token);
        }

        /// <summary>
        /// Scores one word against one icon's name, ignoring case. An exact match of equal length
        /// gives 10000, and a whole word at the start, end or middle gives 5000. A word prefix at
        /// the start or after a space gives 500, plus its popularity if the name is in the top
        /// table. Any other substring gives 300. For the word arrow: arrow scores 10000, arrow left
        /// 5000, arrowhead 500 and sparrow 300.
        /// </summary>
        private long GetIconSearchRating(Icon icon, SearchWordContainer word, CancellationToken token)
        {
            long rating = 0;
            if (icon.Name == null || token.IsCancellationRequested) return rating;
            var indexOf = icon.Name.IndexOf(word.Word, StringComparison.OrdinalIgnoreCase);
            if (indexOf != -1)
            {
                if (icon.Name.Length == word.Word.Length)
                    rating += 10000;
                else
                    if (icon.Name.StartsWith(word.WordWithSpaceAfter, StringComparison.OrdinalIgnoreCase) ||
                        icon.Name.EndsWith(word.WordWithSpaceBefore, StringComparison.OrdinalIgnoreCase) ||
                        icon.Name.IndexOf(word.WordWithTwoSpaces, StringComparison.OrdinalIgnoreCase) != -1)
                    rating += 5000;
                else if (indexOf == 0 || icon.Name.IndexOf(word.WordWithSpaceBefore, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    rating += 500;
                    long topRating;
                    if (TopIconNamesByPopularity.TryGetValue(icon.Name, out topRating))
                        rating += topRating;
                }
                else
                    rating += 300;
            }
            // Name scores of 5000 or more skip the tags.
            if (rating >= 5000)
                return rating;

            // Tags are compared ordinally, so only lower-case tags can match the lower-cased word.
            // The first tag starting with the word adds 1000 if equal or 50 if longer, and stops
            // the loop. Before that, each tag containing the word later on adds 30. The word arrow
            // with the tags up arrow and arrows gives 30 + 50 = 80.
            if (icon.Tags != null)
            {
                foreach (var tag in icon.Tags)
                {
                    var tagIndexOf = tag.IndexOf(word.Word, StringComparison.Ordinal);
                    if (tagIndexOf == 0)
                    {
                        rating += tag.Length == word.Word.Length ? 1000 : 50;
                        break;
                    }
                    if (tagIndexOf > 0) rating += 30;
                }
            }
            return rating;
        }

        private Dictionary<string, long> _topIconNamesByPopularity;

        /// <summary>
        /// Maps the names of the 2000 most popular icons to their popularity, keeping the highest
        /// value for a repeated name. It is built from FullIcons on first read and never rebuilt
        /// afterwards.
        /// </summary>
        public Dictionary<string, long> TopIconNamesByPopularity
        {
            get
            {
                return _topIconNamesByPopularity ?? (_topIconNamesByPopularity = FullIcons
                           .OrderByDescending(i => i.Icon.Popularity)
                           .Take(2000)
                           .GroupBy(i => i.Name).ToDictionary(i => i.Key, i => i.First().Icon.Popularity));
            }
        }

        /// <summary>
        /// Without search text, user icons are sorted newest first. With search text they use the
        /// same word scoring as the catalogue, without cancellation, and zero-score icons are
        /// dropped.
        /// </summary>
        private IEnumerable<IconViewModel> GetUserIcons(string searchText)
        {
            var icons = _userIcons.AsEnumerable();

            if (string.IsNullOrWhiteSpace(searchText))
                return icons.OrderByDescending(x => x.Icon.CreatedDate);
            var words = searchText.Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => new SearchWordContainer(x)).ToArray();

            return icons.Select(icon => new { Rating = words.Sum(word => GetIconSearchRating(icon.Icon, word, CancellationToken.None)), Icon = icon }).
                Where(icon => icon.Rating > 0).OrderByDescending(icon => icon.Rating).Select(icon => icon.Icon);
        }

        /// <summary>
        /// Cancels any running pass and starts a new token, so a superseded query returns early or
        /// skips publishing; it also hides the similar-icons banner.
        /// </summary>
        private void LoadIcons()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;
            var data = GetIcons(_selectedPlatform, _selectedCategory, SearchFilter, token).ToArray();
            SimilarIconAvaliable = false;
            if (!token.IsCancellationRequested) LoadIcons(data);
        }

        /// <summary>
        /// Splits the icons into flat or grouped results on the calling thread, setting each icon's
        /// exportable and collection flags, then posts the collection update to the dispatcher.
        /// With reset, the lists are replaced and cleanup of the old image data is scheduled;
        /// otherwise flat results are appended.
        /// </summary>
        private void LoadIcons(IEnumerable<IconViewModel> icons, bool reset = true)
        {
            if (reset) TryClearIconsData();
            var exporter = SelectedExporter;
            var searchModeDisabled = string.IsNullOrWhiteSpace(SearchFilter);
            var platformMode = _selectedPlatform != PlatformType.All;
            var collectionMode = IsCollectionMode;
            // Compared case-sensitively against the fixed category names; any other value,
            // including purchased, counts as a named category.
            var categoryMode = !string.IsNullOrEmpty(_selectedCategory) &&
                               _selectedCategory != "All" &&
                               _selectedCategory != "New" &&
                               _selectedCategory != "Randomized";

            // Groups are used only without search text, outside collection mode, for a named
            // category.
            var useGroups = searchModeDisabled && !collectionMode && categoryMode;
            var iconsList = new List<IconViewModel>();
            var groupsList = new List<GroupViewModel>();
            foreach (var icon in icons)
            {
                // Icons from another platform are skipped here as well, so similar-icon results
                // also respect the selected platform.
                if (_selectedPlatform != PlatformType.All && icon.Platform != _selectedPlatform)
                    continue;
                icon._isExportable = _licenseService.IsIconExportable(icon.Icon, exporter.Type, exporter.Size);
                icon._isCollectionMode = IsCollectionMode;
                if (useGroups)
                {
                    var category = icon.Icon.SubCategory;
                    // With a specific platform selected, the group name is null and groups split
                    // by subcategory only; under All they split by platform and subcategory.
                    var platformName = platformMode ? null : icon.Platform.GetName();
                    var group = groupsList.FirstOrDefault(x => x.SubName == category && x.Name == platformName) ??
                                new GroupViewModel(platformName, category, icon.Platform.GetPlatformOrder(), this);
                    if (!groupsList.Contains(group))
                        groupsList.Add(group);
                    group.Icons.Add(icon);
                }
                else
                {
                    iconsList.Add(icon);
                }
            }

            if (iconsList.Count > 0)
            {
                // Image sources are created ahead of time for the first 200 icons only, starting
                // at the 200th and working back to the first.
                foreach (var icon in iconsList.Take(200).Reverse())
                    icon.CreateImageSource();

                DispatcherHelper.RunAsync(() =>
                {
                    if (reset)
                    {
                        Groups.Clear();
                        Icons = new ObservableRangeCollection<IconViewModel>(iconsList);
                    }
                    else
                    {
                        Icons.AddRange(iconsList);
                    }

                    RaiseIconsChanged();
                }).Task.DoNotWait();
            }
            else if (groupsList.Count > 0)
            {
                DispatcherHelper.RunAsync(() =>
                {
                    Icons.Clear();
                    // Groups are ordered by platform order, then by subcategory name.
                    Groups = new ObservableRangeCollection<GroupViewModel>(groupsList.OrderBy(x => x.Order)
                        .ThenBy(x => x.SubName));
                    RaiseIconsChanged();
                }).Task.DoNotWait();
            }
            else
            {
                DispatcherHelper.RunAsync(() =>
                {
                    Icons.Clear();
                    Groups.Clear();
                    RaiseIconsChanged();
                }).Task.DoNotWait();
            }

            // Queued after the update above on the same dispatcher, so it sees the new
            // collections.
            DispatcherHelper.RunAsync(() => ShowNothingFoundStub = !AllIcons.Any()).Task.DoNotWait();
        }

        private void ResetIcons()
        {
            DispatcherHelper.RunAsync(() =>
            {
                Icons.Clear();
                Groups.Clear();
                RaiseIconsChanged();
            });
        }

        /// <summary>
        /// Cancels pending image loads for the current icons at once. After 30 seconds, it clears
        /// the image data of those icons that are no longer in Icons. A newer call replaces
        /// _clearTask, and this one then returns without clearing. ArgumentException and
        /// NullReferenceException from this background work are swallowed.
        /// </summary>
        private async void TryClearIconsData()
        {
            try
            {
                var icons = Icons.ToArray();
                foreach (var icon in icons)
                    icon?.CancelIconLoad();
                var task = _clearTask = Task.Delay(30000);
                await task.ConfigureAwait(false);
                var currentIcons = Icons.ToArray();
                if (task != _clearTask) return;
                foreach (var icon in icons.Except(currentIcons)) icon?.ClearIconData();
            }
            catch (ArgumentException) { }
            catch (NullReferenceException) { }
        }

        private void UpdateIconsColor()
        {
            if (Icons == null) return;
            foreach (var icon in AllIcons)
                icon.UpdateColor();
        }

        /// <summary>
        /// Computes perceived brightness as (299 R + 587 G + 114 B) / 1000. If dark mode was on, it
        /// stays on while brightness is at least 30; otherwise it turns on only at 200 or more.
        /// Grey 91,91,91 gives 91, which keeps an existing dark mode but does not start one; white
        /// gives 255 and always enables it.
        /// </summary>
        private void UpdateIconBackgroundBrush(Color color)
        {
            var r = color.R;
            var g = color.G;
            var b = color.B;

            var y = (r * 299 + g * 587 + b * 114) / 1000;

            // if color is too bright - we need to change background brush
            const int level = 30;
            var enableDark = _settingsService.IsDarkModeWasEnabled ? y >= level : y >= 200;

            if (ThemeManager.DarkMode == enableDark)
                return;

            // The choice is saved so that the next call uses the matching threshold.
            ThemeManager.DarkMode = _settingsService.IsDarkModeWasEnabled = enableDark;
        }

        /// <summary>
        /// Recomputes the exportable and collection flags for the grouped and flat icons against
        /// the current exporter's type and size. The in-app purchase platform is left untouched,
        /// including the core platform value.
        /// </summary>
        private void ApplyLicenseConditions()
        {
           if(_selectedPlatform == PlatformType.InAppPurchase)
            {
                return;
            }
            foreach (var icon in AllIcons)
            {
                icon.IsExportable = _licenseService.IsIconExportable(icon.Icon, SelectedExporter.Type, SelectedExporter.Size);
                icon.IsCollectionMode = IsCollectionMode;
            }

            Icons8Core.CurrentPlatform = _selectedPlatform;

        }

        private void CategoryChanged(CategoryChangedMessage message) => DispatcherHelper.RunAsync(() => OnCategoryChanged(message));

        /// <summary>
        /// Runs on the dispatcher: it leaves collection mode, clears the collection and refreshes
        /// the licence flags, while the reload itself is done by the other CategoryChangedMessage
        /// handler.
        /// </summary>
        private void OnCategoryChanged(CategoryChangedMessage message)
        {
            _mode = Modes.Primary;
            _selectedCollection = null;
            Messenger.Default.Send(new PlatformSelectedMessage());
            ApplyLicenseConditions();
        }

        /// <summary>
        /// Clears the similar-icons state. A null collection returns to the full catalogue under
        /// the All platform; otherwise the chosen collection is shown.
        /// </summary>
        private void CollectionSelected(CollectionSelectedMessage message)
        {
            SimilarIconSource = null;
            SimilarIconAvaliable = false;
            if (message.Collection == null)
            {
                ShowCollectionIsEmptyStub = false;
                _mode = Modes.Primary;
                _selectedCollection = null;
                Messenger.Default.Send(new PlatformSelectedMessage());
                _selectedPlatform = PlatformType.All;
                Task.Run(() => LoadIcons());
            }
            else
            {
                OnIconsCollectionSetSelected(message);
            }
        }

        /// <summary>
        /// Collection icons get fresh view models, separate from FullIcons, and load under the All
        /// platform. An empty collection shows its stub and clears both lists instead.
        /// </summary>
        private void OnIconsCollectionSetSelected(CollectionSelectedMessage message)
        {
            _mode = Modes.Collection;
            _selectedCollection = message.Collection;
            _selectedPlatform = PlatformType.All;
            ShowCollectionIsEmptyStub = message.Collection.Icons.Count == 0;
            if(message.Collection.Icons.Count == 0)
            {
                TryClearIconsData();
                ResetIcons();
            }
            else
            {
                Task.Run(() => LoadIcons(
                    message.Collection.Icons.Select(x => new IconViewModel(this, x, true, false)),
                    reset: true ));
            }
            // Runs right away, so it applies to the list still on screen while the worker load
            // runs.
            ApplyLicenseConditions();
        }

        /// <summary>
        /// Holds one lower-cased search word plus padded copies, used to detect whole-word matches
        /// at the start, end or middle of a name.
        /// </summary>
        private class SearchWordContainer
        {
            public string Word { get; }

            public string WordWithSpaceBefore { get; }

            public string WordWithSpaceAfter { get; }

            public string WordWithTwoSpaces { get; }

            public SearchWordContainer(string word)
            {
                var wordLower = word.ToLower();
                Word = wordLower;
                WordWithSpaceAfter = wordLower + " ";
                WordWithSpaceBefore = " " + wordLower;
                WordWithTwoSpaces = " " + wordLower + " ";
            }
        }
    }
}
