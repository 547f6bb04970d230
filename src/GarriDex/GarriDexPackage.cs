using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using EnvDTE;
using Newtonsoft.Json;
using GarriDex;
using GarriDex.UI;
using GarriDex.Helpers;
using System.Linq;
using GarriDex.Menus;
using GarriDex.Commands;
using GarriDex.Listeners;
using Microsoft.VisualStudioTools;

namespace GarriDex
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    ///
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </summary>    
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideToolWindow(typeof(MyToolWindow))]
    [Guid(GuidList.guidGarriDexPkgString)]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    public sealed class GarriDexPackage : Package, IVsPersistSolutionOpts
    {
        /// <summary>
        /// Cached on first access through DTE and shared by all callers.
        /// </summary>
        internal static DTE2 _dte;

        public static string GarriDexPath = Path.GetDirectoryName(typeof(GarriDexPackage).Assembly.Location);
        private static readonly object _commandsLock = new object();
        /// <summary>
        /// Maps each registered command object to its menu command; writes are guarded by
        /// _commandsLock.
        /// </summary>
        private static readonly Dictionary<Microsoft.VisualStudioTools.Command, MenuCommand> _commands =
            new Dictionary<Microsoft.VisualStudioTools.Command, MenuCommand>();

        internal static DTE2 DTE
        {
            get
            {
                // Resolved lazily from the global provider, which yields null if DTE is
                // unavailable or is not DTE2.
                if (_dte == null)
                {
                    _dte = ServiceProvider.GlobalProvider.GetService(typeof(DTE)) as DTE2;
                }
                return _dte;
            }
        }

        /// <summary>Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public GarriDexPackage()
        {

        }

        /// <summary>
        /// Assigned in Initialize, so it is null until the package has been sited.
        /// </summary>
        public static GarriDexPackage Instance { get; private set; }

        /// <summary>
        /// Shows the tool window, creating it if it does not exist yet.
        /// </summary>
        private void ShowToolWindow(object sender, EventArgs e)
        {
            // Instance id 0 with create true returns the single instance, creating it on first
            // use.
            ToolWindowPane window = FindToolWindow(typeof(MyToolWindow), 0, true);
            if (window == null || window.Frame == null)
            {
                throw new NotSupportedException(Resources.CanNotCreateWindow);
            }
            IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
            // Turns a failing HRESULT from Show into an exception.
            Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        /////////////////////////////////////////////////////////////////////////////
        // Overridden Package Implementation

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that relies on services provided by VisualStudio.
        /// </summary>
        protected async override void Initialize()
        {
            base.Initialize();

            Instance = this;

            // Commands are registered only if the command service is available; the listeners
            // below are attached either way.
            var mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (mcs != null)
            {

                // Build commands go to the solution-explorer set, the wizard commands to the
                // package command set.
                new BuildMenu(DTE, mcs).SetupCommands();

                mcs.AddCommand(new MenuCommand(ShowToolWindow, new CommandID(GuidList.guidGarriDexCmdSet, (int)PkgCmdIDList.cmdidEgretTool)));

                Microsoft.VisualStudioTools.Command[] commandsToRegister = new Microsoft.VisualStudioTools.Command[]{
                    new ImportWizardCommand(),
                    new CreateWizardCommand()
                };

                RegisterCommands(commandsToRegister, GuidList.guidGarriDexCmdSet);
            }

            // The shared DTE is handed to the solution, project-item and project listeners.
            SolutionEventListeners.Listen(DTE);
            ProjectItemEventListeners.Listen(DTE);
            ProjectEventListeners.Listen(DTE);

            // Last step, so a slow or failing version check does not delay command or listener
            // setup.
            await EgretHost.GetVersion();
        }


        internal static Dictionary<Microsoft.VisualStudioTools.Command, MenuCommand> Commands
        {
            get { return _commands; }
        }

        /// <summary>
        /// Gets the command service again itself, so it works when called apart from Initialize;
        /// without the service nothing is registered.
        /// </summary>
        internal void RegisterCommands(IEnumerable<Microsoft.VisualStudioTools.Command> commands, Guid cmdSet)
        {
            var mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (mcs != null)
            {
                lock (_commandsLock)
                {
                    foreach (var command in commands)
                    {
                        // Attached only when the command supplies a status handler, keeping the
                        // default state otherwise.
                        var beforeQueryStatus = command.BeforeQueryStatus;
                        var commandId = new CommandID(cmdSet, command.CommandId);
                        var oleCommand = new OleMenuCommand(command.DoCommand, commandId);
                        if (beforeQueryStatus != null)
                        {
                            oleCommand.BeforeQueryStatus += beforeQueryStatus;
                        }
                        mcs.AddCommand(oleCommand);
                        // Indexer assignment overwrites an earlier entry for the same command
                        // instead of throwing.
                        _commands[command] = oleCommand;
                    }
                }
            }
        }
        #endregion

        protected override int QueryClose(out bool canClose)
        {
            // Defers entirely to the base implementation.
            return base.QueryClose(out canClose);
        }
    }
}
