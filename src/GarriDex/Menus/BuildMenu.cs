/*
 * Adds four Solution Explorer commands to the menu command service, all routed to one Execute
 * method. Execute either toggles and saves the build-on-save setting, or runs a project build,
 * engine build or publish for the first selected project while a progress bar is shown. The
 * auto-build item's check mark is kept in step with that saved setting.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading.Tasks;
using GarriDex.Helpers;
using GarriDex.UI;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace GarriDex.Menus
{
    class BuildMenu
    {
        private DTE2 _dte;
        private OleMenuCommandService _mcs;

        public BuildMenu(DTE2 dte, OleMenuCommandService mcs)
        {
            _dte = dte;
            _mcs = mcs;
        }

        public void SetupCommands()
        {
            // Setup build menu.
            var menuCommandId = new CommandID(GuidList.guidSolutionExplorerCmdSet, (int)PkgCmdIDList.cmdidEgretBuildMenuCommand);
            var menuItem = new OleMenuCommand(async (s, e) => await Execute(BuildType.Build), menuCommandId);
            _mcs.AddCommand(menuItem);

            // Setup engine menu.
            var menuEngineCommandId = new CommandID(GuidList.guidSolutionExplorerCmdSet, (int)PkgCmdIDList.cmdidEgretBuildEngineMenuCommand);
            var menuEngineItem = new MenuCommand(async (s, e) => await Execute(BuildType.Engine), menuEngineCommandId);
            _mcs.AddCommand(menuEngineItem);

            // Setup publish menu.
            var menuPublishCommandId = new CommandID(GuidList.guidSolutionExplorerCmdSet, (int)PkgCmdIDList.cmdidEgretPublishMenuCommand);
            var menuPublishItem = new MenuCommand(async (s, e) => await Execute(BuildType.Publish), menuPublishCommandId);
            _mcs.AddCommand(menuPublishItem);

            // Setup automatic build menu item.
            var menuAutoBuildCommandId = new CommandID(GuidList.guidSolutionExplorerCmdSet, (int)PkgCmdIDList.cmdidAutoBuildMenuCommand);
            // Declared before assignment so the lambda can capture the variable and pass Execute
            // the very command it belongs to.
            OleMenuCommand menuAutoBuild = null;
            menuAutoBuild = new OleMenuCommand(async (s, e) => await Execute(BuildType.BuildOnSave, menuAutoBuild), menuAutoBuildCommandId);
            _mcs.AddCommand(menuAutoBuild);
            // Runs whenever the menu is queried, so the check mark always reflects the saved
            // setting.
            menuAutoBuild.BeforeQueryStatus += menuAutoBuild_BeforeQueryStatus;
        }

        void menuAutoBuild_BeforeQueryStatus(object sender, EventArgs e)
        {
            // This handler is attached only to the auto-build OleMenuCommand, so the cast yields
            // that command.
            var command = sender as OleMenuCommand;
            command.Checked = GarriDex.Properties.Settings.Default.BuildOnSave;
        }

        /// <summary>
        /// The command argument is needed only for BuildOnSave; the other menu items pass null.
        /// </summary>
        private async Task Execute(BuildType type, OleMenuCommand command = null)
        {
            if (type == BuildType.BuildOnSave)
            {
                // Example: Checked false gives value true, the item shows checked, true is saved,
                // and no project is touched.
                var value = !command.Checked;
                command.Checked = value;
                Properties.Settings.Default.BuildOnSave = value;
                Properties.Settings.Default.Save();
                
                return;
            }
            
            // Only the first selected project is used; with none selected the method returns
            // before any progress bar appears.
            var project = ProjectHelper.GetSelectedProjects().FirstOrDefault();

            if (project == null)
                return;

            string root = ProjectHelper.GetRootFolder(project);
            var progress = ProgressBar.Show(Resources.EgretBuilding);

            switch (type)
            {
                case BuildType.Engine:
                    await EgretHost.BuildEngine(root).HandleErrors(Resources.EgretBuilding);
                    break;
                case BuildType.Publish:
                    await ProjectActions.Publish(project).HandleErrors(Resources.EgretBuilding);
                    break;
                // Covers BuildType.Build, since BuildOnSave has already returned above.
                default:
                    await EgretHost.BuildProject(root).HandleErrors(Resources.EgretBuilding);
                    break;
            }

            progress.Close();
        }

        enum BuildType
        {
            Build,
            BuildOnSave,
            Engine,
            Publish
        }
    }
}
