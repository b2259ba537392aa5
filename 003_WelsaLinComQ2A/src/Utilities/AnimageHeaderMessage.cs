using System;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.Utilities
{
    /// <summary>
    /// Slides a page's header message panel open and, for a status message, closed again after a
    /// few seconds. One panel animates at a time: starting again or Clear stops the one before.
    /// </summary>
    public static class AnimageHeaderMessage
    {
        private const int StepMilliseconds = 25;
        private const int SlideSteps = 10;
        private const int ShowSteps = 120;   // 3 seconds at 25 ms a step
        private const double StatusPanelHeight = 36;

        private static int runId;
        private static ScrollView activePanel;

        public static bool IsAnimationActive { get; private set; }

        /// <summary>
        /// Opens the panel to panelHeight (a status line when 0). A tip (isToKeepOpen) stays open
        /// until it is hidden; a status message closes after 3 seconds.
        /// </summary>
        public static void Start(ScrollView panel, Label label, bool isToKeepOpen = false, double panelHeight = 0)
        {
            Clear();

            var thisRun = ++runId;
            var height = panelHeight > 0 ? panelHeight : StatusPanelHeight;
            var step = 0;

            activePanel = panel;
            IsAnimationActive = true;
            panel.HeightRequest = 0;

            Device.StartTimer(TimeSpan.FromMilliseconds(StepMilliseconds), () =>
            {
                // A later Start or a Clear ends this run.
                if (thisRun != runId)
                {
                    return false;
                }

                step++;
                if (step <= SlideSteps)
                {
                    panel.HeightRequest = height * step / SlideSteps;
                }
                else if (isToKeepOpen)
                {
                    IsAnimationActive = false;
                    return false;
                }
                else if (step > SlideSteps + ShowSteps)
                {
                    var closing = step - SlideSteps - ShowSteps;
                    panel.HeightRequest = height * Math.Max(0, SlideSteps - closing) / SlideSteps;
                    if (closing >= SlideSteps)
                    {
                        IsAnimationActive = false;
                        return false;
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Stops the running animation and closes its panel.
        /// </summary>
        public static void Clear()
        {
            runId++;

            if (IsAnimationActive && activePanel != null)
            {
                activePanel.HeightRequest = 0;
            }

            IsAnimationActive = false;
            activePanel = null;
        }
    }
}
