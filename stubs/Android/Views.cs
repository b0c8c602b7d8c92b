// Stand-in for Android's views, widgets, menus and web view, AndroidX's AppCompat, DrawerLayout and
// fragments, and Material's NavigationView, as the app calls them. Layouts and menus are built
// from the app's src/Resources XML files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using StandIn;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object { }
    public class Paint : Java.Lang.Object { }
}

namespace Android.Views
{
    public enum ViewStates { Visible, Gone }
    public enum LayerType { Software }

    [Flags]
    public enum GravityFlags { Start = 8388611 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { }

        public int Id { get; set; }
        public ViewStates Visibility { get; set; } = ViewStates.Visible;
        public event EventHandler Click;

        public virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id) => Id == id ? this : Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        /// <summary>
        /// Does nothing here; Android switches the view's rendering layer.
        /// </summary>
        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint) { }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public override IEnumerable<View> Children => children;
        public void AddView(View child) => children.Add(child);
        public void RemoveView(View child) => children.Remove(child);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly Dictionary<string, Func<Context, View>> views = new Dictionary<string, Func<Context, View>>
        {
            ["LinearLayout"] = c => new LinearLayout(c),
            ["FrameLayout"] = c => new FrameLayout(c),
            ["TextView"] = c => new TextView(c),
            ["EditText"] = c => new EditText(c),
            ["Button"] = c => new Button(c),
            ["ListView"] = c => new ListView(c),
            ["WebView"] = c => new Android.Webkit.WebView(c),
            ["DrawerLayout"] = c => new AndroidX.DrawerLayout.Widget.DrawerLayout(c),
            ["NavigationView"] = c => new Google.Android.Material.Navigation.NavigationView(c),
            ["Toolbar"] = c => new AndroidX.AppCompat.Widget.Toolbar(c),
        };
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace app = "http://schemas.android.com/apk/res-auto";
        readonly Context context;
        readonly Fragment owner;

        internal LayoutInflater(Context context, Fragment owner)
        {
            this.context = context;
            this.owner = owner;
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>
        /// An unknown tag throws KeyNotFoundException, where Android's inflater throws
        /// InflateException.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(Host.LoadXml("layout", resource));
            if (root != null && attachToRoot) root.AddView(view);
            return view;
        }

        View Create(XElement e)
        {
            var tag = e.Name.LocalName;
            View view;
            if (tag == "fragment")
            {
                var manager = owner?.ChildFragmentManager ?? ((FragmentActivity)context).SupportFragmentManager;
                view = manager.AddFromLayout((string)e.Attribute("class"), Host.Reference((string)e.Attribute(android + "id")));
            }
            else
            {
                view = views[tag.Substring(tag.LastIndexOf('.') + 1)](context);
            }
            // Only id, visibility, text, hint and a navigation view's menu are read from the XML;
            // layout sizes, margins and other attributes are dropped.
            view.Id = Host.Reference((string)e.Attribute(android + "id"));
            // Only "gone" is honoured; "invisible" leaves the view visible, unlike Android.
            if ((string)e.Attribute(android + "visibility") == "gone") view.Visibility = ViewStates.Gone;
            if (view is TextView text)
            {
                text.Text = Host.Text((string)e.Attribute(android + "text")) ?? string.Empty;
                text.Hint = Host.Text((string)e.Attribute(android + "hint"));
            }
            if (view is Google.Android.Material.Navigation.NavigationView navigation)
                new MenuInflater().Inflate(Host.Reference((string)e.Attribute(app + "menu")), navigation.Menu);
            foreach (var child in e.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        int IconId { get; }
        IMenuItem SetIcon(int iconRes);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        IEnumerable<IMenuItem> Items { get; }
    }

    public class Menu : IMenu
    {
        internal readonly List<IMenuItem> items = new List<IMenuItem>();

        public IEnumerable<IMenuItem> Items => items;
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);

        public class Item : IMenuItem
        {
            public int ItemId { get; set; }
            public string Title { get; set; }
            public int IconId { get; set; }
            public IMenuItem SetIcon(int iconRes) { IconId = iconRes; return this; }
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        /// <summary>Adds every item of the menu resource, groups and submenus included, to the menu.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            // Items nested in a submenu land in the same flat list as their parent item; Android
            // puts them in a SubMenu under that item.
            foreach (var e in Host.LoadXml("menu", menuRes).Descendants("item"))
            {
                ((Menu)menu).items.Add(new Menu.Item
                {
                    ItemId = Host.Reference((string)e.Attribute(android + "id")),
                    Title = Host.Text((string)e.Attribute(android + "title")),
                    IconId = Host.Reference((string)e.Attribute(android + "icon")),
                });
            }
        }
    }
}

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = string.Empty;
        public string Hint { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        string GetRowText(int position);
    }

    public class ArrayAdapter<T> : Java.Lang.Object, IListAdapter
    {
        readonly IList<T> objects;

        /// <summary>
        /// The context and row layout id are ignored; a row's text is the item's ToString, with no
        /// view inflated.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.objects = objects; }

        public int Count => objects.Count;
        public string GetRowText(int position) => objects[position]?.ToString();
    }

    public class AdapterView
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter { get; set; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(int position)
        {
            if (Adapter == null || position < 0 || position >= Adapter.Count) return false;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(position));
            return true;
        }
    }
}

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }

    /// <summary>Loads file:///android_asset/ pages from the app's assets and shows their text; the
    /// clients hear of the start, the progress and the end on the UI queue, as on a device.</summary>
    public class WebView : View
    {
        const string AssetPrefix = "file:///android_asset/";
        WebViewClient client;
        WebChromeClient chromeClient;

        public WebView(Context context) : base(context) { }

        public string Text { get; private set; } = string.Empty;

        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void SetWebChromeClient(WebChromeClient client) => chromeClient = client;

        /// <summary>
        /// Only asset URLs give content; any other URL gives empty text with no network load.
        /// Progress is reported only as 10 and then 100. The page is not rendered; its text is kept
        /// with head, script and style blocks and all tags removed.
        /// </summary>
        public void LoadUrl(string url)
        {
            Host.Post(() => client?.OnPageStarted(this, url, null));
            Host.Post(() => chromeClient?.OnProgressChanged(this, 10));
            Host.Post(() =>
            {
                var html = url.StartsWith(AssetPrefix) ? File.ReadAllText(Path.Combine(Host.AssetsDir, url.Substring(AssetPrefix.Length))) : string.Empty;
                var body = Regex.Replace(html, "<(head|script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                Text = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(body, "<[^>]+>", " "), "\\s+", " ").Trim());
                chromeClient?.OnProgressChanged(this, 100);
            });
            Host.Post(() => client?.OnPageFinished(this, url));
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }

        public bool IsOpen { get; private set; }
        /// <summary>
        /// The gravity is ignored and a single open flag is set; Android opens the drawer at that
        /// edge and throws if there is none.
        /// </summary>
        public void OpenDrawer(int gravity) => IsOpen = true;
        public void CloseDrawers() => IsOpen = false;
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context) : base(context) { }

        public IMenu Menu { get; } = new Menu();
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public bool Select(IMenuItem item)
        {
            if (NavigationItemSelected == null) return false;
            NavigationItemSelected(this, new NavigationItemSelectedEventArgs(item));
            return true;
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem menuItem) { MenuItem = menuItem; }
            public IMenuItem MenuItem { get; }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class ActionBar : Java.Lang.Object
    {
        public int HomeAsUpIndicator { get; private set; }
        public void SetHomeAsUpIndicator(int resId) => HomeAsUpIndicator = resId;
        /// <summary>
        /// Does nothing here, so no up button is shown.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
    }

    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }
        /// <summary>
        /// The toolbar is ignored and each call makes a fresh ActionBar, so an indicator set before
        /// the call is lost.
        /// </summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this, null); }

        public FragmentManager SupportFragmentManager { get; }

        protected override void OnResume() { base.OnResume(); SupportFragmentManager.DispatchResume(); }
        protected override void OnPause() { SupportFragmentManager.DispatchPause(); base.OnPause(); }
        protected override void OnDestroy() { SupportFragmentManager.DispatchDestroy(); base.OnDestroy(); }

        /// <summary>The fragments that are shown, children after their parent.</summary>
        public IEnumerable<Fragment> ShownFragments => SupportFragmentManager.All();
    }

    public class Fragment : Java.Lang.Object
    {
        FragmentManager childFragmentManager;

        public FragmentActivity Activity { get; internal set; }
        public Android.Content.Res.Resources Resources => (Activity ?? throw new InvalidOperationException(GetType().Name + " has no activity: it was never shown or has been destroyed.")).Resources;
        public bool HasOptionsMenu { get; set; }
        public bool RetainInstance { get; set; }
        public bool IsResumed { get; private set; }
        public View View { get; internal set; }
        internal int ContainerId;
        public FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManager(Activity, this);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroy() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        internal void Create(FragmentActivity activity, ViewGroup container)
        {
            Activity = activity;
            OnCreate(null);
            // The saved state is always null, and only OnCreate and OnCreateView run here; there
            // is no attach, view-created or start step as on Android.
            View = OnCreateView(new LayoutInflater(activity, this), container, null);
        }

        internal void Resume() { IsResumed = true; OnResume(); childFragmentManager?.DispatchResume(); }
        internal void Pause() { childFragmentManager?.DispatchPause(); IsResumed = false; OnPause(); }
        internal void Destroy() { childFragmentManager?.DispatchDestroy(); OnDestroy(); Activity = null; }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(int containerId, Fragment fragment)> replacements = new List<(int, Fragment)>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            replacements.Add((containerViewId, fragment));
            return this;
        }

        /// <summary>Runs on the UI queue, after the code that committed it, as Android's commit does.</summary>
        public int CommitAllowingStateLoss()
        {
            Host.Post(() => replacements.ForEach(r => manager.Replace(r.containerId, r.fragment)));
            // Always returns 0; Android returns a negative number when the transaction was not
            // added to the back stack.
            return 0;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly Fragment parent;
        readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            this.activity = activity;
            this.parent = parent;
        }

        bool Resumed => parent?.IsResumed ?? activity.IsResumed;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => fragments.LastOrDefault(f => f.ContainerId == id);

        internal IEnumerable<Fragment> All() => fragments.SelectMany(f => new[] { f }.Concat(f.ChildFragmentManager.All()));

        internal View AddFromLayout(string className, int id)
        {
            var type = className == "com.google.android.gms.maps.SupportMapFragment"
                ? typeof(Android.Gms.Maps.SupportMapFragment)
                : Host.App.GetType(className, true);
            var fragment = (Fragment)Activator.CreateInstance(type);
            fragment.ContainerId = id;
            fragments.Add(fragment);
            fragment.Create(activity, null);
            return fragment.View;
        }

        internal void Replace(int containerId, Fragment fragment)
        {
            if (activity.IsDestroyed) return;
            // A container id missing from the view tree ends in a NullReferenceException, where
            // Android throws IllegalArgumentException for "No view found for id".
            var container = (ViewGroup)(parent?.View ?? activity.ContentView).FindViewById(containerId);
            foreach (var old in fragments.Where(f => f.ContainerId == containerId).ToList())
            {
                if (old.IsResumed) old.Pause();
                container.RemoveView(old.View);
                old.Destroy();
                fragments.Remove(old);
            }
            fragment.ContainerId = containerId;
            fragments.Add(fragment);
            fragment.Create(activity, container);
            if (fragment.View != null) container.AddView(fragment.View);
            if (Resumed) fragment.Resume();
        }

        internal void DispatchResume() => fragments.ToList().ForEach(f => { if (!f.IsResumed) f.Resume(); });
        internal void DispatchPause() => fragments.ToList().ForEach(f => { if (f.IsResumed) f.Pause(); });
        internal void DispatchDestroy() => fragments.ToList().ForEach(f => f.Destroy());
    }
}

// AdMobHelper's using directives name these namespaces; it calls nothing in them.
namespace Android.Text { class Namespace { } }
namespace Android.Text.Method { class Namespace { } }
