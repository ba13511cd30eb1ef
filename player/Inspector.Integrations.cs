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
            // integrations: the Tally import page's date range, two date inputs each with its own calendar
            var tally = (TallyBillFetcher)Engine.FindOrCreate(typeof(TallyBillFetcher));
            tally.dateFrom = DateInput("DateFrom");
            tally.dateTo = DateInput("DateTo");
            // integrations: the chat assistant's socket, on the services
            ((ChatbotManager)Engine.FindOrCreate(typeof(ChatbotManager))).ServerUrl =
                System.Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT").Replace("http://", "ws://").TrimEnd('/') + "/chat";
            // integrations: what SettingsPage.Start reads before it sets SettingsPage.instance and loads the settings
            // (the imported bills take their terms and state from it)
            var settings = (SettingsPage)Engine.FindOrCreate(typeof(SettingsPage));
        }

        // integrations: a date input with its own calendar popup (on a GameObject of its own, as SelectDate hides it)
        static CalenderInput DateInput(string name)
        {
            var g = new GameObject(name);
            g.SetActive(false);
            var input = g.AddComponent<CalenderInput>();
            input.calender = new GameObject(name + "Calender").AddComponent<iCalender>();
            g.SetActive(true);
            return input;
        }
    }
}
