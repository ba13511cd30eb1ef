// The Unity player's part: points the settings at this machine, starts (or finds) the services,
// and builds the scene the editor would have made: the app's managers, their fields filled by the
// engine stand-in's rules, and the inspector values the jobs need.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Player
{
    public static class Scene
    {
        public static readonly Assembly App = typeof(DatabaseManager).Assembly;
        public static ServicesServer Server { get; private set; }

        /// <summary>Settings for this machine: data folders under <paramref name="home"/>, and every web
        /// request sent to the services at <paramref name="servicesUrl"/> (started here when null).</summary>
        public static void Start(string home, string servicesUrl = null, string dataFile = null)
        {
            home = Path.GetFullPath(home);
            Default("UNITY_DATA_PATH", Path.Combine(home, "Data"));
            Default("UNITY_PERSISTENT_DATA_PATH", Path.Combine(home, "PersistentData"));
            Default("UNITY_TEMPORARY_CACHE_PATH", Path.Combine(home, "Temp"));
            Default("UNITY_STREAMING_ASSETS_PATH", Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
            Default("HSN_TABLE_FILE", Path.Combine(Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH"), "HSN.csv")); // the app's HSN table serves the GST lookup too
            if (servicesUrl == null)
            {
                Server = ServicesServer.Start(0, dataFile);
                servicesUrl = Server.BaseUrl;
            }
            Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", servicesUrl);
            Printing(new Uri(servicesUrl).Authority);
            LayOutUpdater();
            Engine.Init();
            Engine.OwnPart = Inspector.DateInput;
            SceneManager.sceneBuilder = Build;
        }

        [DllImport("libcups.so.2")] static extern void cupsSetServer(string server);

        // The printers: CUPS (which System.Drawing asks for the installed printers) is pointed at the services'
        // printer stand-in, and the app's install folder gets the stand-in for its SumatraPDF plug-in, which
        // "prints" a PDF by spooling it, with its job line, into the Printed folder beside it (stubs/SumatraPDF).
        static void Printing(string cupsServer)
        {
            Environment.SetEnvironmentVariable("CUPS_SERVER", cupsServer);
            try { cupsSetServer(cupsServer); } catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { }
            string dir = Path.Combine(Application.dataPath, "PrintingManager"), sumatra = Path.Combine(dir, "SumatraPDF.exe");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "SumatraPDF.exe"), sumatra, true);
            File.SetUnixFileMode(sumatra, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        // The install folder's updater launcher, Updater/LedgerFlo.exe under the data path (what
        // ApplicationManager.UpdateApplication starts): runs this player's updater scene.
        static void LayOutUpdater()
        {
            string dir = Path.Combine(Environment.GetEnvironmentVariable("UNITY_DATA_PATH"), "Updater"), exe = Path.Combine(dir, "LedgerFlo.exe");
            Directory.CreateDirectory(dir);
            File.WriteAllText(exe, "#!/bin/sh\nexec \"${DOTNET_HOST_PATH:-dotnet}\" \"" + typeof(Scene).Assembly.Location + "\" updater < /dev/null\n");
            File.SetUnixFileMode(exe, (UnixFileMode)0b111_101_101);
        }

        static void Default(string name, string value)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name))) Environment.SetEnvironmentVariable(name, value);
        }

        public static void Stop()
        {
            Engine.Clear();
            Server?.Dispose();
            Server = null;
        }

        /// <summary>Builds a scene: the main app (build index 0) or the self-updater ("Updater").</summary>
        public static void Build(UnityEngine.SceneManagement.Scene scene)
        {
            if (scene.name == "Updater")
            {
                Inspector.Updater(new GameObject("DownloadHandler").AddComponent<DownloadHandler>());
                return;
            }
            foreach (var type in Managers()) Engine.FindOrCreate(type);
            Inspector.Apply();
        }

        // Every MonoBehaviour of the build with a static instance/Instance of its own type.
        static Type[] Managers() => App.GetTypes()
            .Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType)
            .Where(t => t.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.FieldType == t
                     || t.GetField("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.FieldType == t
                     || t.GetProperty("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.PropertyType == t
                     || t.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.PropertyType == t)
            .OrderBy(t => t.Name).ToArray();
    }
}
