// Stand-in for the Android runtime around the app: the one UI thread and its queue, the activity
// stack, the device's data folder, the app's resources (found through its Resource class) and what
// the device shows besides the activity (dialogs, the HUD, log lines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace StandIn
{
    /// <summary>
    /// Init must run first, on the thread that will act as the UI thread: it records that thread,
    /// points HOME at the data folder, loads strings.xml and the manifest, and installs a
    /// SynchronizationContext whose Post feeds the same queue as Host.Post, so awaits resumed on
    /// other threads come back through RunUntilIdle. RunUntilIdle drains that queue on the calling
    /// thread and returns once nothing has been queued and the thread pool has had no pending or
    /// extra busy work for the quiet period. Activities, Dialogs and Top stand for the screen:
    /// StartActivity pushes an activity, and Finish pops it and resumes the one below.
    /// </summary>
    public static class Host
    {
        public static string DataDir;
        public static Assembly App;
        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
        public static readonly List<string> Log = new List<string>();
        public static string Hud;
        public static Android.Locations.Location LastKnownLocation;
        static readonly Queue<Action> queue = new Queue<Action>();
        static int uiThread, busyAtStart;
        static Dictionary<string, string> strings;
        static XElement manifest;

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
        }

        /// <summary>Makes the calling thread the UI thread of a device whose data lives in dataDir.</summary>
        public static void Init(Assembly app, string dataDir)
        {
            App = app;
            DataDir = Path.GetFullPath(dataDir);
            // The personal folder (HOME/Documents here) is where the app keeps its databases.
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            Environment.SetEnvironmentVariable("HOME", DataDir);
            uiThread = Environment.CurrentManagedThreadId;
            busyAtStart = BusyThreads;
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            strings = XDocument.Load(Path.Combine(ResourcesDir, "values", "strings.xml")).Root.Elements("string")
                .ToDictionary(e => (string)e.Attribute("name"), e => Unescape(e.Value));
            manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;
        }

        public static string ResourcesDir => Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string AssetsDir => Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string PackageName => (string)manifest.Attribute("package");
        public static string VersionName => (string)manifest.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));

        public static Activity Top => Activities.LastOrDefault();
        /// <summary>The dialogs of the top activity, the topmost last.</summary>
        public static IEnumerable<AlertDialog> ShownDialogs => Dialogs.Where(d => d.Owner == null || d.Owner == Top);

        public static void AddLog(string line)
        {
            lock (Log) Log.Add(line);
        }

        public static void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        public static void RunOnUiThread(Action action)
        {
            if (Environment.CurrentManagedThreadId == uiThread) action();
            else Post(action);
        }

        static int BusyThreads
        {
            get
            {
                ThreadPool.GetMaxThreads(out var max, out _);
                ThreadPool.GetAvailableThreads(out var available, out _);
                return max - available;
            }
        }

        /// <summary>Runs the UI queue until it stays empty and no thread-pool work is left.</summary>
        public static void RunUntilIdle(int quietMilliseconds = 300)
        {
            var quietSince = DateTime.UtcNow;
            while (true)
            {
                Action action = null;
                lock (queue)
                {
                    if (queue.Count > 0) action = queue.Dequeue();
                    else Monitor.Wait(queue, 20);
                }
                if (action != null)
                {
                    action();
                    quietSince = DateTime.UtcNow;
                    continue;
                }
                if (ThreadPool.PendingWorkItemCount > 0 || BusyThreads > busyAtStart) quietSince = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quietSince).TotalMilliseconds > quietMilliseconds) return;
            }
        }

        static Type ResourceClass(string type)
        {
            var designer = App.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
            var name = type == "attr" ? "Attribute" : char.ToUpper(type[0]) + type.Substring(1);
            return App.GetType(designer.FullName)?.GetNestedType(name);
        }

        /// <summary>The id of a resource by type and name, 0 when there is none.</summary>
        public static int ResourceId(string type, string name)
        {
            var field = ResourceClass(type)?.GetField(name);
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }

        public static string ResourceName(string type, int id)
        {
            if (type == "id" && id == Android.Resource.Id.Home) return "home";
            return ResourceClass(type)?.GetFields().FirstOrDefault(f => (int)f.GetRawConstantValue() == id)?.Name;
        }

        /// <summary>Resolves "@string/x" to its text and "@type/x" to an id; other values stay as they are.</summary>
        public static string Text(string value)
        {
            if (value != null && value.StartsWith("@string/")) return strings[value.Substring(8)];
            return value;
        }

        public static int Reference(string value) =>
            value == null ? 0 : ResourceId(value.Substring(1, value.IndexOf('/') - 1).TrimStart('+'), value.Substring(value.IndexOf('/') + 1));

        public static string GetString(int id)
        {
            var name = ResourceName("string", id);
            if (name == null || !strings.TryGetValue(name, out var value))
                throw new Android.Content.Res.Resources.NotFoundException("No string resource has the id 0x" + id.ToString("x"));
            return value;
        }

        public static XElement LoadXml(string type, int id)
        {
            var name = ResourceName(type, id) ?? throw new Android.Content.Res.Resources.NotFoundException("No " + type + " resource has the id 0x" + id.ToString("x"));
            return XDocument.Load(Path.Combine(ResourcesDir, type, name + ".xml")).Root;
        }

        static string Unescape(string s) =>
            s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\\\", "\\");

        // Activities: one on top of the other, as the system's back stack keeps them.
        public static void StartActivity(Intent intent, int requestCode)
        {
            // An intent with no component type is only logged and goes nowhere, unlike Android,
            // which resolves it to another app or throws ActivityNotFoundException.
            if (intent.ComponentType == null)
            {
                AddLog("intent " + intent.Action + " " + intent.Data);
                return;
            }
            var below = Top;
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            activity.Caller = requestCode >= 0 ? below : null;
            activity.RequestCode = requestCode;
            var label = intent.ComponentType.GetCustomAttribute<ActivityAttribute>()?.Label;
            activity.Title = Text(label) ?? below?.Title;
            if (below?.IsResumed == true) below.PerformPause();
            Activities.Add(activity);
            activity.PerformCreate(null);
            if (!activity.IsFinishing) activity.PerformResume();
        }

        public static void Finish(Activity activity)
        {
            var wasTop = activity == Top;
            if (activity.IsResumed) activity.PerformPause();
            Activities.Remove(activity);
            Dialogs.RemoveAll(d => d.Owner == activity);
            activity.PerformDestroy();
            // The caller always gets null as the result data here, unlike Android, which passes
            // the Intent given with the result.
            if (activity.Caller != null && Activities.Contains(activity.Caller))
                activity.Caller.PerformActivityResult(activity.RequestCode, activity.ResultCode, null);
            if (wasTop && Top != null && !Top.IsResumed) Top.PerformResume();
        }

        // Permissions: the answers are kept in the data folder, so a later start finds them.
        static string PermissionsFile => Path.Combine(DataDir, "permissions");

        public static bool IsGranted(string permission) => LastAnswer(permission) == "granted " + permission;

        public static bool IsRefused(string permission) => LastAnswer(permission) == "refused " + permission;

        static string LastAnswer(string permission) =>
            File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile).LastOrDefault(a => a.EndsWith(" " + permission)) : null;

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var dialog = new AlertDialog(activity)
            {
                Title = "Permission",
                Message = "Allow the app to use " + string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?",
            };
            EventHandler<DialogClickEventArgs> answer(bool allow) => (s, e) =>
            {
                File.AppendAllLines(PermissionsFile, permissions.Select(p => (allow ? "granted " : "refused ") + p));
                var results = permissions.Select(p => allow ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            };
            dialog.AddButton("Allow", answer(true));
            dialog.AddButton("Deny", answer(false));
            dialog.Show();
        }
    }
}
