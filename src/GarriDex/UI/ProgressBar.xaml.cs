/*
 * Keeps at most one shared progress window. Show retitles and reshows the existing window, or
 * creates a topmost, centered one. HideAll hides it without closing it, so it can be reused.
 * Closing the window clears Shared, so the next Show builds a new one. Both methods run their work
 * on the UI thread when called from it, and otherwise queue it with BeginInvoke.
 */
using System;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudioTools;

namespace GarriDex.UI
{
    /// <summary>
    /// ProgressBar.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBar : System.Windows.Window
    {
        static ProgressBar Shared;

        public ProgressBar()
        {
            this.InitializeComponent();

            this.Closed += ProgressBar_Closed;
        }

        private void ProgressBar_Closed(object sender, EventArgs e)
        {
            // A closed WPF Window cannot be shown again, so the reference is dropped here.
            ProgressBar.Shared = null;
        }

        public static ProgressBar Show(string title)
        {
            var runOnMainThread = ThreadHelper.CheckAccess();
            Action action = () =>
            {
                if (ProgressBar.Shared != null)
                {
                    ProgressBar.Shared.Title = title;
                    ProgressBar.Shared.Show();
                    return;
                }
                ProgressBar.Shared = new ProgressBar()
                {
                    ShowActivated = true,
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                    ShowInTaskbar = true,
                    Topmost = true,
                    Title = title
                };
                ProgressBar.Shared.Show();
            };
            if(runOnMainThread)
            {
                action.Invoke();
            }
            else
            {
                // Queued work runs later, so from a background thread the value returned below may
                // be null or the previous window.
                ThreadHelper.Generic.BeginInvoke(action);
            }
            return ProgressBar.Shared;
        }

        public static void HideAll()
        {
            var runOnMainThread = ThreadHelper.CheckAccess();
            Action action = () =>
            {
                // 一个工作区同一时间最多只能有一个提示条
                if (ProgressBar.Shared == null)
                {
                    return;
                }
                // Hide rather than Close keeps Shared alive for the next Show call.
                ProgressBar.Shared.Hide();
            };
            if(runOnMainThread)
            {
                action();
            }
            else
            {
                ThreadHelper.Generic.BeginInvoke(action);
            }
        }
    }
}
