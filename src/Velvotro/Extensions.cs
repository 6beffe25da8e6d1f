/*
 * Small extension helpers: an object-to-string conversion, an in-place array shuffle, two loops
 * over a sequence, and conversions between DateTime and Unix seconds.
 */
using System;
using Velvotro.Common;

namespace Velvotro
{
    public static class StringExtensions
    {
        public static string AsString(this object obj)
        {
            // Concatenating with an empty string turns null into an empty string and anything else
            // into its ToString result.
            return string.Empty + obj;
        }
    }

    public static class CollectionExtensions
    {
        public static T[] Shuffle<T>(this T[] array)
        {
            var random = new Random();
            // Fisher-Yates shuffle, done in place on the same array. For length 3, one of indexes
            // 0 to 2 is swapped into slot 2, then one of 0 to 1 into slot 1. Empty and one-element
            // arrays come back unchanged.
            for (int n = array.Length; n > 1; n--)
            {
                int i = random.Next(0, n);
                T value = array[i];
                array[i] = array[n - 1];
                array[n - 1] = value;
            }
            return array;
        }

        /// <summary>
        /// The first exception thrown by the action stops the loop and reaches the caller.
        /// </summary>
        public static void Foreach<T>(this System.Collections.Generic.IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
            {
                action(item);
            }
        }

        public static void ForeachSafe<T>(this System.Collections.Generic.IEnumerable<T> enumerable, Action<T> action, Action<Exception> exceptionLog = null)
        {
            foreach (var item in enumerable)
            {
                // Only exceptions from the action are caught. The loop then moves on to the next
                // item, and with no logger the exception is dropped. Errors raised by the
                // enumeration itself still propagate.
                try
                {
                    action(item);
                }
                catch (Exception e)
                {
                    exceptionLog?.Invoke(e);
                }
            }
        }
    }

    public static class DateTimeExtensions
    {
        /// <summary>
        /// Int and long values are widened to double. AddSeconds throws if the result falls outside
        /// the range DateTime can hold.
        /// </summary>
        public static DateTime FromUnixTime(this int value)
        {
            return ((double) value).FromUnixTime();
        }

        public static DateTime FromUnixTime(this long value)
        {
            return ((double) value).FromUnixTime();
        }
        
        public static DateTime FromUnixTime(this double value)
        {
            // Counts seconds from UnixStartTimeUtc, so 86400 gives exactly one day later, with
            // Kind Utc.
            return UnixStartTimeUtc.AddSeconds(value);
        }

        public static double ToUnixTime(this DateTime value)
        {
            // DateTime subtraction ignores Kind, so a local time is measured as if it were UTC.
            // Fractions of a second are kept.
            return (value - UnixStartTimeUtc).TotalSeconds;
        }

        public static readonly DateTime UnixStartTimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
