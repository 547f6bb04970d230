/*
 * Handles the import menu command. It reports progress on the host status bar and splits the
 * command's string argument into a project name and a source folder. It then passes an
 * ImportSettings built from them to CreateWizardCommand, first to write web.config into that
 * folder and then to open the requested project.
 */
using System;
using GarriDex.Helpers;
using GarriDex.Import;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudioTools;

namespace GarriDex.Commands
{
    /// <summary>
    /// Imports an existing game folder: writes a web.config, then generates a project file for the
    /// folder and opens it.
    /// </summary>
    class ImportWizardCommand : Command
    {
        public override void DoCommand(object sender, EventArgs args)
        {
            var statusBar = (IVsStatusbar)Package.GetGlobalService(typeof(SVsStatusbar));
            statusBar.SetText("Importing project...");

            var e = args as OleMenuCmdEventArgs;
            // A missing argument, an argument that is not a string, or args of another type end
            // the command here, before any file is written.
            if (e == null || !(e.InValue is string))
            {
                statusBar.SetText("Importing project failed.");
                Logger.ShowMessage("Failed to import egret project, no project path is provided", "GarriDex");
                return;
            }

            // InValue is "name|folder", e.g. "Old|games/Old" yields games/Old/Old.csproj.
            var valueparts = (e.InValue as string).Split('|');
            var settings = new ImportSettings();
            settings.SourcePath = valueparts[1];
            settings.ProjectPath = valueparts[0] + ".csproj";

            CreateWizardCommand.CreateWebConfig(settings.SourcePath);
            CreateWizardCommand.OpenRequestedProject(settings, statusBar);
        }

        public override int CommandId
        {
            get { return (int)PkgCmdIDList.cmdidImportWizard; }
        }
    }
}
