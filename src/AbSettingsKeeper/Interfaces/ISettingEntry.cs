using System;

namespace AbSettingsKeeper.Interfaces
{
    public interface ISettingEntry
    {
        String Key { get; set; }

        String Value { get; set; }
    }
}
