/*
 * Swaps between the window and a tray icon loaded from logo.ico beside the assembly: IntoIcon
 * shows the icon with a translated balloon tip (5000 ms timeout) and calls HideWindow; clicking
 * the icon hides it and calls ShowWindow. Unset delegates are skipped.
 */
using System;
using System.Windows.Forms;

namespace wpfcoretest
{
    public class SysTray : ISysTray
    {
        public Action ShowWindow { get; set; }

        public Action HideWindow { get; set; }

        NotifyIcon nIcon = new NotifyIcon();

        public SysTray()
        {
            nIcon.Icon = new System.Drawing.Icon("logo.ico".GetAppPath());
            nIcon.Click += NIcon_Click;
        }

        private void NIcon_Click(object sender, EventArgs e)
        {
            nIcon.Visible = false;
            ShowWindow?.Invoke();
        }

        public void IntoIcon()
        {
            nIcon.Visible = true;
            nIcon.ShowBalloonTip(5000, "Code_RunningInTrayMode".Translate(), "Code_YouCanBringUpWindowByClickThisIcon".Translate(), ToolTipIcon.Info);
            HideWindow?.Invoke();
        }
    }
}
