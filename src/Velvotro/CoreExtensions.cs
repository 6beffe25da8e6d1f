/*
 * Small, independent extension helpers: boolean chaining, in-place array shuffling, per-item
 * loops, Unix-time conversion, null-tolerant string conversion and XML-to-string output. None
 * keeps state beyond UnixStartTimeUtc.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Velvotro
{
  public static class BoolExtensions
  {
    public static bool Not(this bool value)
    {
      return !value;
    }

    public static bool Invert(this bool value)
    {
      return !value;
    }

    public static bool And(this bool value1, bool value2)
    {
      return value1 && value2;
    }

    public static bool Or(this bool value1, bool value2)
    {
      return value1 || value2;
    }

    /// <summary>
    /// Runs the action only when value is true and returns value unchanged, so calls can be
    /// chained, as in ok.Then(a).Not().
    /// </summary>
    public static bool Then(this bool value, Action action)
    {
      if (value && action != null)
      {
        action();
      }
      return value;
    }
  }

  public static class CollectionExtensions
  {
    /// <summary>
    /// Shuffles in place by swapping each position, from the end backwards, with a random index at
    /// or before it, and returns the same array instance; empty and one-element arrays stay as they
    /// are.
    /// </summary>
    public static T[] Shuffle<T>(this T[] array)
    {
      var rand = new Random();
      for (int i = array.Length; i > 1; i--)
      {
        int j = rand.Next(0, i);
        var tmp = array[j];
        array[j] = array[i - 1];
        array[i - 1] = tmp;
      }
      return array;
    }

    public static void Foreach<T>(this IEnumerable<T> enumerable, Action<T> action)
    {
      foreach (var item in enumerable)
      {
        action(item);
      }
    }

    /// <summary>
    /// An exception from one item goes to exceptionLog, or is dropped when that is null, and the
    /// loop carries on with the next item; exceptions thrown by the enumerator itself are not
    /// caught.
    /// </summary>
    public static void ForeachSafe<T>(this IEnumerable<T> enumerable, Action<T> action, Action<Exception> exceptionLog = null)
    {
      foreach (var item in enumerable)
      {
        try
        {
          action(item);
        }
        catch (Exception ex)
        {
          exceptionLog?.Invoke(ex);
        }
      }
    }

  }

  public static class DateTimeExtensions
  {

    public static readonly DateTime UnixStartTimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Whole seconds widen to double and use the double overload; for example, 90 gives 1 minute 30
    /// seconds after UnixStartTimeUtc.
    /// </summary>
    public static DateTime FromUnixTime(this int value)
    {
      return ((double)value).FromUnixTime();
    }

    public static DateTime FromUnixTime(this long value)
    {
      return ((double)value).FromUnixTime();
    }

    public static DateTime FromUnixTime(this double value)
    {
      return UnixStartTimeUtc.AddSeconds(value);
    }

    /// <summary>
    /// Subtraction ignores DateTime.Kind, so the value must already be UTC to give seconds since
    /// the Unix epoch; fractions of a second are kept.
    /// </summary>
    public static double ToUnixTime(this DateTime value)
    {
      return (value - UnixStartTimeUtc).TotalSeconds;
    }
  }

  public static class StringExtensions
  {
    /// <summary>
    /// Concatenating with an empty string turns null into an empty string and anything else into
    /// its ToString() result.
    /// </summary>
    public static string AsString(this object obj)
    {
      return string.Empty + obj;
    }
  }

  public static class XmlDocumentExtensions
  {
    /// <summary>
    /// Writes the whole document, including any declaration node it holds, into a string writer; a
    /// null document gives an empty string.
    /// </summary>
    public static string GetString(this XmlDocument xmlDocument)
    {
      if (xmlDocument == null)
      {
        return string.Empty;
      }

      using (var writer = new StringWriter())
      {
        using (var xmlWriter = new XmlTextWriter(writer))
        {
          xmlDocument.WriteTo(xmlWriter);
          return writer.ToString();
        }
      }
    }
  }

}
