// A stand-in for the GameAnalytics SDK: each design event is printed as a line to standard output; nothing is sent.
using System;

public static class GA
{
    public static readonly ApiGA API = new ApiGA();
    public static readonly Settings SettingsGA = new Settings();

    public class ApiGA
    {
        public readonly DesignGA Design = new DesignGA();
    }

    public class DesignGA
    {
        public void NewEvent(string eventName) => Console.WriteLine($"GA {eventName} [{SettingsGA.area}]");

        public void NewEvent(string eventName, float value) => Console.WriteLine($"GA {eventName} {value} [{SettingsGA.area}]");
    }

    public class Settings
    {
        internal string area = "";

        public void SetCustomArea(string area) => this.area = area;
    }
}
