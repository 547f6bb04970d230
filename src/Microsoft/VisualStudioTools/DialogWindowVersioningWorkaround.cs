using Microsoft.VisualStudio.PlatformUI;

namespace Microsoft.VisualStudioTools
{
    /// <summary>
    /// Base class of the project's dialogs: a DialogWindow under a name that XAML refers to.
    /// </summary>
    public class DialogWindowVersioningWorkaround : DialogWindow
    {
    }
}
