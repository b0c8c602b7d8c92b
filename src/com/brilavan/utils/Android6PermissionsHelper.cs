using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using com.brilavan.diggersmap;

namespace com.brilavan.utils
{
    /// <summary>
    /// Runtime permissions (Android 6 and later): asks the system for the permissions not granted
    /// yet and calls back with the answer, which the activity hands on through
    /// OnRequestPermissionsResult. After a refusal the message first says why they are needed.
    /// </summary>
    public static class Android6PermissionsHelper
    {
        private static readonly Dictionary<int, Action<bool>> callbacks = new Dictionary<int, Action<bool>>();

        public static void CheckPermissionAndRequestIfNotGranted(Activity activity, string[] permissions, PermissionRequestCode requestCode, string message, Action<bool> callback)
        {
            var missing = permissions.Where(p => ContextCompat.CheckSelfPermission(activity, p) != Permission.Granted).ToArray();
            if (missing.Length == 0)
            {
                callback(true);
                return;
            }

            callbacks[(int)requestCode] = callback;
            if (!missing.Any(p => ActivityCompat.ShouldShowRequestPermissionRationale(activity, p)))
            {
                ActivityCompat.RequestPermissions(activity, missing, (int)requestCode);
                return;
            }

            MessageBoxHelper.Show(activity, yes =>
            {
                if (yes)
                    ActivityCompat.RequestPermissions(activity, missing, (int)requestCode);
                else
                    OnRequestPermissionsResult((int)requestCode, missing, new Permission[0]);
            }, message, string.Empty, MessageBoxButton.YesNo);
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (!callbacks.TryGetValue(requestCode, out var callback)) return;
            callbacks.Remove(requestCode);
            callback(grantResults.Length > 0 && grantResults.All(r => r == Permission.Granted));
        }
    }
}
