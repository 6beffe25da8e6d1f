/*
 * Starts the stand-in server: mono Velvotro.StandInServer.exe [prefix] [data folder]. The prefix
 * defaults to http://127.0.0.1:8700/, the address the programs' App.config files point at, and the
 * data folder to the one beside the program.
 */
using System;
using System.IO;
using System.Threading;

namespace Velvotro.StandInServer
{
  public static class Program
  {
    public const string DefaultPrefix = "http://127.0.0.1:8700/";

    public static void Main(string[] args)
    {
      var prefix = args.Length > 0 ? args[0] : DefaultPrefix;
      var dataDirectory = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
      var server = new StandInServer(prefix, dataDirectory);
      server.Start();
      Console.WriteLine($"Stand-in server on {prefix}, data in {server.DataDirectory}");
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
