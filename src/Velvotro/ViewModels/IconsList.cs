/*
 * Keeps the icon grid's view model: it caches system and user icons as loader messages arrive,
 * picks, filters and ranks the icons to show for the chosen platform, category and search text,
 * and rebuilds the observable Icons list. Messenger handlers and property setters drive
 * everything, and the heavy work runs on thread-pool threads while changes to Icons are queued to
 * the UI dispatcher. A shared counter, _searchNumber, is raised each time a full reload starts, so
 * slower searches that were overtaken give up and report nothing. After every exporter, licence,
 * category or collection change, the licence checks decide whether icons are shown or a purchase
 * stub replaces them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using NLog;
using Velvotro.Interfaces;
using Velvotro.License;
using Velvotro.Data;
using Velvotro.Exporters;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight;
using System.ComponentModel;
using System.Threading;
using System.Runtime.CompilerServices;
using Velvotro.Messages;
using Velvotro.Core;

namespace Velvotro.ViewModels
{
	/// <summary>
	/// Registers for messenger notices in its constructor and reacts to them, so one instance stays
	/// wired for its whole life.
	/// </summary>
	public class IconsList : ViewModelBase
	{
		// kind of struct for sorting
		public struct IconWithRating
		{
			public int Rating { get; }
			public Icon Icon { get; }
			
			/// <summary>
			/// Pairs a summed search score with its icon so SearchByText can sort by score and then
			/// drop the score.
			/// </summary>
			public IconWithRating(int rating, Icon icon)
			{
				this.Rating = rating;
				this.Icon = icon;
			}
		}

		#region Fields
		/// <summary>
		/// Resolved once from the SimpleIoc container in the constructor, so these services must be
		/// registered before the first instance is created.
		/// </summary>
		private readonly ILicenseService _licenseService;
		private readonly IAnalyticsService _analyticsService;
		private readonly ISettingsService _settingsService;

		// Cached icon collections
		private readonly List<Icon> _icons = new List<Icon>();
		private readonly List<Icon> _userIcons = new List<Icon>();

		/// <summary>
		/// making concurrency
		/// </summary>
		private int _searchNumber = 0;

		/// <summary>
		/// Set from CategoryChangedMessage; PlatformType.My sends lookups to _userIcons, and
		/// Undefined turns off the platform filter.
		/// </summary>
		private PlatformType _selectedPlatform;
		private string _selectedCategory;

		/// <summary>
		/// Thumbnail edge length; IconsContainerSize adds a fixed 24 to it.
		/// </summary>
		private int _iconsSize = 24;

		/// <summary>
		/// Restored from settings in the constructor and saved again each time SelectedColor
		/// changes.
		/// </summary>
		private Color _selectedColor;
		/// <summary>
		/// Driven only by UpdateIconBackgroundBrush, which sets it from the weighted brightness of
		/// the chosen color.
		/// </summary>
		private bool _isSelectedIconColorTooLight;
		private bool _isDefaultBrushImageVisible = true;

		/// <summary>
		/// Primary shows catalogue results and Collection shows the icons of one chosen collection;
		/// ApplyLicenseConditions branches on it.
		/// </summary>
		private Modes _mode;

		/// <summary>
		/// Filled by OnIconsCollectionSetSelected and cleared by OnCategoryChanged.
		/// </summary>
		private Collection _selectedCollection;
		private string _searchFilter;

		/// <summary>
		/// Shown when a non-empty search yields no icons, together with a web search address for
		/// the same text.
		/// </summary>
		private bool _showNothingFoundStub;
		private Uri _nothingFoundSearchUrl;

		/// <summary>
		/// The icon whose look-alikes are listed; SimilarIconAvaliable is true while that list is
		/// shown and goes false on the next full load.
		/// </summary>
		private IconItem _similarIconSource;
		private bool _similarIconAvaliable;
		private IIconExporter _selectedExporter;
		private bool _showBuyLargePngStub;
		private bool _showBuyVectorStub;

		/// <summary>
		/// Platform, category and filter of the last LoadIcons run, compared on the next run; a
		/// null platform means no run has happened yet.
		/// </summary>
		private PlatformType? _previousPlatform;
		private string _previousCategory;
		private string _previousSearchFilter;

		public enum Modes
		{
			Primary,
			Collection
		}
		#endregion

		/// <summary>
		/// Restores the saved color, sets a default exporter and subscribes to the loader,
		/// category, licence, collection, export and size messages.
		/// </summary>
		public IconsList()
		{
			_licenseService = SimpleIoc.Default.GetInstance<ILicenseService>();
			_analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
			_settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();

			// Assigning null goes through the SearchFilter setter, which starts a fresh reload
			// with no text.
			ClearSearchTextCommand = new RelayCommand(() =>
			{
				SearchFilter = null;
			});

			// A missing saved color falls back to the default below, and an unparsable string
			// makes ConvertFromString throw, which ends in the same fallback in the catch.
			try
			{
				var lastChoosenColor = _settingsService.LastChoosenColor;
				var convertFromResult = string.IsNullOrEmpty(lastChoosenColor)
					? null
					: ColorConverter.ConvertFromString(lastChoosenColor);
				
				// Only a successfully restored color hides the default brush image and sets the
				// too-light flag; the fallback color leaves both untouched.
				if (convertFromResult != null)
				{
					_selectedColor = (Color)convertFromResult;
					IsDefaultBrushImageVisible = false;
					UpdateIconBackgroundBrush(_selectedColor);
				}
				else
				{
					_selectedColor = Color.FromRgb(0x5B, 0x5B, 0x5B);
				}
			}
			catch
			{
				_selectedColor = Color.FromRgb(0x5B, 0x5B, 0x5B);
			}

			// Starting exporter until the first ExportChangedMessage replaces it.
			_selectedExporter = new PngExporter(50, SizeUnits.PlatformDependent){ SizeIndex = 1 };
			this.Icons = new ObservableCollection<IconItem>();

			// A new load empties the cache on the UI thread; in the User platform the visible list
			// is kept, because user icons live in _userIcons and are not reloaded here.
			Messenger.Default.Register<ContentLoadingStartedMessage>(this, (msg) =>
			{
				DispatcherHelper.RunAsync(() =>
				{
					// clear cached icons
					lock (_icons)
					{
						_icons.Clear();
					}

					// Reset primary category icons
					if (_selectedPlatform != PlatformType.My)
					{
						// Cleared only for catalogue platforms, so the user's own icons stay on
						// screen during a system reload.
						Icons.Clear();
					}
				});
			});

			// Each batch is cached even when it is not shown, and when it is shown it is appended
			// to the current list (reset false) rather than replacing it.
			Messenger.Default.Register<SystemIconsLoadedMessage>(this, (msg) =>
			{
				AddIcons(msg.Icons);

				if (_selectedPlatform != PlatformType.My && msg.ShowIcons)
				{
					LoadIcons(msg.Icons, false);
				}
			});

			// User icons build up across messages; when the user view is open it is rebuilt in
			// full on the UI thread with each new batch.
			Messenger.Default.Register<UserIconsLoadedMessage>(this, (msg) =>
			{
				lock (_userIcons)
				{
					_userIcons.AddRange(msg.Icons);
				}

				if (_selectedPlatform == PlatformType.My)
				{
					DispatcherHelper.RunAsync(() =>
					{
						LoadIcons(true);
					});
				}
			});

			// Stores the new platform and category first, because LoadIcons reads them through the
			// fields and not from the message.
			Messenger.Default.Register<CategoryChangedMessage>(this, (msg) =>
			{
				_selectedPlatform = msg.SelectedPlatform;
				_selectedCategory = msg.SelectedCategory;

				LoadIcons();

				_analyticsService.ViewedProductCategory(_selectedPlatform, _selectedCategory);
			});

			// Success and failure both re-run the licence checks on the UI thread, so stubs and
			// export flags follow whatever state the licence service now reports.
			Messenger.Default.Register<LicenseAppliedMessage>(this, (msg) =>
			{
				DispatcherHelper.RunAsync(ApplyLicenseConditions);
			});

			Messenger.Default.Register<LicenseResponceProcessingFailedMessage>(this, (msg) =>
			{
				DispatcherHelper.RunAsync(ApplyLicenseConditions);
			});

			// CategoryChangedMessage also has a second handler here, which resets collection mode
			// and re-checks licences on the UI thread.
			Messenger.Default.Register<CollectionSelectedMessage>(this, CollectionSelected);
			Messenger.Default.Register<CategoryChangedMessage>(this, CategoryChanged);
			Messenger.Default.Register<ExportChangedMessage>(this, ExporterChanged);

			Messenger.Default.Register<NeedToSwitchOfficeSize>(this, OfficeSizeChanged);
		}

		#region Properties

		public bool IsCollectionMode
		{
			get { return _mode == Modes.Collection; }
		}

		public RelayCommand ClearSearchTextCommand { get; }

		/// <summary>
		/// Every assignment re-runs ApplyLicenseConditions, so choosing a paid format can at once
		/// empty the list and show a purchase stub.
		/// </summary>
		public IIconExporter SelectedExporter
		{
			get
			{
				return _selectedExporter;
			}
			set
			{
				_selectedExporter = value;
				RaisePropertyChanged(() => SelectedExporter);
				ApplyLicenseConditions();
			}
		}

		/// <summary>
		/// Ignores repeated values so the view gets no redundant change notices.
		/// </summary>
		public bool ShowNothingFoundStub
		{
			get
			{
				return _showNothingFoundStub;
			}
			set
			{
				if (_showNothingFoundStub == value)
				{
					return;
				}

				_showNothingFoundStub = value;
				RaisePropertyChanged(() => ShowNothingFoundStub);
			}
		}

		public Uri NothingFoundSearchUrl
		{
			get
			{
				return _nothingFoundSearchUrl;
			}
			set
			{
				_nothingFoundSearchUrl = value;
				RaisePropertyChanged(() => NothingFoundSearchUrl);
			}
		}

		public IconItem SimilarIconSource
		{
			get
			{
				return _similarIconSource;
			}
			set
			{
				_similarIconSource = value;
				RaisePropertyChanged(() => SimilarIconSource);
			}
		}

		public bool SimilarIconAvaliable
		{
			get
			{
				return _similarIconAvaliable;
			}
			set
			{
				_similarIconAvaliable = value;
				RaisePropertyChanged(() => SimilarIconAvaliable);
			}
		}

		/// <summary>
		/// Only a change from false to true records an analytics attempt at a paid feature, so
		/// repeated licence checks with the stub already up log nothing more.
		/// </summary>
		public bool ShowBuyLargePngStub
		{
			get
			{
				return _showBuyLargePngStub;
			}
			set
			{
				if (_showBuyLargePngStub == value)
				{
					return;
				}

				_showBuyLargePngStub = value;
				RaisePropertyChanged(() => ShowBuyLargePngStub);

				if (_showBuyLargePngStub)
				{
					_analyticsService.AttemptedToUsePaidFeature("View large PNG and ICO", "Large PNG images are for a fee. Buy large raster");
				}
			}
		}

		public bool ShowBuyVectorStub
		{
			get
			{
				return _showBuyVectorStub;
			}
			set
			{
				if (_showBuyVectorStub == value)
				{
					return;
				}

				_showBuyVectorStub = value;
				RaisePropertyChanged(() => ShowBuyVectorStub);

				if (_showBuyVectorStub)
				{
					_analyticsService.AttemptedToUsePaidFeature("View vectors", "SVG, PDF, EPS and XAML vectors are for a fee. Buy vectors");
				}
			}
		}

		public Collection SelectedCollection
		{
			get
			{
				return _selectedCollection;
			}
			set
			{
				_selectedCollection = value;
				RaisePropertyChanged(() => SelectedCollection);
			}
		}

		#endregion

		/// <summary>
		/// Office icons hold several size variants; the index is stored on the live exporter and
		/// the current items are rebuilt, letting LoadIcons call SwitchSize on each Office icon.
		/// </summary>
		private void OfficeSizeChanged(NeedToSwitchOfficeSize message)
		{
			SelectedExporter.SizeIndex = message.SizeIndex;

			// Takes the icons behind the displayed items and replaces the list with fresh items
			// built from them.
			LoadIcons(Icons.Select(i => i.GetIcon()).ToArray(), true);
		}

		/// <summary>
		/// Replaces the exporter, then checks again whether the new format and size may be shown.
		/// </summary>
		private void ExporterChanged(ExportChangedMessage message)
		{
			SetExporter(message);
			ApplyLicenseConditions();
		}

		/// <summary>
		/// Builds the exporter of the requested format from every size in the message, while the
		/// unit (abstract or pixel) comes only from the first size entry.
		/// </summary>
		private void SetExporter(ExportChangedMessage message)
		{
			var sizes = message.Sizes.Select(s => s.Size).ToArray();

			// Indexing the first entry means an empty size list throws here, before any exporter
			// is built.
			var firstExportSizes = sizes[0];
			var sizeUnits = message.Sizes[0].IsAbstract ? SizeUnits.PlatformDependent : SizeUnits.Pixels;

			// Each branch goes through the SelectedExporter setter, so the property notice and
			// licence check run for every format.
			switch (message.Format)
			{
				case FormatType.Png:
					SelectedExporter = BaseExporter.Create<PngExporter>(sizes, sizeUnits);
					break;

				case FormatType.Svg:
					SelectedExporter = BaseExporter.Create<SvgExporter>(sizes, sizeUnits);
					break;

				case FormatType.Pdf:
					SelectedExporter = BaseExporter.Create<PdfExporter>(sizes, sizeUnits);
					break;

				case FormatType.Eps:
					SelectedExporter = BaseExporter.Create<EpsExporter>(sizes, sizeUnits);
					break;

				case FormatType.Xaml:
					SelectedExporter = BaseExporter.Create<XamlExporter>(sizes, sizeUnits);
					break;

				case FormatType.Ico:
					SelectedExporter = BaseExporter.Create<IcoExporter>(sizes, sizeUnits);
					break;

				case FormatType.Favicon:
					SelectedExporter = BaseExporter.Create<FaviconExporter>(sizes, sizeUnits);
					break;

				// A format without a branch throws instead of keeping the old exporter.
				default:
					throw new ArgumentException("Unknown format of export: " + message.Format);
			}
		}

		/// <summary>
		/// Null batches are ignored; the lock matches the one in the ContentLoadingStarted handler
		/// that clears this cache.
		/// </summary>
		private void AddIcons(Icon[] icons)
		{
			if (icons == null) return;

			lock (_icons)
			{
				_icons.AddRange(icons);
			}
		}

		/// <summary>
		/// Computes the matches before setting the UI flags, then replaces the list with them.
		/// </summary>
		public void FindSimilarIcons(IconItem iconItem, Icon icon)
		{
			var iconsSource = GetSimilarIcons(icon);
			SimilarIconSource = iconItem; // UI
			SimilarIconAvaliable = true;

			LoadIcons(iconsSource);
		}

		/// <summary>
		/// Collects three kinds of matches in order: names containing the source name, names
		/// contained in the source name, and tags containing the source name. Duplicates are then
		/// merged by Id, keeping the first hit. Example: for source "arrow", an icon named "arrow
		/// up" matches the first rule and is listed there, even if a tag matches it again.
		/// </summary>
		private Icon[] GetSimilarIcons(Icon source)
		{
			// A null icon or an icon without a name has nothing to compare against, so the result
			// is empty.
			if (source?.Name == null)
				return new Icon[0];

			// A copy taken under the writers' lock, as a batch may be appended meanwhile.
			Icon[] cached;
			lock (_icons)
			{
				cached = _icons.ToArray();
			}

			var icons = new List<Icon>();
			icons.AddRange(cached.Where(i => i.Name.Contains(source.Name)));
			icons.AddRange(cached.Where(i => source.Name.Contains(i.Name)));
			icons.AddRange(cached.Where(i => i.Tags != null && i.Tags.Any(t => t.Contains(source.Name))));

			// GroupBy keeps groups in the order each Id first appears, so earlier rules decide
			// where an icon lands.
			return icons.GroupBy(i => i.Id).Select(g => g.First()).ToArray();
		}

		/// <returns>Empty if concurrency has occured. Othervise it even can be empty if nothing found.</returns>
		private Icon[] GetIcons(PlatformType platform, string category, string searchText, bool skipAliases = false)
		{
			// Snapshot of the reload counter; if a newer reload raises it while this one runs, the
			// checks below return an empty array.
			var oldSearchNumber = _searchNumber;

			// Copies the cache, under the lock its writers take, so that later filtering works on
			// a fixed array.
			Icon[] icons;
			lock (_icons)
			{
				icons = _icons.ToArray();
			}

			// User icons skip the platform, category and sort rules below and go through
			// GetUserIcons.
			if (platform == PlatformType.My)
			{
				return GetUserIcons(searchText);
			}

			// Undefined means every platform's icons are considered.
			if (platform != PlatformType.Undefined)
			{
				icons = icons.Where(x => x.Platform == platform).ToArray();
			}

			// Without search text the category alone sets both filter and order.
			if (string.IsNullOrWhiteSpace(searchText))
			{
				// Empty or "all" (any casing) lists every icon of the platform, most popular
				// first.
				if (string.IsNullOrEmpty(category) || string.Compare(category, "all", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return icons.OrderByDescending(x => x.Popularity).ToArray();
				}

				// "new" sorts by CreatedDate, newest first.
				if (string.Compare(category, "new", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return icons.OrderByDescending(x => x.CreatedDate).ToArray();
				}

				// "randomized" returns the icons in shuffled order, which can differ on every
				// call.
				if (string.Compare(category, "randomized", StringComparison.OrdinalIgnoreCase) == 0)
				{
					return icons.Shuffle().ToArray();
				}

				// Any other value is matched against the icon's Category ignoring case, most
				// popular first.
				return icons.Where(x => string.Compare(x.Category, category, StringComparison.OrdinalIgnoreCase) == 0).OrderByDescending(x => x.Popularity).ToArray();
			}
			else
			{
				if (!string.IsNullOrEmpty(category) &&
						string.IsNullOrWhiteSpace(searchText) && 
						string.Compare(category, "all", StringComparison.OrdinalIgnoreCase) != 0 &&
					string.Compare(category, "new", StringComparison.OrdinalIgnoreCase) != 0 &&
						string.Compare(category, "randomized", StringComparison.OrdinalIgnoreCase) != 0)
				{
					icons = icons.Where(x => string.Compare(x.Category, category, StringComparison.OrdinalIgnoreCase) == 0).ToArray();
				}
			}
			
			// Gives up before the costly text scoring if a newer reload has started.
			if (_searchNumber != oldSearchNumber)
				return new Icon[0]; // we should return empty array if concurrency

			// At this point searchText holds non-whitespace text, so it is not null.
			if (searchText.Length > 0 && _searchNumber == oldSearchNumber)
				icons = SearchByText(searchText, icons);

			if (_searchNumber != oldSearchNumber)
				return new Icon[0]; // we should return empty array if concurrency

			// Symbol aliases are tried only when plain text matching found nothing; the array is
			// empty then, so the union simply yields the alias results.
			if (icons.Length == 0)
			{
				icons = icons.Union(FindIconsByAlias(platform, category, searchText)).ToArray();
			}

			return icons;
		}

		/// <summary>
		/// Sums the per-word scores for each icon, keeps icons scoring above zero and sorts them by
		/// score, highest first. OrderByDescending is stable, so icons with equal scores keep their
		/// input order.
		/// </summary>
		private Icon[] SearchByText(string searchText, Icon[] icons)
		{
			// Words are split on spaces, empty ones dropped, after trimming and lowercasing, and
			// they are matched against the icons' lowercased names and tags.
			var searchWords = searchText.Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			// Checked once per icon, so a newer reload stops a long scan part-way and returns an
			// empty array.
			var oldSearchNumber = _searchNumber;
			var ratings = new List<IconWithRating>();

			foreach (var icon in icons)
			{
				if (_searchNumber != oldSearchNumber)
					return new Icon[0]; // we should return empty array if concurrency

				var rating = searchWords.Sum(word => GetIconSearchRating(icon, word));

				if (rating != 0)
					ratings.Add(new IconWithRating(rating, icon));
			}

			return ratings.OrderByDescending(i => i.Rating).Select(i => i.Icon).ToArray();
		}

		/// <summary>
		/// Maps a single punctuation mark or a few emoticons to descriptive words and runs a normal
		/// search with them. The recursion ends because no alias phrase is itself an alias.
		/// Example: "?" becomes a search for "question guess help" in the same platform and
		/// category.
		/// </summary>
		private Icon[] FindIconsByAlias(PlatformType platform, string category, string searchText)
		{
			// Matching is exact and case-sensitive on the whole search text, so "? " or "??" gets
			// no alias.
			if (searchText == "?") return GetIcons(platform, category, "question guess help", true);
			if (searchText == "!") return GetIcons(platform, category, "exclamation mark", true);
			if (searchText == "\"") return GetIcons(platform, category, "quotation mark", true);
			if (searchText == "#") return GetIcons(platform, category, "number sign", true);
			if (searchText == "$") return GetIcons(platform, category, "dollar sign", true);
			if (searchText == "%") return GetIcons(platform, category, "percent piece part fraction", true);
			if (searchText == "&") return GetIcons(platform, category, "ampersand and", true);
			if (searchText == "'") return GetIcons(platform, category, "apostrophe", true);
			if (searchText == "(") return GetIcons(platform, category, "left parenthesis smile", true);
			if (searchText == ")") return GetIcons(platform, category, "right parenthesis smile", true);
			if (searchText == "*") return GetIcons(platform, category, "asterisk", true);
			if (searchText == "+") return GetIcons(platform, category, "plus add increase", true);
			if (searchText == ",") return GetIcons(platform, category, "comma", true);
			if (searchText == "-") return GetIcons(platform, category, "minus subtract decrease", true);
			if (searchText == ".") return GetIcons(platform, category, "dot", true);
			if (searchText == "/") return GetIcons(platform, category, "slash", true);
			if (searchText == ":") return GetIcons(platform, category, "colon smile", true);
			if (searchText == ";") return GetIcons(platform, category, "semicolon", true);
			if (searchText == "<") return GetIcons(platform, category, "less than", true);
			if (searchText == "=") return GetIcons(platform, category, "equals sign", true);
			if (searchText == ">") return GetIcons(platform, category, "greater", true);
			if (searchText == "@") return GetIcons(platform, category, "email post gmail yahoo", true);
			if (searchText == "[") return GetIcons(platform, category, "bracket", true);
			if (searchText == "\\") return GetIcons(platform, category, "backslash", true);
			if (searchText == "]") return GetIcons(platform, category, "bracket", true);
			if (searchText == "^") return GetIcons(platform, category, "caret", true);
			if (searchText == "_") return GetIcons(platform, category, "underscore", true);
			
			// Each emoticon string is split into its variants, so ":)" and ":-)" share one
			// mapping.
			if (":) :-)".Split(' ').Contains(searchText)) return GetIcons(platform, category, "happy smile face", true);
			if (":D XD".Split(' ').Contains(searchText)) return GetIcons(platform, category, "smile LOL", true);
			if (":( :-(".Split(' ').Contains(searchText)) return GetIcons(platform, category, "smile", true);

			// Text with no alias adds nothing to the empty result.
			return new Icon[0];
		}

		/// <summary>
		/// Scores one word against an icon. The name tiers are exclusive: exact full name 10000,
		/// exact name word 5000, a name word starting with it 500 plus the name's popularity if
		/// listed, otherwise a name containing it 300. A score of 5000 or more skips tags. Below
		/// that, tags add 1000 for an exact tag, 50 for a prefix, or 30 for a substring. Example:
		/// "arrow" against "arrows" with tag "arrow" gives 500 + popularity + 1000.
		/// </summary>
		private int GetIconSearchRating(Icon icon, string searchWord)
		{
			var rating = 0;

			if (icon.LowerName == searchWord)
			{
				rating += 10000;
			}
			else if (icon.LowerNameWords.Any(x => x == searchWord))
			{
				rating += 5000;
			}
			else if (icon.LowerNameWords.Any(x => x.StartsWith(searchWord)))
			{
				// Only this prefix tier adds popularity, which separates several icons that all
				// begin with the typed word.
				rating += 500;

				// Linear search through up to 2000 cached names, run for each scored icon and
				// word.
				var nameWithPopularity = TopIconNamesByPopularity.FirstOrDefault(np => np.Name == icon.LowerName);

				if (nameWithPopularity != null)
				{
					rating += nameWithPopularity.Popularity;
				}
			}
			else if (icon.LowerName.Contains(searchWord))
			{
				rating += 300;
			}

			// An exact name or whole-word match already outranks any tag bonus, so tags are not
			// examined.
			if (rating >= 5000)
				return rating;

			// The null check is on Tags, while matching runs on LowerTags.
			if (icon.Tags != null)
			{
				if (icon.LowerTags.Any(x => x == searchWord))
				{
					rating += 1000;
				}
				else if (icon.LowerTags.Any(x => x.StartsWith(searchWord)))
				{
					rating += 50;
				}
				else if (icon.LowerTags.Any(x => x.Contains(searchWord)))
				{
					rating += 30;
				}
			}

			return rating;
		}

		#region Searching

		/// <summary>
		/// Setting the value goes through SetSearchFilter with reloading on, so each keystroke
		/// bound to it starts a background search.
		/// </summary>
		public string SearchFilter
		{
			get
			{
				return _searchFilter;
			}
			set
			{
				SetSearchFilter(value, true);
			}
		}

		/// <summary>
		/// Skipping equal values avoids a pointless reload; the nothing-found stub is hidden at
		/// once and set again only once the new results are in.
		/// </summary>
		private void SetSearchFilter(string value, bool reloadIcons)
		{
			if (_searchFilter == value)
			{
				return;
			}

			_searchFilter = value;

			RaisePropertyChanged(() => SearchFilter);
			ShowNothingFoundStub = false;

			// With reloadIcons false only the text and its notice change, and the list stays as it
			// is.
			if (!reloadIcons) { return; }

			SearchAsync();
		}

		/// <summary>
		/// Runs the search on a pool thread so scoring does not block the UI; results come back
		/// through the dispatcher in LoadIcons.
		/// </summary>
		private void SearchAsync()
		{
			ThreadPool.QueueUserWorkItem(o => Search());
		}

		/// <summary>
		/// A full reset reload raises _searchNumber, which makes any older search still running
		/// give up.
		/// </summary>
		private void Search()
		{
			LoadIcons(reset: true);
		}

		/// <summary>
		/// Lazily built and then kept for the object's lifetime, so it reflects the items that were
		/// in Icons at first use.
		/// </summary>
		private LowerNameWithPopularity[] _topIconNamesByPopularity;
		public LowerNameWithPopularity[] TopIconNamesByPopularity
		{
			get
			{
				if (_topIconNamesByPopularity != null)
				{
					return _topIconNamesByPopularity;
				}

				// Sorting by popularity before grouping makes each name's first icon its most
				// popular one; only the top 2000 distinct lowercased names are kept.
				return _topIconNamesByPopularity = Icons.ToArray()
					.Select(i => i.GetIcon())
					.OrderByDescending(i => i.Popularity)
					.GroupBy(i => i.LowerName)
					.Select(g => new LowerNameWithPopularity(g.First()))
					.Take(2000)
					.ToArray();
			}
		}

		/// <summary>
		/// Name and popularity pair used for the prefix-match bonus in GetIconSearchRating.
		/// </summary>
		public class LowerNameWithPopularity
		{
			public string Name { get; private set; }
			public int Popularity { get; private set; }

			public LowerNameWithPopularity(Icon icon)
			{
				this.Name = icon.LowerName;
				// Popularity is cast to int here, and that whole number is the bonus added to the
				// score.
				this.Popularity = (int)icon.Popularity;
			}
		}

		/// <summary>
		/// With no text returns the user's icons newest first; otherwise scores them with the
		/// catalogue rules and keeps those scoring above zero, highest first.
		/// </summary>
		private Icon[] GetUserIcons(string searchText)
		{
			IEnumerable<Icon> icons;
			lock (_userIcons)
			{
				icons = _userIcons.ToArray();
			}
			
			// Null, empty and whitespace-only text all count as no search.
			if (string.IsNullOrWhiteSpace(searchText))
				return icons.OrderByDescending(x => x.CreatedDate).ToArray();

			var searchWords = searchText.Trim().ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			icons = icons.Select(icon => new
			{
				Rating = searchWords.Sum(word => GetIconSearchRating(icon, word)),
				Icon = icon
			}).Where(icon => icon.Rating > 0).OrderByDescending(icon => icon.Rating).Select(icon => icon.Icon);

			return icons.ToArray();
		}

		#endregion

		#region Iconsize

		/// <summary>
		/// Also raises IconsContainerSize, because that value is derived from this one.
		/// </summary>
		public int IconsSize
		{
			get { return _iconsSize; }
			set
			{
				_iconsSize = value;
				RaisePropertyChanged(() => IconsSize);
				RaisePropertyChanged(() => IconsContainerSize);
			}
		}

		/// <summary>
		/// Example: the default size 24 gives a container of 48.
		/// </summary>
		public int IconsContainerSize
		{
			get { return IconsSize + 24; }
		}
		#endregion

		/// <summary>
		/// A new color recolors every visible item, updates the too-light flag, is logged, is saved
		/// as its string form for the constructor to parse on the next start, and is broadcast to
		/// other listeners.
		/// </summary>
		public Color SelectedColor
		{
			get
			{
				return _selectedColor;
			}
			set
			{
				// Picking the same color again skips all the side effects, including the settings
				// write.
				if (_selectedColor == value)
				{
					return;
				}

				_selectedColor = value;
				RaisePropertyChanged(() => SelectedColor);
				RaisePropertyChanged(() => SelectedBrush);
				IsDefaultBrushImageVisible = false;
				UpdateIconsColor(_selectedColor);
				UpdateIconBackgroundBrush(_selectedColor);
				_analyticsService.Recolored(_selectedColor.ToString());
				_settingsService.LastChoosenColor = _selectedColor.ToString();
				_settingsService.Save();

				// Sent after the settings are saved, so listeners see a color that is already
				// stored.
				Messenger.Default.Send<ColorChangedMessage>(new ColorChangedMessage(value));
			}
		}

		/// <summary>
		/// The setter is private, so only UpdateIconBackgroundBrush changes it.
		/// </summary>
		public bool IsSelectedIconColorTooLight
		{
			get
			{
				return _isSelectedIconColorTooLight;
			}
			private set
			{
				_isSelectedIconColorTooLight = value;
				RaisePropertyChanged(() => IsSelectedIconColorTooLight);
			}
		}

		/// <summary>
		/// A new brush is built on every read, and SelectedColor raises a change for this property
		/// so bindings fetch it again.
		/// </summary>
		public Brush SelectedBrush
		{
			get { return new SolidColorBrush(SelectedColor); }
		}

		public bool IsDefaultBrushImageVisible
		{
			get
			{
				return _isDefaultBrushImageVisible;
			}
			set
			{
				if (_isDefaultBrushImageVisible == value)
				{
					return;
				}

				_isDefaultBrushImageVisible = value;
				RaisePropertyChanged(() => IsDefaultBrushImageVisible);
			}
		}

		/// <summary>
		/// Only the UI thread changes this list, through the dispatcher, even when the work starts
		/// on a pool thread.
		/// </summary>
		public ObservableCollection<IconItem> Icons { get; }

		#region Methods

		/// <summary>
		/// Works out the icons for the current platform, category and filter and hands them on for
		/// display. A reset raises the reload counter first, and results are dropped if another
		/// reload raised it while GetIcons ran. The previous-state fields are updated even when
		/// results are dropped.
		/// </summary>
		private void LoadIcons(bool reset = true)
		{
			var oldSearchNumber = reset ? Interlocked.Increment(ref _searchNumber) : _searchNumber;
			
			// True only for a non-reset run whose platform, category and filter match the last
			// run; the list is then appended to instead of cleared.
			var appendToList = !reset && _previousPlatform.HasValue && _previousPlatform == _selectedPlatform && _previousCategory == _selectedCategory && _previousSearchFilter == _searchFilter;
			var iconsSource = GetIcons(_selectedPlatform, _selectedCategory, _searchFilter);
			// Any full load ends the similar-icons view, even before the results arrive.
			SimilarIconAvaliable = false;

			// A newer reload has already taken over if the counter moved, and its own results will
			// replace this list.
			if (oldSearchNumber == _searchNumber)
			{
				LoadIcons(iconsSource, !appendToList);
			}

			_previousPlatform = _selectedPlatform;
			_previousCategory = _selectedCategory;
			_previousSearchFilter = _searchFilter;
		}

		// reset в данном случае означает подгрузить иконки в конец списка или заменить список
		private void LoadIcons(Icon[] icons, bool reset = true)
		{
			// While a purchase stub is visible, the list stays empty and nothing is added.
			if (ShowBuyLargePngStub || ShowBuyVectorStub)
				return;
			
			// The clear is queued to the dispatcher ahead of the additions below, so it runs
			// first.
			if (reset)
			{
				DispatcherHelper.RunAsync(() => Icons.Clear());
			}

			// Read once so every item in the batch is checked against the same exporter and
			// colored with the same color, even if either changes midway.
			var selectedExporter = SelectedExporter;
			var selectedColor = SelectedColor;

			var iconItems = new List<IconItem>();

			// Items are built on the calling thread, which may be a pool thread, and only the
			// additions go to the UI thread.
			foreach (var icon in icons)
			{
				var isExportable = _licenseService.IsIconExportable(icon, selectedExporter.Type, selectedExporter.Size);

				// Office icons are switched to the exporter's size variant before their items are
				// built.
				if (icon.Platform == PlatformType.Office)
				{
					icon.SwitchSize(SelectedExporter.SizeIndex);
				}

				iconItems.Add(new IconItem(this, icon, isExportable, selectedColor)
				{
					IsCollectionMode = IsCollectionMode
				});
			}

			// Adds the whole batch in one dispatched action, then decides about the nothing-found
			// stub from the count after adding.
			DispatcherHelper.RunAsync(() =>
			{
				foreach (var iconItem in iconItems)
				{
					Icons.Add(iconItem);
				}

				// The stub is set only for real text searches; plain category browsing never shows
				// it.
				if (!string.IsNullOrWhiteSpace(SearchFilter))
				{
					ShowNothingFoundStub = Icons.Count == 0;

					if (ShowNothingFoundStub)
						NothingFoundSearchUrl = new Uri("https://iconstore.example/web-app/for/all/" + Uri.EscapeDataString(SearchFilter));
				}
			});

			// Reports the search for analytics after a delay, so a quick run of keystrokes is
			// logged only once.
			if (!string.IsNullOrWhiteSpace(SearchFilter))
			{
				SearchAnalyticsTimer(SearchFilter, iconItems.Count);
			}
		}

		private void SearchAnalyticsTimer(string searchFilter, int resultsCount)
		{
			// Passes the current reload counter as the work item's state, so the checker can tell
			// whether a newer search followed.
			ThreadPool.QueueUserWorkItem(s => SearchAnalyticsChecker(searchFilter, resultsCount, (int)s), _searchNumber);
		}

		/// <summary>
		/// Waits one second and drops the report if the counter has moved. Example: typing "ca"
		/// then "cat" within a second drops the "ca" report.
		/// </summary>
		private void SearchAnalyticsChecker(string searchFilter, int resultsCount, int searchNumber)
		{
			// Send info about search to analytics is user will not make new search for 1 seconds.
			Thread.Sleep(1000);

			if (_searchNumber != searchNumber) return;

			_analyticsService.Searched(searchFilter, resultsCount);
		}

		/// <summary>
		/// Recolors the items in place, without rebuilding the list.
		/// </summary>
		private void UpdateIconsColor(Color color)
		{
			if (Icons == null)
			{
				return;
			}

			foreach (var icon in Icons)
			{
				icon.Color = color;
			}
		}

		/// <summary>
		/// Computes a weighted brightness from 0 to 255 and marks the color too light at 212 or
		/// more. Example: (200, 220, 240) gives (59800 + 129140 + 27360) / 1000 = 216, so it is too
		/// light, while (91, 91, 91) gives 91.
		/// </summary>
		private void UpdateIconBackgroundBrush(Color color)
		{
			byte r = color.R;
			int g = color.G;
			int b = color.B;
			// Integer division drops the fraction before the threshold test.
			int brightness = (r * 299 + g * 587 + b * 114) / 1000;
			var oldState = IsSelectedIconColorTooLight;
			var newState = brightness >= 212;

			// Writes the flag only when it changes, so the view gets no redundant notice.
			if (oldState == newState)
			{
				return;
			}

			IsSelectedIconColorTooLight = newState;
		}

		#endregion

		#region Filtering

		// If we don't have less than restricted exports
		private void ApplyLicenseConditions()
		{
			// User icons are not gated by licence here, so stubs and flags stay as they are in
			// that view.
			if (_selectedPlatform == PlatformType.My)
				return;

			// ReSharper disable once ConvertIfStatementToSwitchStatement
			if (_mode == Modes.Collection)
			{
				// Collections always stay visible; only each item's exportable flag is refreshed.
				ApplyLicenseConditionsForCollections();
			}
			else
			{
				// When the export type and size are not licensed and the category is not free, the
				// list is emptied and a purchase stub matching the format family is shown.
				// Otherwise any stub is removed and the icons are reloaded or updated.
				var exporter = SelectedExporter;

				// A free category lets every format through, whatever the licence allows.
				if (!_licenseService.CanUseExportType(exporter.Type, exporter.Size) && !Icons8Core.IsFreeCategory(_selectedCategory))
				{
					Icons.Clear();
					ShowNothingFoundStub = false;

					// Raster formats show the large-PNG stub and vector formats show the vector
					// stub; Favicon shows neither, which leaves an empty list with no prompt.
					switch (exporter.Type)
					{
						case FormatType.Png:
						case FormatType.Ico:
							ShowBuyVectorStub = false;
							ShowBuyLargePngStub = true;
							break;

						case FormatType.Svg:
						case FormatType.Pdf:
						case FormatType.Eps:
						case FormatType.Xaml:
							ShowBuyLargePngStub = false;
							ShowBuyVectorStub = true;
							break;

						case FormatType.Favicon:
							break;
					}
				}
				else
				{
					// Noted before the stubs are cleared: a cleared stub means the list was
					// emptied, so it must be filled again, not just updated.
					var cleared = ShowBuyLargePngStub || ShowBuyVectorStub;

					ShowBuyLargePngStub = ShowBuyVectorStub = false;

					// LoadIcons returns early while a stub is up, so the stubs are turned off on
					// the line before this reload.
					if (cleared)
						LoadIcons(true);
					else
					{
						foreach (var icon in Icons)
						{
							icon.IsExportable = _licenseService.IsIconExportable(icon.GetIcon(), exporter.Type, exporter.Size);
							icon.IsCollectionMode = IsCollectionMode;
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears both stubs and re-checks each collection item against the current exporter.
		/// </summary>
		private void ApplyLicenseConditionsForCollections()
		{
			ShowBuyVectorStub = false;
			ShowBuyLargePngStub = false;

			foreach (var icon in Icons)
			{
				icon.IsExportable = _licenseService.IsIconExportable(icon.GetIcon(), _selectedExporter.Type, _selectedExporter.Size);
				icon.IsCollectionMode = IsCollectionMode;
			}
		}

		#endregion
		
		/// <summary>
		/// The messenger may call this on any thread, so the mode change is queued to the UI
		/// dispatcher.
		/// </summary>
		private void CategoryChanged(CategoryChangedMessage message)
		{
			DispatcherHelper.RunAsync(() => OnCategoryChanged(message));
		}

		/// <summary>
		/// Any category choice leaves collection mode and forgets the collection before the licence
		/// checks run.
		/// </summary>
		private void OnCategoryChanged(CategoryChangedMessage message)
		{
			_mode = Modes.Primary;
			_selectedCollection = null;

			ApplyLicenseConditions();
		}

		/// <summary>
		/// Queued to the UI thread, because the handler changes Icons directly.
		/// </summary>
		private void CollectionSelected(CollectionSelectedMessage message)
		{
			DispatcherHelper.RunAsync(() => OnIconsCollectionSetSelected(message));
		}

		/// <summary>
		/// Enters collection mode and shows the collection's icons in place of the current list,
		/// then applies the licence checks in collection mode.
		/// </summary>
		private void OnIconsCollectionSetSelected(CollectionSelectedMessage message)
		{
			_mode = Modes.Collection;
			_selectedCollection = message.Collection;

			// A null collection, null icon array or empty array gives an empty list and skips the
			// licence pass.
			if ((message.Collection == null) || (message.Collection.Icons == null) || (message.Collection.Icons.Length <= 0))
			{
				Icons.Clear();
				return;
			}

			// Replaces the list with the collection's icons, whatever the platform, category or
			// search filter.
			LoadIcons(message.Collection.Icons, reset: true);

			ApplyLicenseConditions();
		}

	}
}
