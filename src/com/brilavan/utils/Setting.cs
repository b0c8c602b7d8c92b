/*
 * Reads and writes string values in the app's default shared preferences, which are separate from
 * DroidSettingService's own preference file.
 */
using Android.Content;
using Android.Preferences;

namespace com.brilavan.utils
{
	public class Setting
	{
		public static void SetSetting(string name, string value)
		{
            var sharedPreferencesEditor = PreferenceManager.GetDefaultSharedPreferences(MyApplication.AppContext).Edit();

            // The old entry is removed before the new one is put in the same editor.
            sharedPreferencesEditor.Remove(name);
			sharedPreferencesEditor.PutString(name, value);
			sharedPreferencesEditor.Commit();
		}

		public static string GetSetting(string name)
		{
            // A missing key returns null, which NagMessageHelper treats as "never checked".
            return PreferenceManager.GetDefaultSharedPreferences(MyApplication.AppContext).GetString(name, null);
        }
	}
}
