// Stand-in for Android's application framework as the app calls it: Application, Activity,
// contexts and intents, resources, shared preferences, dialogs, permissions, connectivity and
// location. Activities and dialogs are driven through StandIn.Host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Java.Lang
{
    public class Object { }

    public class SecurityException : System.Exception
    {
        public SecurityException(string message) : base(message) { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}

namespace Android.Content.PM
{
    public enum Permission { Denied, Granted }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = Host.VersionName };
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : System.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public string GetString(int id) => Host.GetString(id);

        public int GetIdentifier(string name, string defType, string defPackage) => Host.ResourceId(defType, name);
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Host.AssetsDir, fileName));
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";

        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public virtual string PackageName => Host.PackageName;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public object GetSystemService(string name) => name switch
        {
            LocationService => new Android.Locations.LocationManager(),
            ConnectivityService => new Android.Net.ConnectivityManager(),
            _ => null,
        };

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual void StartActivity(Intent intent) => Host.StartActivity(intent, -1);
    }

    public class ContextWrapper : Context { }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(Context context, Type type) { ComponentType = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Type ComponentType { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }

        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) ? (int)v : defaultValue;
    }

    public class DialogClickEventArgs : EventArgs { }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    /// <summary>Preferences kept as an XML file under the data folder's shared_prefs, as Android keeps them.</summary>
    class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string file;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string file)
        {
            this.file = file;
            if (!File.Exists(file)) return;
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                var name = (string)e.Attribute("name");
                values[name] = e.Name.LocalName switch
                {
                    "boolean" => (bool)e.Attribute("value"),
                    "int" => (int)e.Attribute("value"),
                    "long" => (long)e.Attribute("value"),
                    "float" => (object)(float)e.Attribute("value"),
                    _ => e.Value,
                };
            }
        }

        public static SharedPreferences Open(string name)
        {
            var file = Path.Combine(Host.DataDir, "shared_prefs", name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(file, out var prefs)) open[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        T Get<T>(string key, T defValue)
        {
            lock (values) return values.TryGetValue(key, out var v) ? (T)v : defValue;
        }

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<(string key, object value)> changes = new List<(string, object)>();

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value) { changes.Add((key, value)); return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var (key, value) in changes)
                    {
                        if (value == null) prefs.values.Remove(key);
                        else prefs.values[key] = value;
                    }
                    var root = new XElement("map", prefs.values.Select(kv => kv.Value switch
                    {
                        string s => new XElement("string", new XAttribute("name", kv.Key), s),
                        bool b => new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b)),
                        _ => new XElement(kv.Value is int ? "int" : kv.Value is long ? "long" : "float",
                            new XAttribute("name", kv.Key), new XAttribute("value", kv.Value)),
                    }));
                    Directory.CreateDirectory(Path.GetDirectoryName(prefs.file));
                    root.Save(prefs.file);
                }
                return true;
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }
}

namespace Android.App
{
    public enum Result { Canceled, Ok }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public static Context Context { get; set; }
        public Context ApplicationContext => this;
        public virtual void OnCreate() { }
    }

    public class Activity : ContextWrapper
    {
        View content;

        public Intent Intent { get; set; }
        public string Title { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public bool IsResumed { get; private set; }
        public View ContentView => content;
        internal Activity Caller;
        internal int RequestCode;
        internal Result ResultCode = Result.Canceled;

        public LayoutInflater LayoutInflater => new LayoutInflater(this, null);

        public void SetContentView(int layoutResId) => content = LayoutInflater.Inflate(layoutResId, null);
        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);
        public void RunOnUiThread(Action action) => Host.RunOnUiThread(action);
        public void SetProgress(int progress) { }
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(intent, requestCode);
        public void SetResult(Result resultCode) => ResultCode = resultCode;

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Host.Finish(this);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformResume() { IsResumed = true; OnResume(); }
        internal void PerformPause() { IsResumed = false; OnPause(); }
        internal void PerformDestroy() { IsDestroyed = true; OnDestroy(); }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal readonly List<(string text, EventHandler<DialogClickEventArgs> handler)> Buttons =
            new List<(string, EventHandler<DialogClickEventArgs>)>();

        public AlertDialog(Context context) { Owner = context as Activity; }

        internal Activity Owner { get; }
        public string Title { get; set; }
        public string Message { get; set; }
        public bool Cancelable { get; set; } = true;
        public IEnumerable<string> ButtonTexts => Buttons.Select(b => b.text);

        internal void AddButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons.Add((text, handler));

        public void Show() => Host.Dialogs.Add(this);
        public void Dismiss() => Host.Dialogs.Remove(this);

        /// <summary>Presses the button with that text: the dialog closes, then its handler runs.</summary>
        public bool Press(string text)
        {
            var button = Buttons.FirstOrDefault(b => b.text == text);
            if (button.text == null) return false;
            Dismiss();
            button.handler?.Invoke(this, new DialogClickEventArgs());
            return true;
        }

        public class Builder
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.AddButton(text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.AddButton(text, handler); return this; }
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Host.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            Host.RequestPermissions(activity, permissions, requestCode);

        /// <summary>True once the user has refused the permission.</summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) =>
            Host.IsRefused(permission);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>The machine's network: null when no interface but loopback is up.</summary>
        public NetworkInfo ActiveNetworkInfo =>
            System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                ? new NetworkInfo { IsConnected = true } : null;
    }
}

namespace Android.Locations
{
    public class Criteria : Java.Lang.Object { }

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>The device's GPS: on once the device has been told a position (the device's "gps" command).</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Host.LastKnownLocation != null;

        public string GetBestProvider(Criteria criteria, bool enabledOnly) =>
            enabledOnly && !IsProviderEnabled(GpsProvider) ? null : GpsProvider;

        public Location GetLastKnownLocation(string provider)
        {
            if (!Host.IsGranted(Manifest.Permission.AccessFineLocation) && !Host.IsGranted(Manifest.Permission.AccessCoarseLocation))
                throw new Java.Lang.SecurityException("No location permission granted, so the " + provider + " position cannot be read.");
            return provider == GpsProvider ? Host.LastKnownLocation : null;
        }
    }
}
