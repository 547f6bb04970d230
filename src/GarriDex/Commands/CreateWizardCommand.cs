/*
 * Handles the create-wizard menu command. It reads a pipe-separated argument and runs the Egret
 * project creation for the given folder. It then writes a web.config there if none exists, and
 * generates and opens a .csproj through ImportSettings. Progress and failures go to the IDE status
 * bar and to message boxes. Both continuations are scheduled on the synchronization context that
 * was current when DoCommand ran, so their status bar and message box calls run back on that
 * context.
 */
using System;
using System.IO;

using System.Threading.Tasks;

using GarriDex.Helpers;
using GarriDex.Import;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudioTools;
using System.Windows.Forms;

namespace GarriDex.Commands
{
    class CreateWizardCommand : Command
    {
        public override void DoCommand(object sender, EventArgs args)
        {
            var statusBar = (IVsStatusbar)Package.GetGlobalService(typeof(SVsStatusbar));
            statusBar.SetText("Creating project...");
            string projectName, engineModule, template;

            // The command argument must be a string. A missing or non-string argument ends the
            // command with a failure message before anything is created.
            var e = args as OleMenuCmdEventArgs;
            if (e == null || ! (e.InValue is string))
            {
                statusBar.SetText("Creating project failed.");
                Logger.ShowMessage("Failed to create egret project, no project path is provided", "GarriDex");
                return;
            }

            // The argument reads name|folder|module|template, and the last two parts are optional.
            // For example, "Game|dir" gives module core and template html5, while
            // "Game|dir|gui|blank" sets both.
            var valueparts = (e.InValue as string).Split('|');
            string projectFolder = valueparts[1];
            
            projectName = valueparts[0];

            engineModule = valueparts.Length > 2 ? valueparts[2] : "core";
            template = valueparts.Length > 3 ? valueparts[3] : "html5";

            var settings = new ImportSettings();
            settings.SourcePath = projectFolder;
            // The project file name comes from the first part only, so a name of Game gives
            // Game.csproj.
            settings.ProjectPath = projectName + ".csproj";

            EgretHost.CreateProject(projectFolder, null, engineModule, template, "")
                  .ContinueWith(t =>
                  {
                      // A faulted create, such as a tool that fails to start, is shown as failed.
                      if (t.IsFaulted)
                      {
                          // The full exception is logged, while the message box shows only the
                          // inner exception's message that the faulted task wraps.
                          Logger.Log(t.Exception);
                          statusBar.SetText("Creating project failed.");
                          Logger.ShowMessage("Failed to create egret project: " + t.Exception.InnerException.Message, "GarriDex");
                          return;
                      }
                      // A nonzero exit code is only logged. The web.config is still written and
                      // the project still generated and opened after it.
                      if (t.Result.ExitCode != 0)
                      {
                          Logger.Log("Create exit code:" + t.Result.ExitCode);
                      }
                      CreateWebConfig(projectFolder);
                      OpenRequestedProject(settings, statusBar);
                  }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Writes the project file through settings, then opens it. A failure is shown in a message
        /// box and on the status bar.
        /// </summary>
        internal static Task OpenRequestedProject(ImportSettings settings, IVsStatusbar statusBar)
        {
            // Reading tt.Result on a faulted task rethrows its error wrapped in an
            // AggregateException. The catch below uses the inner exception to pick the message.
            return settings.CreateRequestedProjectAsync().ContinueWith(tt =>
            {
                string createdSolution;
                try
                {
                    createdSolution = tt.Result;
                }
                catch (AggregateException ae)
                {
                    if (ae.InnerException is UnauthorizedAccessException)
                    {
                        MessageBox.Show("Some file paths could not be accessed." + Environment.NewLine + "Try moving your source code to a location where you can read and write files.");
                    }
                    else
                    {
                        string unknownException = String.Empty;
                        if (ae.InnerException != null)
                        {
                            unknownException = "(" + ae.InnerException.GetType().Name + ") ";
                        }
                        MessageBox.Show("An unexpected error " + unknownException + "occurred while creating your project.");
                    }
                    // After a failure the status bar keeps its earlier text, such as "Creating
                    // project...". Only the message box reports the error.
                    return;
                }
                // The returned path is checked on disk before opening. A path that does not exist
                // is reported only on the status bar.
                if (File.Exists(createdSolution))
                {
                    object o = null;
                    // The path is wrapped in quotes so that a path containing spaces reaches the
                    // Open Project command as one argument.
                    object argIn = "\"" + createdSolution + "\"";
                    GarriDexPackage.DTE.Commands.Raise(VSConstants.GUID_VSStandardCommandSet97.ToString("B"), (int)VSConstants.VSStd97CmdID.OpenProject, ref argIn, ref o);
                    statusBar.SetText(string.Empty);
                }
                else
                {
                    statusBar.SetText("An error occurred and your project was not created.");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public override int CommandId
        {
            get { return (int)PkgCmdIDList.cmdidCreateWizard; }
        }
        public static void CreateWebConfig(string folder)
        {
            var webConfig = Path.Combine(folder, "web.config");
            // An existing web.config is never changed. AppendAllText only runs when the file is
            // absent, so in practice it creates the file.
            if (File.Exists(webConfig)) return;
            // The mime maps let IIS serve .json, .thm, .fnt and .exml files as static content,
            // which it would otherwise refuse for unknown extensions.
            File.AppendAllText(webConfig, @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <system.webServer>
    <staticContent>
      <mimeMap fileExtension="".json"" mimeType=""application/json""/>
      <mimeMap fileExtension="".thm"" mimeType=""application/json""/>
      <mimeMap fileExtension="".fnt"" mimeType=""application/json""/>
      <mimeMap fileExtension="".exml"" mimeType=""text/xml""/>
    </staticContent>
  </system.webServer>
  <system.web>
    <compilation debug=""true"" />
  </system.web>
</configuration>");
        }
    }
}
