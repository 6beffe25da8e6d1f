/*
 * Stand-in for the account and licence server (ApiRegisterUrl, ApiLoginUrl, ApiInfoUrl). Register
 * creates an account from the posted email and password; sign-in checks the password and answers
 * with the account's hash and profile in the XML the licence service reads; the info address
 * answers the same for a known hash. A wrong password or an unknown hash gets the <error> answer.
 * As a licence server it always refuses: it never grants a paid licence (no <licenses>), so every
 * signed-in user is a free user. Accounts are kept in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Velvotro.StandInServer
{
  public sealed partial class StandInServer
  {
    private sealed class Account
    {
      public int Id;
      public string Email;
      public string Password;
      public string Hash;
    }

    private readonly List<Account> _accounts = new List<Account>();

    private bool HandleAccount(HttpListenerContext context)
    {
      var path = context.Request.Url.AbsolutePath;
      if (path != "/api/auth/register" && path != "/api/auth/login" && path != "/api/auth/info")
        return false;
      var form = path == "/api/auth/info" ? null : ReadForm(ReadBody(context));
      lock (_accounts)
      {
        if (path == "/api/auth/register")
        {
          if (string.IsNullOrEmpty(form["email"]) || string.IsNullOrEmpty(form["password"]) || _accounts.Any(a => a.Email == form["email"]))
          {
            Respond(context, 400, "text/xml", AccountError(400, "Email is empty or already registered"));
            return true;
          }
          _accounts.Add(new Account { Id = _accounts.Count + 1, Email = form["email"], Password = form["password"], Hash = Guid.NewGuid().ToString("N") });
          Respond(context, 200, "text/xml", new XElement("velvotro", new XElement("result", "ok")).ToString());
          return true;
        }
        var account = form == null
          ? _accounts.FirstOrDefault(a => a.Hash == context.Request.QueryString["hash"])
          : _accounts.FirstOrDefault(a => a.Email == form["email"] && a.Password == form["password"]);
        Respond(context, 200, "text/xml", account == null
          ? AccountError(401, form == null ? "Unknown hash" : "Wrong email or password")
          : new XElement("velvotro", new XElement("result",
              new XElement("login", account.Hash),
              new XElement("profile",
                new XElement("id", account.Id),
                new XElement("name", account.Email.Split('@')[0]),
                new XElement("email", account.Email)))).ToString());
        return true;
      }
    }

    private static string AccountError(int code, string text)
    {
      return new XElement("velvotro", new XElement("error", new XAttribute("code", code), text)).ToString();
    }

    private static Dictionary<string, string> ReadForm(string body)
    {
      var form = new Dictionary<string, string> { ["email"] = null, ["password"] = null };
      foreach (var pair in body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
        form[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair[1]);
      return form;
    }
  }
}
