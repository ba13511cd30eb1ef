// The start: does the Unity player's part. Starts the services on loopback (or uses those at
// UNITY_WEB_REDIRECT), builds the scene, runs the frames and reads typed commands from standard
// input or from the files named on the command line. `updater` as the first argument starts the
// self-updater scene instead.
using System;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool updater = args.Length > 0 && args[0] == "updater";
            Scene.Start(Environment.GetEnvironmentVariable("LEDGER_HOME") ?? "PlayerHome",
                Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT"), Environment.GetEnvironmentVariable("SERVICES_DATA_FILE"));
            Console.WriteLine("Services at " + Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT"));
            if (updater) SceneManager.LoadScene("Updater"); else Scene.Build(SceneManager.GetActiveScene());
            Engine.Settle();
            var input = args.Length > (updater ? 1 : 0) ? new StringReader(string.Join("\n", Array.ConvertAll(args[(updater ? 1 : 0)..], File.ReadAllText))) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                var output = Commands.Run(line);
                if (output != null) Console.WriteLine(output);
            }
            Scene.Stop();
            return 0;
        }
    }
}
