using System;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Utilities
{
    /// <summary>
    /// Shows and runs the indicator for the length of a using block, and hides it again on
    /// dispose. With showIndicator false the indicator is left as it is.
    /// </summary>
    public class ActivityIndicatorScope : IDisposable
    {
        private readonly ActivityIndicator indicator;
        private readonly bool showIndicator;

        public ActivityIndicatorScope(ActivityIndicator indicator, bool showIndicator)
        {
            this.indicator = indicator;
            this.showIndicator = showIndicator;

            if (showIndicator)
            {
                SetIndicator(true);
            }
        }

        private void SetIndicator(bool isRunning)
        {
            indicator.IsVisible = isRunning;
            indicator.IsRunning = isRunning;
        }

        public void Dispose()
        {
            if (showIndicator)
            {
                SetIndicator(false);
            }
        }
    }
}
