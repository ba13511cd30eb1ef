// The inspector values of area H (integrations), in their plainest form.
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    static partial class Inspector
    {
        static void Integrations()
        {
            // integrations: the chat assistant's socket, on the services
            ((ChatbotManager)Engine.FindOrCreate(typeof(ChatbotManager))).ServerUrl =
                System.Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT").Replace("http://", "ws://").TrimEnd('/') + "/chat";
            // integrations: what SettingsPage.Start reads before it sets SettingsPage.instance and loads the settings
            // (the imported bills take their terms and state from it)
            var settings = (SettingsPage)Engine.FindOrCreate(typeof(SettingsPage));
        }
    }
}
