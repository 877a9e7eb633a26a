/*
 * Declares typed lookups by string key, one overload each for int, bool, float, double, string and
 * DateTime, each taking a fallback value of that same type.
 */
using System;

namespace AbSettingsKeeper.Interfaces
{
    public interface IValueReader
    {
        // Method to fetch a value
        int GetValue(string key, int defaultValue);
        Boolean GetValue(string key, Boolean defaultValue);
        float GetValue(string key, float defaultValue);
        double GetValue(string key, double defaultValue);
        string GetValue(string key, string defaultValue);
        DateTime GetValue(string key, DateTime defaultValue);
    }
}
