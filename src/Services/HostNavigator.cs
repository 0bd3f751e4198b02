/*
 * Navigation over a ModernWpf Frame: AppFrame must be assigned first, NavigateTo opens a page type
 * with a drill-in transition, and GoBack does nothing without history.
 */
using ModernWpf.Controls;
using ModernWpf.Media.Animation;
using System;
using System.Windows.Controls;

namespace wpfcoretest
{
    public class HostNavigator : IHostNavigator
    {
        public ModernWpf.Controls.Frame AppFrame { get; set; }

        public void GoBack()
        {
            if (AppFrame.CanGoBack)
            {
                AppFrame.GoBack();
            }
        }

        public void NavigateTo(Type page)
        {
            AppFrame.Navigate(page, null, new DrillInNavigationTransitionInfo());
        }
    }
}
