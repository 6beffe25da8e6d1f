/*
 * Stand-in for the vendor's web servers, which can't be had here. It listens on this machine
 * (HttpListener, 127.0.0.1) and plays each of them from what the program sends and parses. A GET
 * for a path that names a file under the data folder is answered with that file, so the versions
 * list of the update check and the icon-database revisions are plain files a user can edit or add
 * to. The other parts of the server (account, collections, analytics) answer from what they were
 * sent and keep it in memory. As a licence server it always refuses: it never grants a paid
 * licence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Velvotro.StandInServer
{
  public sealed partial class StandInServer : IDisposable
  {
    private readonly HttpListener _listener = new HttpListener();
    private readonly List<Func<HttpListenerContext, bool>> _handlers = new List<Func<HttpListenerContext, bool>>();

    public string DataDirectory { get; }

    public StandInServer(string prefix, string dataDirectory)
    {
      DataDirectory = Path.GetFullPath(dataDirectory);
      _listener.Prefixes.Add(prefix);
      // Each part of the server is a method named Handle* in a file of its own; it answers a
      // request it knows and returns true, or returns false to leave it to the others.
      foreach (var method in GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).Where(m => m.Name.StartsWith("Handle")))
      {
        _handlers.Add((Func<HttpListenerContext, bool>)Delegate.CreateDelegate(typeof(Func<HttpListenerContext, bool>), this, method));
      }
      _handlers.Add(ServeDataFile);
    }

    public void Start()
    {
      _listener.Start();
      new Thread(Listen) { IsBackground = true }.Start();
    }

    private void Listen()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = _listener.GetContext();
        }
        catch (Exception)
        {
          return;
        }
        ThreadPool.QueueUserWorkItem(_ => Dispatch(context));
      }
    }

    private void Dispatch(HttpListenerContext context)
    {
      try
      {
        Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery}");
        foreach (var handler in _handlers)
        {
          if (handler(context))
            return;
        }
        Respond(context, 404, "text/plain", "not found");
      }
      catch (Exception exception)
      {
        Console.WriteLine(exception);
        Respond(context, 500, "text/plain", exception.Message);
      }
    }

    private bool ServeDataFile(HttpListenerContext context)
    {
      if (context.Request.HttpMethod != "GET")
        return false;
      var relativePath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
      var path = Path.GetFullPath(Path.Combine(DataDirectory, relativePath));
      if (!path.StartsWith(DataDirectory + Path.DirectorySeparatorChar) || !File.Exists(path))
        return false;
      Respond(context, 200, "application/octet-stream", File.ReadAllBytes(path));
      return true;
    }

    public static string ReadBody(HttpListenerContext context)
    {
      using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        return reader.ReadToEnd();
    }

    public static void Respond(HttpListenerContext context, int status, string contentType, string body)
    {
      Respond(context, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(body));
    }

    public static void Respond(HttpListenerContext context, int status, string contentType, byte[] body)
    {
      context.Response.StatusCode = status;
      context.Response.ContentType = contentType;
      context.Response.ContentLength64 = body.Length;
      context.Response.OutputStream.Write(body, 0, body.Length);
      context.Response.OutputStream.Close();
    }

    public void Dispose()
    {
      _listener.Close();
    }
  }
}
