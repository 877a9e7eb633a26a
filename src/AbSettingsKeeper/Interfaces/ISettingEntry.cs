/*
 * Defines one stored setting: an optional Id, a key, a value, a category and an optional date.
 */
using System;

namespace AbSettingsKeeper.Interfaces
{
    public interface ISettingEntry
    {
        int? Id { get; set; }
        String Key { get; set; }
        String Value { get; set; }
        String Category { get; set; }
        DateTime? DateValue { get; set; }
    }
}
