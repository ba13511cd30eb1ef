// The inspector values the jobs need, in their plainest form (what the editor's scene would hold),
// one file an area.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    static partial class Inspector
    {
        public static void Apply()
        {
            Shell();
            Integrations();
            Inventory();
            Billing();
            Dues();
            Accounting();
            Gst();
            HR();
        }

        // Every date input that a field names is its own, on a GameObject of its own under the field's owner, with a
        // calendar of its own that holds the date it shows: a closed pop-up with the twelve months.
        public static Component DateInput(System.Type type, string name, GameObject owner)
        {
            if (type != typeof(CalenderInput) && type != typeof(iCalender)) return null;
            var part = new GameObject(name);
            part.transform.SetParent(owner.transform);
            part.SetActive(type == typeof(CalenderInput));
            var component = part.AddComponent(type);
            if (component is iCalender calendar) calendar.monthSelect.AddOptions(new List<string>(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.MonthNames[..12]));
            return component;
        }
    }
}
