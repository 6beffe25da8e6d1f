using System.Linq;
using Velvotro.Interfaces;
using Velvotro.Tests.License;
using Velvotro.ViewModels;
using Xunit;

namespace Velvotro.Tests.Export
{
  /// <summary>
  /// Rules of the export chooser that run without WPF. The exporters themselves can't load under
  /// Mono: their methods take WPF's Color.
  /// </summary>
  public class ExportRulesTests
  {
    /// <summary>
    /// Job 8: a free licence gets sizes up to 100 px (the default sizes with a tenth more), a paid
    /// one every size.
    /// </summary>
    [Fact]
    public void A_free_licence_gets_the_sizes_up_to_100_px_and_a_paid_one_all()
    {
      LicenseServiceTests.RegisterServices();
      var panel = new ExportersViewModel(null);
      var slots = new[] { panel.Size0, panel.Size1, panel.Size2, panel.Size3, panel.Size4, panel.Size5, panel.Size6 };

      Assert.True(panel.IsOnlyFreeSizes);
      Assert.Equal(new[] { 25, 50, 100 }, slots.Where(s => s.IsAvaliable).Select(s => s.Size));
      Assert.True(new ExporterFormatSizeViewModel(panel, 105, isAvaliable: true).IsAvaliable);
      Assert.False(new ExporterFormatSizeViewModel(panel, 105, isAvaliable: false).IsAvaliable);

      panel.IsOnlyFreeSizes = false;
      Assert.All(slots, s => Assert.True(s.IsAvaliable));
    }

    /// <summary>Job 8: an Office size switches the icon to that size's own drawing.</summary>
    [Fact]
    public void An_office_size_switches_the_icon_to_its_drawing_for_that_size()
    {
      var icon = new Icon { Svg = "full", SvgR16 = "16", SvgR40 = "40" };

      icon.SwitchSize(2);
      Assert.Equal("40", icon.Svg);
      icon.SwitchSize(1);
      Assert.Equal(("40", 1), (icon.Svg, icon.SizeIndex));
      icon.SwitchSize(4);
      Assert.Equal(("40", 1), (icon.Svg, icon.SizeIndex));
    }
  }
}
