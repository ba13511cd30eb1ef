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
            if (settings.logoImageShow.Length == 0) settings.logoImageShow = new[] { new GameObject("LogoImage").AddComponent<UnityEngine.UI.RawImage>() };
            if (settings.placeOfSupplyData.Length == 0)
                settings.placeOfSupplyData = States.Split(',').Select(s => s.Split(':')).Select(p => new SettingsPage.PlaceOfSupplyData { StateName = p[1], code = p[0] }).ToArray();
        }

        // integrations: the states and union territories with their GST state codes
        const string States = "01:Jammu and Kashmir,02:Himachal Pradesh,03:Punjab,04:Chandigarh,05:Uttarakhand,06:Haryana,07:Delhi,08:Rajasthan," +
            "09:Uttar Pradesh,10:Bihar,11:Sikkim,12:Arunachal Pradesh,13:Nagaland,14:Manipur,15:Mizoram,16:Tripura,17:Meghalaya,18:Assam," +
            "19:West Bengal,20:Jharkhand,21:Odisha,22:Chhattisgarh,23:Madhya Pradesh,24:Gujarat,26:Dadra and Nagar Haveli and Daman and Diu," +
            "27:Maharashtra,29:Karnataka,30:Goa,31:Lakshadweep,32:Kerala,33:Tamil Nadu,34:Puducherry,35:Andaman and Nicobar Islands," +
            "36:Telangana,37:Andhra Pradesh,38:Ladakh,97:Other Territory";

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
