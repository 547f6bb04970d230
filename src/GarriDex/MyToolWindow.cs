using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using System.Windows;
using Microsoft.VisualStudio.Shell.Interop;

using IServiceProvider = System.IServiceProvider;

namespace GarriDex
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid(GuidList.guidToolWindowPersistanceString)]
    public class MyToolWindow : ToolWindowPane
    {
        /// <summary>
        /// Passes a null service provider to the pane base class.
        /// </summary>
        public MyToolWindow() : base(null)
        {
            this.Caption = Resources.ToolWindowTitle;
            // Icon is taken from bitmap resource 301 at index 1, so both must match an entry in
            // the package resources.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;            
            // The hosted WPF control becomes the pane content.
            this.Content = new MyControl();
        }
    }
}
