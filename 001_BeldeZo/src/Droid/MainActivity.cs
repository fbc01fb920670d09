/*
 * Starts the app as the launcher activity, locked to portrait and full-screen, and hands the
 * screen over to the Xamarin.Forms App.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Runtime;
using Android.OS;
using System.Reflection;

namespace BeldeZo.Droid
{
    /// <summary>
    /// ScreenSize and Orientation changes are declared as handled, so rotating or resizing does not
    /// recreate the activity.
    /// </summary>
    [Activity(Label = "DALDADEX Mobil", Icon = "@drawable/Icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            EnableFullScreen();

            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        private void EnableFullScreen()
        {
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                // On API 21 and above, looks up the private status-bar height field of
                // FormsAppCompatActivity under either of two names and sets it to 0. If neither
                // name exists, nothing changes.
                var attr = typeof(global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity).
                    GetField("statusBarHeight", BindingFlags.NonPublic | BindingFlags.Instance);

                if (attr == null)
                {
                    attr = typeof(global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity).
                        GetField("_statusBarHeight", BindingFlags.NonPublic | BindingFlags.Instance);
                }

                attr?.SetValue(this, 0);
            }

            // Hides the status bar and turns the screen on when the activity shows.
            Window.AddFlags(WindowManagerFlags.Fullscreen | WindowManagerFlags.TurnScreenOn);
        }
    }
}
