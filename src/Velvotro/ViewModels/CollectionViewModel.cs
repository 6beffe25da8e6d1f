/*
 * Backs one collection tile (CollectionView) and, with no collection, the blank entry that creates
 * one. It holds the wrapped Collection, its name, whether the collection was just created, whether
 * the tile's hint popup is open, and previews of the collection's first four icons, drawn from
 * their SVG and recoloured with the chosen colour unless multicoloured. An empty collection has
 * no Icon0. The tile's code-behind stores and syncs the collection.
 */
using System.Linq;
using System.Windows.Media;
using Velvotro.Common;
using Velvotro.Core;
using Velvotro.Interfaces;

namespace Velvotro.ViewModels
{
	public class CollectionViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		/// <summary>
		/// Previews for Icons[0] to Icons[3]; null where the collection has no such icon.
		/// </summary>
		private readonly DrawingImage[] _icons = new DrawingImage[4];
		private bool _showTooltip;

		public Collection Collection { get; protected set; }

		public ImageSource Icon0 => _icons[0];

		public ImageSource Icon1 => _icons[1];

		public ImageSource Icon2 => _icons[2];

		public ImageSource Icon3 => _icons[3];

		public string Name => Collection?.Name ?? "";

		/// <summary>
		/// Set for a collection created in this session; its tile opens in rename mode.
		/// </summary>
		public bool IsNew { get; set; }

		public bool ShowTooltip
		{
			get { return _showTooltip; }
			set
			{
				_showTooltip = value;
				RaisePropertyChanged(nameof(ShowTooltip));
			}
		}

		public CollectionViewModel()
		{
		}

		public CollectionViewModel(Collection collection)
		{
			Collection = collection;
		}

		public override string ToString()
		{
			return Collection.ToString();
		}

		public void SetName(string name)
		{
			Collection.Name = name;
			RaisePropertyChanged(nameof(Name));
		}

		public void SetIcons(Icon[] icons)
		{
			Collection.Icons = icons;
			ShowIcons();
		}

		/// <summary>
		/// Drops the icon with the same Id and draws the previews again.
		/// </summary>
		public void RemoveIcon(Icon icon)
		{
			SetIcons(Collection.Icons?.Where(i => i.Id != icon.Id).ToArray());
		}

		/// <summary>
		/// Recolours the single-colour previews in place; multicolour ones keep their colours.
		/// </summary>
		public void FillColor(Color color)
		{
			for (var i = 0; i < _icons.Length; i++)
			{
				if (_icons[i] != null && !Collection.Icons[i].IsMulticolor)
				{
					Icons8Core.Svg.FillColor(Icons8Core.Svg.GetDrawings(_icons[i]), color);
				}
			}
		}

		/// <summary>
		/// Draws the previews of the collection's current first four icons and raises their changes.
		/// </summary>
		public void ShowIcons()
		{
			for (var i = 0; i < _icons.Length; i++)
			{
				var icon = Collection.Icons?.Length > i ? Collection.Icons[i] : null;
				_icons[i] = icon == null ? null : SvgToDrawingProvider.GetDrawingImage(icon.GetAppID(), icon.Svg);
			}
			RaisePropertyChanged(() => Name);
			RaisePropertyChanged(() => Icon0);
			RaisePropertyChanged(() => Icon1);
			RaisePropertyChanged(() => Icon2);
			RaisePropertyChanged(() => Icon3);
		}
	}
}
