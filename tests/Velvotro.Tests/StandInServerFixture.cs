using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The tests share the stand-in's port and the settings files of one home, so they run one class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velvotro.Tests
{
  /// <summary>
  /// Starts the stand-in server once on the address the programs' App.config files name, with a
  /// data folder of its own, and runs the console programs as a user does (Mono, with
  /// MONO_IOMAP=all, the registry stand-in and a home folder of the test's).
  /// </summary>
  public sealed class StandInServerFixture : IDisposable
  {
    public static string Repo { get; } = FindRepo();

    public StandInServer.StandInServer Server { get; }

    public StandInServerFixture()
    {
      var data = Path.Combine(Path.GetTempPath(), "velvotro-data-" + Guid.NewGuid().ToString("N"));
      CopyDirectory(Path.Combine(Repo, "stubs", "Velvotro.StandInServer", "data"), data);
      Server = new StandInServer.StandInServer(StandInServer.Program.DefaultPrefix, data);
      Server.Start();
    }

    public string DataFile(string relativePath) => Path.Combine(Server.DataDirectory, relativePath);

    public static string NewHome() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "velvotro-home-" + Guid.NewGuid().ToString("N"))).FullName;

    public static string SettingsFile(string home, string name) => Path.Combine(home, "AppData", "Roaming", "Velvotro", "Data", name + ".json");

    /// <summary>Runs a console program under Mono and returns what it wrote.</summary>
    public static string RunProgram(string exe, string home, params string[] args)
    {
      var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        WorkingDirectory = Path.GetDirectoryName(exe)
      };
      start.EnvironmentVariables["HOME"] = home;
      start.EnvironmentVariables["MONO_IOMAP"] = "all";
      start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Repo, "stubs", "registry");
      using (var process = Process.Start(start))
      {
        var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        Assert.True(process.WaitForExit(120000), "the program did not end");
        return output;
      }
    }

    public static string ProgramPath(string project, string exe)
    {
      var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
      return Path.Combine(Repo, "projects", project, "bin", configuration, "net48", exe);
    }

    private static string FindRepo()
    {
      var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
      while (!File.Exists(Path.Combine(directory.FullName, "Velvotro.sln")))
        directory = directory.Parent;
      return directory.FullName;
    }

    private static void CopyDirectory(string from, string to)
    {
      foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
      {
        var target = Path.Combine(to, file.Substring(from.Length + 1));
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(file, target);
      }
    }

    public void Dispose()
    {
      Server.Dispose();
    }
  }

  [CollectionDefinition("StandInServer")]
  public sealed class StandInServerCollection : ICollectionFixture<StandInServerFixture>
  {
  }
}
