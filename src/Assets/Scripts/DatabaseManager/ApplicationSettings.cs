/*
 * Two app-wide switches. The page constructor copies them from the settings page's toggles; the
 * empty constructor leaves both false.
 */
using System;

[Serializable]
public class ApplicationSettings
{
    public bool enableGodowns;
    public bool ratePerItemIncludeTax;

    public ApplicationSettings() { }

    public ApplicationSettings(SettingsPage page)
    {
        enableGodowns = page.EnableGodownsToggle.isOn;
        ratePerItemIncludeTax = page.RatePerItemIncludeTax.isOn;
    }
}
