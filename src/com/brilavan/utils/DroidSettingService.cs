/*
 * Typed settings storage over a private preferences file, with an optional encrypted path. Plain
 * values go to typed preference entries: bool, float, int, string and long directly, and DateTime
 * as whole seconds. Encrypted values are turned into strings and stored through
 * DroidKeyChainService. A long string is split into a head under the name and a tail under name
 * plus "_tail", and reads join the two parts again. Reads return default(T) when a value is
 * missing, cannot be converted or raises an error.
 */
using System;
using Android.Content;
using Android.Preferences;
using BrilaVan.Utils;


namespace com.brilavan.utils
{
    public class DroidSettingService
    {
        private const string SharedPreferencesName = "DiggersMap";
        /// <summary>
        /// This is the head length in characters, 245. A 300-character value is stored as a
        /// 245-character head plus a 55-character tail.
        /// </summary>
        private const int EncryptedValueMaxLength = 255 - 10;
        private const string TailKeySuffix = "_tail";

        public T GetSetting<T>(string name, bool isEncrypted)
        {
            try
            {
                if (isEncrypted)
                {
                    var kcs = new DroidKeyChainService();
                    var valueHead = kcs.GetString(name);
                    var valueTail = kcs.GetString(name + TailKeySuffix);
                    // Concatenating nulls yields an empty string, so a missing head and tail both
                    // read as "not set".
                    var total = valueHead + valueTail;
                    if (string.IsNullOrEmpty(total)) return default(T);

                    // For other types the string is converted, for example "True" to bool.
                    // Conversion errors other than InvalidCastException fall to the outer catch
                    // and also give default(T).
                    if (total is T) return (T) (object) total;
                    try
                    {
                        return (T) Convert.ChangeType(total, typeof(T));
                    }
                    catch (InvalidCastException)
                    {
                        return default(T);
                    }
                }

                var sharedPreferences =
                    MyApplication.AppContext.GetSharedPreferences(SharedPreferencesName, FileCreationMode.Private);
                // A missing key returns default(T) rather than the type's zero value read from
                // preferences.
                if (!sharedPreferences.Contains(name)) return default(T);

                Object value = null;
                var type = typeof(T);
                // For an unsupported T, value stays null. Casting that null to a value type
                // throws, which the catch turns into default(T). A reference type gets null.
                if (type == typeof(bool))
                    value = sharedPreferences.GetBoolean(name, false);
                else if (type == typeof(float))
                    value = sharedPreferences.GetFloat(name, 0);
                else if (type == typeof(int))
                    value = sharedPreferences.GetInt(name, 0);
                else if (type == typeof(string))
                    value = sharedPreferences.GetString(name, string.Empty);
                else if (type == typeof(long))
                    value = sharedPreferences.GetLong(name, 0);
                else if (type == typeof(DateTime))
                {
                    var secondsRaw = sharedPreferences.GetLong(name, 0);
                    // Stored seconds are counted from DateTime.MinValue, so 86400 reads back as
                    // MinValue plus one day.
                    value = DateTime.MinValue + TimeSpan.FromSeconds(secondsRaw);
                }
                return (T) value;
            }
            catch (Exception)
            {
            }
            return default(T);
        }

        public void SetSetting<T>(string name, object value, bool isEncrypted)
        {
            if (isEncrypted)
            {
                var kcs = new DroidKeyChainService();
                var valueStr = string.Empty;

                // Only DateTime, bool and string are kept on the encrypted path. Any other type is
                // stored as an empty string.
                if (value is DateTime || value is bool)
                    valueStr = value.ToString();
                else if (value is string)
                    valueStr = (string) value;

                var valueHead = valueStr.Substring(0, Math.Min(EncryptedValueMaxLength, valueStr.Length));
                kcs.SetString(name, valueHead);

                var valueTail = string.Empty;
                // When the value fits, any old tail is deleted. Otherwise a tail left by an
                // earlier longer value would be appended on the next read.
                if (valueStr.Length > EncryptedValueMaxLength)
                {
                    valueTail = valueStr.Substring(EncryptedValueMaxLength);
                    kcs.SetString(name + TailKeySuffix, valueTail);
                }
                else
                    kcs.RemoveKey(name + TailKeySuffix);
                return;
            }

            var editor = MyApplication.AppContext.GetSharedPreferences(SharedPreferencesName, FileCreationMode.Private)
                .Edit();

            var type = typeof(T);
            // Each cast unboxes value, so it must be exactly type T. An int passed with T as long
            // throws InvalidCastException, which is not caught here.
            if (type == typeof(bool))
                editor.PutBoolean(name, (bool) value);
            else if (type == typeof(float))
                editor.PutFloat(name, (float) value);
            else if (type == typeof(int))
                editor.PutInt(name, (int) value);
            else if (type == typeof(string))
                editor.PutString(name, (string) value);
            else if (type == typeof(long))
                editor.PutLong(name, (long) value);
            else if (type == typeof(DateTime))
            {
                // The cast to long drops fractions of a second, so stored times keep whole-second
                // precision.
                var secondsSinceZeroDateTime = (long) ((DateTime) value).Subtract(DateTime.MinValue).TotalSeconds;
                editor.PutLong(name, secondsSinceZeroDateTime);
            } 

            // Commit writes synchronously before returning.
            editor.Commit();
        }

        public void RemoveSetting(string name, bool isEncrypted)
        {
            if (isEncrypted)
            {
                var kcs = new DroidKeyChainService(); // может не быть значения. нет проблем!
                kcs.RemoveKey(name);
                // The tail is removed as well, since a long value was stored in two parts.
                kcs.RemoveKey(name + TailKeySuffix);
                return;
            }
            var editor = MyApplication.AppContext.GetSharedPreferences(SharedPreferencesName, FileCreationMode.Private)
                .Edit();
            editor.Remove(name);
            editor.Commit();
        }
    }
}
