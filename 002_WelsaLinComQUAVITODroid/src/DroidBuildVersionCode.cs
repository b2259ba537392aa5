/*
 * Reports the device's Android API level as a plain integer, such as 28 on Android 9, through
 * IBuildVersionCode.
 */
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Droid;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(DroidBuildVersionCode))]
namespace WelsaLin.Com.QUAVITO.Droid
{
    public class DroidBuildVersionCode : IBuildVersionCode
    {
        public int Get()
        {
            return (int)Build.VERSION.SdkInt;
        }
    }
}
