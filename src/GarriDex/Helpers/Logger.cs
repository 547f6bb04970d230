/*
 * Log looks up the output window service on every call, creates the package's pane under the
 * package GUID when GetPane finds none, and writes the message as one line. The exception overload
 * logs the exception's full ToString text, and ShowMessage is a plain Windows Forms message box
 * that returns the button pressed.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace GarriDex.Helpers
{
    /// <summary>
    /// Writes to the package's pane of the host's output window, and shows message boxes.
    /// </summary>
    static class Logger
    {
        static readonly Guid PaneGuid = new Guid(GuidList.guidGarriDexPkgString);

        public static void Log(string message)
        {
            var output = Package.GetGlobalService(typeof(SVsOutputWindow)) as IVsOutputWindow;
            // With no output window service, the message is dropped without any notice.
            if (output == null) return;
            var guid = PaneGuid;
            IVsOutputWindowPane pane;
            if (output.GetPane(ref guid, out pane) != VSConstants.S_OK)
            {
                output.CreatePane(ref guid, "GarriDex", 1, 1);
                output.GetPane(ref guid, out pane);
            }
            pane.OutputString(message + Environment.NewLine);
        }

        public static void Log(Exception ex)
        {
            Log(ex.ToString());
        }

        public static DialogResult ShowMessage(string message, string title, MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            return MessageBox.Show(message, title, buttons, icon, defaultButton);
        }
    }
}
