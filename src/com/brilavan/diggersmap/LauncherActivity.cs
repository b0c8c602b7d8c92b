using Android.App;
using Android.Content;
using Android.OS;

namespace com.brilavan.diggersmap
{
    /// <summary>
    /// The app's entry point: opens the home screen and leaves the back stack to it.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public class LauncherActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(this, typeof(HomeView)));
            Finish();
        }
    }
}
