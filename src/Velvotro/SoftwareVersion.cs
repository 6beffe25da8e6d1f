/*
 * Parses newline-separated "levels date" rows into dotted numeric levels plus an invariant-culture
 * date, and compares versions level by level. Rows that fail to split or parse become null and are
 * dropped, so one bad row does not discard the list.
 */
using System;
using System.Linq;
using System.Globalization;
using Velvotro.Core;


namespace Velvotro
{
	public class SoftwareVersion
	{
		public int[] Levels { get; private set; }
		public DateTime Date { get; private set; }

		public static int[] MinLevels { get; } = new int[4];


		public static SoftwareVersion[] ParseArray(string responseStr)
		{
			// string example: "1.2.3.456 05.08.2015 14:02\n2.3.4.567 07.08.2015 14:16";
			var rows = responseStr.Split('\n');

			if (rows.Length == 0 || (rows.Length == 1 && rows[0].Length == 0))
				return new SoftwareVersion[0];

			return rows
				.Select(ParseInfo)
				.Where(l => l != null)
				.ToArray();
		}


		public static SoftwareVersion Parse(string levelsStr, string dateStr = null)
		{
			try
			{
				var softwareVersion = new SoftwareVersion
				{
					Levels = ParseLevels(levelsStr)
				};

				if (!string.IsNullOrEmpty(dateStr))
				{
					softwareVersion.Date = DateTime.Parse(dateStr, CultureInfo.InvariantCulture);
				}

				return softwareVersion;
			}
			catch (Exception exception)
			{
				Icons8Core.Log.Error(exception, string.Format("Failure to parse software version from [{0}], [{1}]", levelsStr, dateStr));
				return null;
			}
		}


		public static SoftwareVersion ParseInfo(string softwareVersionStr)
		{
			var parts = softwareVersionStr.Split(' ');

			if (parts.Length < 2)
				return null;

			return Parse(parts[0], string.Join(" ", parts.Skip(1)));
		}


		public static int[] ParseLevels(string levelsStr)
		{
			// Empty or non-numeric input yields MinLevels, four zeros, which is lower than any
			// version with a positive level.
			if (string.IsNullOrEmpty(levelsStr))
				return MinLevels;

			var levelsStrArray = levelsStr.Split('.');

			try
			{
				return levelsStrArray
					.Select(p => int.Parse(p))
					.ToArray();
			}
			catch (Exception exception)
			{
				Icons8Core.Log.Error(exception, string.Format("Failure to parse levels array [{0}]", levelsStr));
				return MinLevels;
			}
		}


		/// <summary>
		/// Walks levels from the left up to the shorter length or maxLevel, and the first differing
		/// level decides. An equal prefix returns false, so 1.2 is not less than 1.2.5.
		/// </summary>
		public bool IsLessThan(SoftwareVersion softwareVersion, int maxLevel = 5)
		{
			for (int l = 0; l < Levels.Length && l < softwareVersion.Levels.Length && l < maxLevel; l++)
			{
				if (Levels[l] > softwareVersion.Levels[l])
					return false;

				if (Levels[l] != softwareVersion.Levels[l] && Levels[l] < softwareVersion.Levels[l])
					return true;
			}

			return false;
		}
	}
}
