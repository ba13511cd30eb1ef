/*
 * Runs the player's scene in-process for one test, its data under a fresh temporary home, and
 * drives it with the text commands a user types. The constructor sets the path variables, hooks
 * the log, then starts, builds and settles the scene. Dispose undoes these steps in reverse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The app as the player starts it: its own services on a free loopback port, a fresh home folder,
// the scene built; commands given as a user types them.
public sealed class App : IDisposable
{
    readonly string home = Path.Combine(Path.GetTempPath(), "ledger-test-" + Guid.NewGuid().ToString("N"));
    public readonly List<string> Log = new List<string>();

    public App()
    {
        // Environment variables are process-wide, which is why test parallelization is turned off
        // for the assembly.
        foreach (var (name, dir) in new[] { ("UNITY_DATA_PATH", "Data"), ("UNITY_PERSISTENT_DATA_PATH", "PersistentData"), ("UNITY_TEMPORARY_CACHE_PATH", "Temp") })
            Environment.SetEnvironmentVariable(name, Path.Combine(home, dir));
        // Subscribed before Start so that log lines written during startup also reach Log.
        Engine.Logged += OnLog;
        Player.Scene.Start(home);
        Player.Scene.Build(SceneManager.GetActiveScene());
        Engine.Settle();
    }

    void OnLog(UnityEngine.LogType type, string message) => Log.Add(message);

    /// <summary>
    /// Commands whose output is null are dropped, and the rest are joined with newlines.
    /// </summary>
    public string Run(params string[] lines) => string.Join("\n", lines.Select(Player.Commands.Run).Where(o => o != null));
    public string Show(string path) => Player.Commands.Run("show " + path);
    public JToken Db(string path) => Player.Scene.Server.Get(path);
    public string PersistentData => Path.Combine(home, "PersistentData");

    public void SignedInWithBusiness(string business = "Sharma Traders")
    {
        Run("set FirebaseAuthentication.Email owner@sharma.in", "set FirebaseAuthentication.Password secret1", "call FirebaseAuthentication.SignUp",
            "set BusinessManager.BusinessName " + business, "call BusinessManager.AddBusinessButton", "call BusinessesButton.SetUserId");
    }

    public void Dispose()
    {
        Engine.Logged -= OnLog;
        Player.Scene.Stop();
        // An IOException during deletion is ignored, so Dispose does not throw.
        try { Directory.Delete(home, true); } catch (IOException) { }
    }
}
