/*
 * Stand-in for the analytics server (AnalyticsIdentityUrl, AnalyticsTrackUrl). It keeps every
 * form the program posts there, with its headers, in memory, and answers 200. FailAnalytics makes
 * it answer 500 to the next posts of one event (null: the identity posts), as a server that is
 * down does, so the program's retries can be seen.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;

namespace Velvotro.StandInServer
{
  public sealed partial class StandInServer
  {
    public sealed class AnalyticsPost
    {
      public string Path;
      public NameValueCollection Headers;
      public NameValueCollection Form;
      public bool Failed;
    }

    private readonly List<AnalyticsPost> _analyticsPosts = new List<AnalyticsPost>();
    private readonly Dictionary<string, int> _analyticsFailures = new Dictionary<string, int>();

    /// <summary>Every analytics post received so far, the failed ones included.</summary>
    public AnalyticsPost[] AnalyticsPosts
    {
      get { lock (_analyticsPosts) return _analyticsPosts.ToArray(); }
    }

    /// <summary>The next <paramref name="times"/> posts of this event (null: identity) get a 500.</summary>
    public void FailAnalytics(string @event, int times)
    {
      lock (_analyticsPosts) _analyticsFailures[@event ?? ""] = times;
    }

    private bool HandleAnalytics(HttpListenerContext context)
    {
      var path = context.Request.Url.AbsolutePath;
      if (context.Request.HttpMethod != "POST" || (path != "/api/analytics/identify" && path != "/api/analytics/track"))
        return false;
      // Not System.Web's HttpUtility: under Mono it swaps the program's App.config for a web one.
      var post = new AnalyticsPost { Path = path, Headers = context.Request.Headers, Form = new NameValueCollection() };
      foreach (var field in ReadForm(ReadBody(context)).Where(f => f.Value != null))
        post.Form[field.Key] = field.Value;
      if (post.Form["event"] != null)
        Console.WriteLine($"  event {post.Form["event"]} {post.Form["properties"]}");
      lock (_analyticsPosts)
      {
        var @event = post.Form["event"] ?? "";
        post.Failed = _analyticsFailures.TryGetValue(@event, out var failures) && failures > 0;
        if (post.Failed)
          _analyticsFailures[@event] = failures - 1;
        _analyticsPosts.Add(post);
      }
      Respond(context, post.Failed ? 500 : 200, "application/json", "{}");
      return true;
    }
  }
}
