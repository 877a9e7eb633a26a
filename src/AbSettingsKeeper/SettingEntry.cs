/*
 * Holds one setting: an optional numeric id, a key, an optional category, and a text value and/or
 * a date value. Equality and hashing depend on the key alone, and on the id only when both keys
 * are null. The managers rely on this to find the entry to replace or remove.
 */
using System;
using AbSettingsKeeper.Interfaces;

namespace AbSettingsKeeper
{
    public class SettingEntry : ISettingEntry
    {
        int? id = null;
        String key = null;
        String category = null;
        String value = null;
        DateTime? dateValue = null;

        public SettingEntry()
        {

        }

        public SettingEntry(String key, String category, String value, DateTime? dateValue)
        {
            this.key = key;
            this.category = category;
            this.value = value;
            this.dateValue = dateValue;
        }

        public SettingEntry(String key, String value)
        {
            this.key = key;
            this.value = value;
        }

        #region Interface ISettingsEntry implementation

        public int? Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public String Key
        {
            get { return this.key; }
            set { this.key = value; }
        }

        public String Category
        {
            get { return this.category; }
            set { this.category = value; }
        }

        public String Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public DateTime? DateValue
        {
            get { return this.dateValue; }
            set { this.dateValue = value; }
        }

        #endregion

        /// <summary>
        /// The text value wins over the date, and an entry with neither gives an empty string.
        /// </summary>
        public override string ToString()
        {
            if (this.value == null && !this.dateValue.HasValue)
                return "";
            if (this.value == null)
                return this.dateValue.ToString();
            return this.value;
        }

        /// <summary>
        /// Category, value and date are ignored, so ("A", "x") equals ("A", "y"). A
        /// non-SettingEntry argument fails the cast, and a null key on this side only hits a
        /// NullReferenceException; both are caught and give false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;
            try
            {
                SettingEntry that = (SettingEntry)obj;
                if (this.key == null && that.key == null)
                {
                    return (this.id == that.id);
                }
                return this.key.Equals(that.key);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Consistent with Equals for keyed entries. All entries with a null key hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.key == null)
                return 0;
            else
                return this.key.GetHashCode();
        }
    }
}
