/*
 * Checks how SoftwareVersion parses the version-list text, one "levels date time" row per line,
 * and how it compares versions level by level up to a depth limit.
 */
using Xunit;

namespace Velvotro.Tests.UpdateCheck
{
  public class SoftwareVersionTests
  {
    [Fact]
    public void ParseArray_keeps_the_rows_that_parse_and_drops_the_others()
    {
      // The rows "no-date" and "1.0 not-a-date" fail to parse and are dropped, which leaves two
      // versions.
      var versions = SoftwareVersion.ParseArray("1.2.3.456 05.08.2015 14:02\nno-date\n2.3.4.567 07.08.2015 14:16\n1.0 not-a-date");

      Assert.Equal(2, versions.Length);
      Assert.Equal(new[] { 1, 2, 3, 456 }, versions[0].Levels);
      // The date reads as month.day.year, so "05.08.2015" is 8 May 2015.
      Assert.Equal(new System.DateTime(2015, 5, 8, 14, 2, 0), versions[0].Date);
      Assert.Empty(SoftwareVersion.ParseArray(""));
    }

    [Theory]
    [InlineData("5.7.1.8", "5.7.2.0", true)]
    [InlineData("5.7.1.8", "5.7.1.8", false)]
    [InlineData("5.7.1.8", "5.6.9.9", false)]
    [InlineData("5.7.1.8", "6.0", true)]
    [InlineData("1.2", "1.2.5", false)]
    [InlineData("5.7.1.8", "x.1", false)]
    public void IsLessThan_compares_level_by_level(string current, string other, bool expected)
    {
      Assert.Equal(expected, SoftwareVersion.Parse(current).IsLessThan(SoftwareVersion.Parse(other), 5));
    }

    [Fact]
    public void IsLessThan_looks_no_deeper_than_the_level_limit()
    {
      // With a limit of 3, only 5.7.1 is compared, so the difference at the fourth level is
      // ignored.
      Assert.False(SoftwareVersion.Parse("5.7.1.8").IsLessThan(SoftwareVersion.Parse("5.7.1.9"), 3));
    }
  }
}
