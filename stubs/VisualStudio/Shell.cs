// Stand-in for Visual Studio's shell SDK (Microsoft.VisualStudio.Shell, .Shell.Interop, .OLE.Interop,
// .TextManager.Interop, .PlatformUI, Microsoft.VisualStudio), not Visual Studio: only the types and
// members that GarriDex calls, served by the stand-in host.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell.Interop;
using VisualStudioHost;

namespace Microsoft.VisualStudio
{
    public static class VSConstants
    {
        public const int S_OK = 0;
        public const int E_FAIL = unchecked((int)0x80004005);

        public static readonly Guid GUID_VSStandardCommandSet97 = new Guid("5efc7975-14bc-11cf-9b2b-00aa00573819");

        public enum VSStd97CmdID
        {
            OpenProject = 218
        }
    }

    public static class ErrorHandler
    {
        /// <summary>
        /// Every negative HRESULT becomes a COMException here. Visual Studio's ErrorHandler throws
        /// through Marshal.ThrowExceptionForHR, which maps known HRESULTs to other exception types.
        /// </summary>
        public static int ThrowOnFailure(int hr)
        {
            if (hr < 0) throw new System.Runtime.InteropServices.COMException("HRESULT " + hr, hr);
            return hr;
        }
    }
}

namespace Microsoft.VisualStudio.OLE.Interop
{
    public struct OLECMD
    {
        public uint cmdID;
        public uint cmdf;
    }
}

namespace Microsoft.VisualStudio.TextManager.Interop
{
    public interface IVsTextLines
    {
    }
}

namespace Microsoft.VisualStudio.PlatformUI
{
    public class DialogWindow : System.Windows.Window
    {
    }
}

namespace Microsoft.VisualStudio.Shell.Interop
{
    public interface IVsPersistSolutionOpts
    {
    }

    public interface IVsHierarchy
    {
    }

    public interface IVsSimpleObjectList2
    {
    }

    public interface IVsWindowFrame
    {
        int Show();
    }

    public interface SVsStatusbar
    {
    }

    public interface IVsStatusbar
    {
        int SetText(string pszText);
    }

    public interface SVsOutputWindow
    {
    }

    public interface IVsOutputWindow
    {
        int GetPane(ref Guid rguidPane, out IVsOutputWindowPane ppPane);
        int CreatePane(ref Guid rguidPane, string pszPaneName, int fInitVisible, int fClearWithSolution);
    }

    public interface IVsOutputWindowPane
    {
        int OutputString(string pszOutputString);
    }
}

namespace Microsoft.VisualStudio.Shell
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        /// <summary>
        /// These registration attributes discard their arguments in this stub; Visual Studio's keep
        /// them to write the package registration.
        /// </summary>
        public ProvideAutoLoadAttribute(string cmdUiContextGuid)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceID, int version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideToolWindowAttribute : Attribute
    {
        /// <summary>
        /// The provider is ignored in this stub; Visual Studio's ToolWindowPane keeps it and serves
        /// services from it.
        /// </summary>
        public ProvideToolWindowAttribute(Type toolType)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }

    public static class UIContextGuids80
    {
        public const string SolutionExists = "f1536ef8-92ec-443c-9ed7-fdadf150da82";
    }

    public class ServiceProvider : System.IServiceProvider
    {
        readonly System.IServiceProvider provider;

        internal ServiceProvider(System.IServiceProvider provider)
        {
            this.provider = provider;
        }

        public static ServiceProvider GlobalProvider { get; internal set; }

        public object GetService(Type serviceType) => provider.GetService(serviceType);
    }

    /// <summary>A package: sited by the host, which then calls Initialize; it serves its own menu commands.</summary>
    public abstract class Package : System.IServiceProvider
    {
        System.IServiceProvider site;
        OleMenuCommandService commands;
        readonly Dictionary<Type, ToolWindowPane> toolWindows = new Dictionary<Type, ToolWindowPane>();

        public int SetSite(System.IServiceProvider serviceProvider)
        {
            site = serviceProvider;
            Initialize();
            return VSConstants.S_OK;
        }

        protected virtual void Initialize()
        {
            commands = new OleMenuCommandService(this);
        }

        protected virtual object GetService(Type serviceType)
        {
            return serviceType == typeof(IMenuCommandService) ? commands : site?.GetService(serviceType);
        }

        object System.IServiceProvider.GetService(Type serviceType) => GetService(serviceType);

        public static object GetGlobalService(Type serviceType) => ServiceProvider.GlobalProvider.GetService(serviceType);

        /// <summary>One pane a type (id 0), made on first use when create is true, in a frame the host shows.</summary>
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            ToolWindowPane pane;
            if (!toolWindows.TryGetValue(toolWindowType, out pane) && create)
            {
                pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
                pane.Frame = new WindowFrame(pane);
                toolWindows[toolWindowType] = pane;
            }
            return pane;
        }

        protected virtual int QueryClose(out bool canClose)
        {
            canClose = true;
            return VSConstants.S_OK;
        }

        class WindowFrame : IVsWindowFrame
        {
            readonly ToolWindowPane pane;

            public WindowFrame(ToolWindowPane pane)
            {
                this.pane = pane;
            }

            /// <summary>
            /// Only prints the caption to the host; Visual Studio's frame shows the tool window.
            /// </summary>
            public int Show()
            {
                Host.Current.Print("[window] " + pane.Caption);
                return VSConstants.S_OK;
            }
        }
    }

    public class ToolWindowPane
    {
        public ToolWindowPane(System.IServiceProvider provider)
        {
        }

        public string Caption { get; set; }

        public int BitmapResourceID { get; set; }

        public int BitmapIndex { get; set; }

        public object Content { get; set; }

        public object Frame { get; internal set; }
    }

    /// <summary>The menu command service, keeping the list of the commands added to it.</summary>
    public class OleMenuCommandService : MenuCommandService
    {
        readonly List<MenuCommand> commands = new List<MenuCommand>();

        public OleMenuCommandService(System.IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public IEnumerable<MenuCommand> Commands => commands;

        public override void AddCommand(MenuCommand command)
        {
            base.AddCommand(command);
            commands.Add(command);
        }
    }

    /// <summary>A menu command whose state is queried through BeforeQueryStatus and whose handler gets
    /// the command's argument as OleMenuCmdEventArgs.InValue.</summary>
    public class OleMenuCommand : MenuCommand
    {
        readonly EventHandler invokeHandler;

        public OleMenuCommand(EventHandler invokeHandler, CommandID id) : base(invokeHandler, id)
        {
            this.invokeHandler = invokeHandler;
        }

        public event EventHandler BeforeQueryStatus;

        public override int OleStatus
        {
            get
            {
                BeforeQueryStatus?.Invoke(this, EventArgs.Empty);
                return base.OleStatus;
            }
        }

        public override void Invoke(object inArg)
        {
            invokeHandler(this, new OleMenuCmdEventArgs(inArg, IntPtr.Zero));
        }
    }

    public class OleMenuCmdEventArgs : EventArgs
    {
        public OleMenuCmdEventArgs(object inParam, IntPtr outParam)
        {
            InValue = inParam;
            OutValue = outParam;
        }

        public object InValue { get; }

        public IntPtr OutValue { get; }
    }

    /// <summary>The host's main thread.</summary>
    public class ThreadHelper
    {
        public static ThreadHelper Generic { get; } = new ThreadHelper();

        public static bool CheckAccess() => Host.Current.IsMainThread;

        public void BeginInvoke(Action action) => Host.Current.Post(action);
    }
}
