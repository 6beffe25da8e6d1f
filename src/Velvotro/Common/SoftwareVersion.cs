/*
 * Parses version strings of dot-separated integers, with an optional date, and compares them level
 * by level. A response is split into lines, each line into a date and a levels part, and each part
 * is parsed. Parse failures are logged and become null, or become MinLevels for the levels part
 * alone, instead of being thrown.
 */
using System;
using System.Globalization;
using System.Linq;
using Velvotro.Core;
using Velvotro.Core.Enums;

namespace Velvotro.Common
{
    public class SoftwareVersion
    {
        /// <summary>
        /// One shared array of four zeros, returned by ParseLevels for empty or unparsable input,
        /// so every such version holds the same instance.
        /// </summary>
        public static int[] MinLevels { get; } = new int[4];

        public int[] Levels { get; private set; }

        public DateTime Date { get; private set; }

        public static SoftwareVersion[] ParseArray(string responseStr)
        {
            var parts = responseStr.Split('\n');

            // An empty response splits into one empty part and gives an empty array. Lines that do
            // not parse are dropped by the null filter.
            if (parts.Length == 0 || (parts.Length == 1 && parts[0].Length == 0)) return new SoftwareVersion[0];

            return parts.Select(ParseInfo).Where(l => l != null).ToArray();
        }

        public static SoftwareVersion Parse(string levelsStr, string dateStr = null)
        {
            try
            {
                var result = new SoftwareVersion
                {
                    Levels = ParseLevels(levelsStr)
                };

                // Without a date string, Date keeps its default value. A date that fails to parse
                // sends the whole call to the catch, which logs and returns null.
                if (!string.IsNullOrEmpty(dateStr)) result.Date = DateTime.Parse(dateStr, CultureInfo.InvariantCulture);

                return result;
            }
            catch (Exception e)
            {
                Icons8Core.Log.Error(e, "Failure to parse software version from [" + levelsStr + "], [" + dateStr + "]");
                return null;
            }
        }

        /// <summary>
        /// The line is split on spaces, with the date first and the levels second; anything after
        /// the second part is ignored, and a line with no space gives null.
        /// </summary>
        public static SoftwareVersion ParseInfo(string softwareVersionStr)
        {
            var parts = softwareVersionStr.Split(' ');

            if (parts.Length < 2) return null;

            return Parse(parts[1], parts[0]);
        }

        public static int[] ParseLevels(string levelsStr)
        {
            if (string.IsNullOrEmpty(levelsStr)) return MinLevels;

            var levels = levelsStr.Split('.');
            try
            {
                // Any part that is not an integer, including an empty one from "1..2", makes the
                // whole string fall back to MinLevels.
                return levels.Select(p => int.Parse(p)).ToArray();
            }
            catch (Exception e)
            {
                Icons8Core.Log.Error(e, "Failure to parse levels array [" + levelsStr + "]");
                return MinLevels;
            }
        }

        /// <summary>
        /// Compares only the first min(both lengths, maxLevel) levels and returns true at the first
        /// level that is lower. For 1.2.3 against 1.3.0, level 0 is equal and 2 &lt; 3 at level 1
        /// gives true. For 1.2 against 1.2.5 only two levels are compared, so the result is false.
        /// </summary>
        public bool IsLessThan(SoftwareVersion softwareVersion, int maxLevel = 5)
        {
            for (var i = 0; i < Levels.Length && i < softwareVersion.Levels.Length && i < maxLevel; ++i)
            {
                if (Levels[i] > softwareVersion.Levels[i]) return false;
                if (Levels[i] != softwareVersion.Levels[i]) return Levels[i] < softwareVersion.Levels[i];
            }

            return false;
        }

        public override string ToString()
        {
            // Joins the levels back with dots, so { 1, 2, 3 } gives "1.2.3".
            return Levels.Select(x => x.ToString()).Aggregate((x, y) => x + "." + y);
        }
    }
}
