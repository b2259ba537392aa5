/*
 * Lets shared code end the app by terminating the whole process with exit code 0, rather than
 * finishing an activity.
 */
using Xamarin.Forms;
using WelsaLin.Com.QUAVITO.Contract;
using WelsaLin.Com.QUAVITO.Droid;

[assembly: Dependency(typeof(ExitApplication))]
namespace WelsaLin.Com.QUAVITO.Droid
{
    public class ExitApplication : IExitApplication
    {
        public void ExitApp()
        {
            System.Environment.Exit(0);
        }
    }
}
