using System;

namespace wpfcoretest
{
    public interface ISysTray
    {
        /// <summary>
        /// Assigned by whoever owns the window. HomePageViewModel calls IntoIcon to go to the tray.
        /// </summary>
        Action ShowWindow { get; set; }
        Action HideWindow { get; set; }

        void IntoIcon();
    }
}
