using Microsoft.VisualStudio.Shell;
using System;
using System.Windows;

namespace GarriDex.UI
{
    [System.Runtime.InteropServices.Guid(GuidList.guidPopupWindowPersistanceString)]
    public class Popup : ToolWindowPane
    {
        /// <summary>
        /// Tool window hosting the indeterminate progress window while a project is being created.
        /// </summary>
        public Popup() : base(null)
        {
            this.Caption = Resources.EgretCreatingProject;
            // Resource 301 is the image strip, and 1 picks its second image.
            this.BitmapResourceID = 301;    // if this value needs to change, we need to change it in the .vsct file as well  
            this.BitmapIndex = 1;           // zero-based index of the bitmap within the image strip
            this.Content = new ProgressBar();
        }

        /// <summary> 
        /// This function creates the window, or brings it to the front if it is already created. 
        /// </summary> 
        /// <returns>The window frame of the tool window.</returns> 
        public static Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame Show()
        {
            // Get the instance number 0 of this tool window. This window is single instance so this instance is actually the only one. 
            // The last flag is set to true so that if the tool window does not exists it will be created. 
            ToolWindowPane window = GarriDexPackage.Instance.FindToolWindow(typeof(Popup), 0, true);
            // A missing pane or frame means the shell could not create the window, so an exception
            // is thrown instead of returning null.
            if ((null == window) || (null == window.Frame))
            {
                throw new System.NotSupportedException(Resources.CanNotCreateWindow);
            }
            Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame windowFrame = (Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame)window.Frame;
            Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Show());

            return windowFrame;
        }
    }
}
