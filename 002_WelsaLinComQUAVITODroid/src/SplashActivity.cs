/*
 * Shows the splash layout, plays its frame animation once the window has focus, and opens
 * MainActivity about 3.6 seconds later. NoHistory drops the splash so Back does not return to it.
 */
using System.Threading.Tasks;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Graphics.Drawables;

namespace WelsaLin.Com.QUAVITO.Droid
{
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.splash);

            ThreadPool.QueueUserWorkItem(o => LoadMainActivity());
        }

        async void LoadMainActivity()
        {
            await Task.Delay(3600);
            // The await resumes on a pool thread, not the UI thread, so the activity start is
            // posted back to the UI thread.
            RunOnUiThread(() => StartActivity(typeof(MainActivity)));
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            ImageView imageView = FindViewById<ImageView>(Resource.Id.imageView_TopRect);
            AnimationDrawable animation = (AnimationDrawable)imageView.Drawable;
            animation.Start();
        }
    }
}
