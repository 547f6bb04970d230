/*
 * Sets up and maintains Egret projects in a Visual Studio solution through EnvDTE. CreateIfNeed
 * asks for a template when a project's setting says no template was copied, runs the Egret create
 * command and then InitEgretProject. InitEgretProject fills in web debug properties, writes an
 * egret.cmd launcher, syncs TypeScriptCompile items with the .ts files on disk, upgrades on a
 * version mismatch and adds a file watch. Per-project state lives in
 * SolutionSetting.Instance.Projects, and its TemplateCopied flag gates both creation and
 * initialization. Publish and StartEgretServer pass each project's root folder to EgretHost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Xml.Linq;
using System.Diagnostics;
using System.Text;
using GarriDex.Tools.Proj;
using EnvDTE;
using GarriDex.Helpers;
using GarriDex.UI.Create;
using GarriDex.UI;
using GarriDex.Listeners;

namespace GarriDex {
	class ProjectActions {
		/// <summary>
		/// With no project given, each project in the solution goes through the else branch in
		/// turn, and each call's errors pass through HandleErrors before the next project is tried.
		/// </summary>
		public static async Task CreateIfNeed(Project project = null) {
			if (project == null) {
				var projects = ProjectHelper.GetAllProjects();
				foreach (var p in projects) {
					await CreateIfNeed(p).
						HandleErrors("Create Project");
				}
			} else {
				if (NeedCreate(project)) {
					var create = new CreateDialog();
					var result = create.ShowDialog();
					// ShowDialog returns a nullable bool, so a null result counts as cancelled and
					// nothing is created.
					if (result ?? false) {
						var bar = ProgressBar.Show(Resources.EgretCreatingProject);

						// WhenAny does not rethrow, so a failed create is only logged and the bar
						// still closes.
						await Task.WhenAny(CreateProject(project, 
							create.TemplateName, 
							create.SelectedVersion).HandleErrors("Create Project"));
						// Marking the template as copied makes NeedCreate return false for this
						// project on later calls.
						SolutionSetting.Instance.Projects[project].TemplateCopied = true;
						SolutionSetting.Instance.RemoveSetting(project);

						SolutionExplorerHelper.Collapse();

						// Opens src\Main.ts in the code view when the project contains it; the
						// null-conditional skips it otherwise.
						var ts = ProjectHelper.GetProjectItem("src\\Main.ts");
						ts?.Open(Constants.vsViewKindCode).Activate();

						bar.Close();
					}
				}
			}
		}

		public static async Task Publish(EnvDTE.Project project) {

			var rootFolder = SolutionSetting.Instance.Projects[project].RootFolder;
			await EgretHost.PublishProject(rootFolder);

			await Task.Delay(500);
			// Output goes to release if that folder exists; otherwise bin-release is used without
			// checking that it exists.
			var releaseFolder = Path.Combine(rootFolder, "release");
			if (!Directory.Exists(releaseFolder)) {
				releaseFolder = Path.Combine(rootFolder,"bin-release");
			}
			var webConfigFile = Path.Combine(rootFolder, "web.config");
			// A root web.config overwrites any copy in the output folder, and a failed copy is
			// ignored so the folder is still opened.
			try {
				if (File.Exists(webConfigFile)) {
					File.Copy(webConfigFile, Path.Combine(releaseFolder, "web.config"), true);
				}
			} catch (Exception) {

			}
			var si = new ProcessStartInfo(releaseFolder) {
				CreateNoWindow = false,
				WindowStyle = ProcessWindowStyle.Normal,
			};
			Process.Start(si);
		}

		public static async Task InitEgretProject(Project project = null) {
			if (project == null) {
				var projects = ProjectHelper.GetAllProjects();
				foreach (var p in projects) {
					if (ProjectHelper.IsEgretProject(p)) {
						await InitEgretProject(p);
					}
				}
			} else {
				// Only projects whose template is marked copied are initialized, so a newly added
				// project waits for CreateIfNeed.
				if (ProjectHelper.IsEgretProject(project) && SolutionSetting.Instance.Projects[project].TemplateCopied) {
					var property = project.Properties.Item("WebApplication.StartExternalURL");
					// Debug settings are written only while the external start URL is empty, so
					// values already set are kept.
					if (property?.Value == "") {
						var root = ProjectHelper.GetRootFolder(project);
						var startPage = "/launcher/index.html";
						if (File.Exists(Path.Combine(root, "template/index.html"))) {
							startPage = "/bin-debug/index.html";
						} else if (File.Exists(Path.Combine(root, @"launcher/index.html"))) {
							startPage = "/launcher/index.html";
						} else if (File.Exists(Path.Combine(root, "index.html"))) {
							startPage = "/index.html";
						}
						var port = project.Properties.Item("WebApplication.DevelopmentServerPort").Value;
						project.Properties.Item("WebApplication.StartPageUrl").Value = startPage;
						project.Properties.Item("WebApplication.StartExternalURL").Value = "http://localhost:" + port + startPage;
						project.Properties.Item("WebApplication.DebugStartAction").Value = 3;
						project.Properties.Item("WebApplication.AspNetDebugging").Value = "False";
					}
					await UpdateEgretCMD(project).HandleErrors("Update Egret CMD");

					AddTypeScriptWithinProject(project);

					if (NeedUpgrade(project)) {
						await UpgradeProject(project).HandleErrors("Upgrade Project");
					}
					FileSystemEventListeners.AddFileWatch(project);
				}
			}
		}

		public static Task UpdateEgretCMD(Project project) {
			var setting = SolutionSetting.Instance.Projects[project];
			return Task.Run(() => {
				// RootFolder is taken to end in one separator character, which is dropped. For
				// example, C:\game\ becomes C:\game.
				string root = setting.RootFolder.Remove(setting.RootFolder.Length - 1);
				string cmdPath = System.IO.Path.Combine(root, "egret.cmd");

				try {
					// The batch file forwards all of its arguments (%*) to the quoted Egret
					// command path and is written in the system default encoding.
					System.IO.File.WriteAllText(cmdPath, string.Format("\"{0}\" %*",EgretHost.EgretCmdPath), System.Text.Encoding.Default);
				} catch (Exception e) {
					Logger.Log(e);
				}
			});
		}

		static bool NeedCreate(Project project) {
			if (!ProjectHelper.IsEgretProject(project)) {
				return false;
			}
			var setting = SolutionSetting.Instance.Projects[project];
			return !setting.TemplateCopied;
		}

		static async Task CreateProject(Project project, string projectType = "", string version = "") {
			var setting = SolutionSetting.Instance.Projects[project];

			var root = setting.RootFolder.Remove(setting.RootFolder.Length - 1);
			// The flag is set before the create command runs, so InitEgretProject below sees it
			// and goes on to initialize.
			setting.TemplateCopied = true;
			await EgretHost.CreateProject(setting.RootFolder, project, projectType, "", version)
				.HandleErrors("CreateProject");
			await InitEgretProject(project);
		}
		public static void AddTypeScriptWithinProject(Project project) {
			
			string root = ProjectHelper.GetRootFolder(project);
			string projectPath = project.FullName;
			var doc = XDocument.Load(projectPath);
			// Items in the project file use the MSBuild namespace, so the lookup needs it to find
			// them.
			var projectTs = doc.Descendants(XName.Get("TypeScriptCompile", "http://schemas.microsoft.com/developer/msbuild/2003"));
			// Include paths are made absolute so they can be compared with the disk listing. The
			// comparison is exact string matching, so a difference in case or separators counts as
			// a different file.
			var projectTsFile = projectTs.Select(n => Path.Combine(root, n.Attribute("Include").Value));
			var allTs = Directory.GetFiles(root, "*.ts", SearchOption.AllDirectories);
			var needAdd = allTs.Except(projectTsFile);
			foreach (var ts in needAdd) {
				ProjectHelper.AddFileToActiveProject(ts, project);
			}
			// Project entries whose files are no longer on disk are removed.
			var needRemove = projectTsFile.Except(allTs);
			foreach (var ts in needRemove) {
				ProjectHelper.RemoveProjectItem(ts);
			}
		}

		static bool NeedUpgrade(Project project) {
			if (!ProjectHelper.IsEgretProject(project)) return false;
			var ver = project.GetEgretVersion();
			if (ver == null)
				return false;
			// Any difference from the host version causes an upgrade, including a host older than
			// the project. A project with no recorded version is never upgraded.
			if (ver != EgretHost.EgretVersion) {
				return true;
			}
			return false;
		}
		static Task UpgradeProject(Project project) {
			return EgretHost.UpgradeProject(ProjectHelper.GetRootFolder(project));
		}
		public static void StartEgretServer() {
			var projects = ProjectHelper.GetAllProjects();
			foreach (var project in projects) {
				if (ProjectHelper.IsEgretProject(project, true)) {
					var setting = SolutionSetting.Instance.Projects[project];
					var portStr = project.Properties.Item("WebApplication.DevelopmentServerPort").Value.ToString();
					// int.Parse throws if the port property is not a plain integer, which stops
					// the loop over the remaining projects.
					var port = int.Parse(portStr);
					var root = setting.RootFolder.Remove(setting.RootFolder.Length - 1);
					EgretHost.StartServer(port, root);
				}
			}
		}
	}
}
