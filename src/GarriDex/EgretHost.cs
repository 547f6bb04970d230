/*
 * Drives the egret command-line tool from the IDE: it finds egret.cmd, runs create, build,
 * publish, upgrade, info, versions and startserver through it, and logs each command's output.
 * Commands that change files take a file list of the project folder before and after the run and
 * pass both to ApplyFileChanges, which adds new files to the project and removes entries whose
 * files are gone. GetVersion must run before EgretVersion or EgretVersions are read; until then
 * the version is null and the list is empty. The tool path, version and version list are cached in
 * static fields, and the running servers are kept in a dictionary keyed by port.
 */
using GarriDex.Commands;
using GarriDex.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarriDex
{
    class EgretHost
    {
        /// <summary>
        /// Used as the version when the info output cannot be parsed.
        /// </summary>
        public const string EgretVersionInTool = "1.5.5";
        /// <summary>
        /// Filled on the first read of EgretCmdPath and never reset, so later changes to PATH are
        /// not seen.
        /// </summary>
        static string _egretPath = null;
        static string _egretVersion = null;
        /// <summary>
        /// Versions appends to this list and nothing here clears it, so entries build up across
        /// calls.
        /// </summary>
        static List<EgretVersionInfo> _egretVersions = new List<EgretVersionInfo>();

        /// <summary>
        /// Runs egret create into a sibling temp folder, then moves the generated files into
        /// projectFolder. For example, "C:\Games\App\" becomes "C:\Games\App" with temp folder
        /// "C:\Games\App-egret-temp". An empty type, runtime or version leaves its flag out of the
        /// arguments.
        /// </summary>
        public async static Task<ProcessResult> CreateProject(string projectFolder, EnvDTE.Project project = null, string type = "", string runtime = "", string version = "")
        {
            // Must run before the suffix is added; otherwise "App\" would give "App\-egret-temp",
            // a folder inside the project.
            projectFolder = SafeDirName(projectFolder);
            var projectFolderTemp = projectFolder + "-egret-temp";
            // Taken before the tool runs, so ApplyFileChanges can tell which files the create
            // added; a folder that does not exist yet gives an empty list.
            var filesExist = GetAllFiles(projectFolder);

            Logger.Log(string.Format(Resources.LogCreateProject, projectFolder));

            var args = string.Format("create \"{0}\" {1} {2} {3}", projectFolderTemp,
                 type == "" ? "" : "--type " + type,
                 runtime == "" ? "" : "--runtime " + runtime,
                 version == "" ? "" : "--egretversion " + version
             );

            // The result is not checked, so the move and the project update run even when the tool
            // fails.
            var result = await Execute(args, projectFolder);

            // A failed create may leave no temp folder; an empty one lets the steps below go on.
            Directory.CreateDirectory(projectFolderTemp);
            //move back
            foreach (var file in Directory.GetFiles(projectFolderTemp, "*.*", SearchOption.AllDirectories))
            {
                try
                {
                    // Maps each temp path to the same relative path under the project folder.
                    var fileNew = file.Replace(projectFolderTemp, projectFolder);
                    var dir = Path.GetDirectoryName(fileNew);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    // File.Move throws if the target already exists, so a file already in the
                    // project folder stays as it was and the generated copy is deleted with the
                    // temp folder.
                    File.Move(file, fileNew);
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(file);
                    // existing files [important in `新建包` .vs .build]
                }
            }

            //remove temp dir
            Directory.Delete(projectFolderTemp, true);


            // Runs before the second file list is taken, so any file it writes counts as new.
            CreateWizardCommand.CreateWebConfig(projectFolder);
            var filesNew = GetAllFiles(projectFolder);

            // The project is passed in explicitly so the added files go to the project being
            // created, not whichever project is active. Without one (the create wizard, whose
            // project file lists the files itself) no project is changed.
            if (project != null)
            {
                ApplyFileChanges(filesExist, filesNew, project);

                project.Save("");
            }

            return result;
        }

        /// <summary>
        /// Follows the same steps as BuildProject, with -e added; no project is passed, so changes
        /// go to the active project.
        /// </summary>
        public async static Task<ProcessResult> BuildEngine(string projectFolder)
        {
            projectFolder = SafeDirName(projectFolder);
            Logger.Log(string.Format(Resources.LogBuildProjectEngine, projectFolder));

            var args = string.Format(@"build ""{0}"" -e -sourcemap", projectFolder);
            var filesExist = GetAllFiles(projectFolder);

            var result = await Execute(args, projectFolder);

            var filesNew = GetAllFiles(projectFolder);
            ApplyFileChanges(filesExist, filesNew);

            return result;
        }

        public async static Task<ProcessResult> BuildProject(string projectFolder)
        {
            projectFolder = SafeDirName(projectFolder);
            Logger.Log(string.Format(Resources.LogBuildProject, projectFolder));

            var args = string.Format(@"build ""{0}"" -sourcemap", projectFolder);
            var filesExist = GetAllFiles(projectFolder);

            var result = await Execute(args, projectFolder);

            var filesNew = GetAllFiles(projectFolder);
            ApplyFileChanges(filesExist, filesNew);

            return result;
        }

        /// <summary>
        /// Unlike the build commands, takes no file lists, so files written by publish are not
        /// added to the project.
        /// </summary>
        public async static Task<ProcessResult> PublishProject(string projectFolder)
        {
            projectFolder = SafeDirName(projectFolder);
            Logger.Log(string.Format(Resources.LogPublishProject, projectFolder));

            var args = string.Format(@"publish ""{0}""", projectFolder);
            return await Execute(args, projectFolder);
        }

        public async static Task<ProcessResult> UpgradeProject(string projectFolder)
        {
            projectFolder = SafeDirName(projectFolder);
            Logger.Log(string.Format(Resources.LogUpgradeProject, projectFolder));

            var args = string.Format(@"upgrade ""{0}""", projectFolder);
            var result = await Execute(args, projectFolder).HandleErrors("Upgared Project");
            await EgretHost.BuildEngine(projectFolder).HandleErrors("Build Project");
            // EgretVersion is the cached value from GetVersion; it is not read again after the
            // upgrade.
            Logger.Log(string.Format(Resources.LogUpgradedTo, projectFolder, EgretHost.EgretVersion));
            return result;
        }

        /// <summary>
        /// Removes one trailing backslash only: "C:\a\\" becomes "C:\a\". A trailing forward slash
        /// is kept, and null or empty input is returned unchanged.
        /// </summary>
        private static string SafeDirName(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.EndsWith("\\")) return path;
            return path.Remove(path.Length - 1);
        }

        /// <summary>
        /// Any exception, such as a missing folder, gives an empty array, so every later file
        /// counts as new.
        /// </summary>
        private static string[] GetAllFiles(string projectFolder)
        {
            try
            {
                return Directory.GetFiles(projectFolder, "*.*", SearchOption.AllDirectories);
            }
            catch
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Paths are matched by exact, case-sensitive string equality. For example, before {a.js,
        /// b.ts} and after {b.ts, c.js}: c.js is added, b.ts is added as TypeScriptCompile if it is
        /// not already an item, and a.js is removed. An error on one file is logged and the other
        /// files go on.
        /// </summary>
        private static void ApplyFileChanges(string[] filesExist, string[] newFiles, EnvDTE.Project project = null)
        {
            // The active project is looked up once, before either loop runs.
            project = project ?? ProjectHelper.GetActiveProject();

            Parallel.ForEach(newFiles, file =>
            {
                try
                {
                    var isTypescript = file.EndsWith(".ts");
                    // A .ts file is checked even if it existed before, so it can still be added
                    // with the TypeScriptCompile item type.
                    if (filesExist.Contains(file) && !isTypescript) return;

                    //Egret 1.x egret-manifest.json
                    //Egret 2.x ts
                    var item = ProjectHelper.GetProjectItem(file);
                    // A file that already has a project item is skipped, so no item is added
                    // twice.
                    if (item != null) return;

                    ProjectHelper.AddFileToActiveProject(file, project, isTypescript ? "TypeScriptCompile" : null);

                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            });

            Parallel.ForEach(filesExist, file =>
            {
                try
                {
                    if (newFiles.Contains(file)) return;
                    ProjectHelper.RemoveProjectItem(file);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            });
        }


        public static List<EgretVersionInfo> EgretVersions
        {
            get
            {
                return _egretVersions;
            }
        }

        /// <summary>
        /// Reads lines such as "Egret Engine 2.0.5 C:\egret\2.0.5", which give Version "2.0.5" and
        /// Root "C:\egret\2.0.5". Lines that do not match are ignored, and a null result gives no
        /// entries.
        /// </summary>
        public async static Task Versions()
        {
            var pResult = await Execute("versions").HandleErrors("Print Egret Versions");
            var lines = (pResult?.Output ?? "").Split('\n');
            var regEgret = new System.Text.RegularExpressions.Regex(@"Egret Engine ((?:\d+\.){2}\d+) (.+)");
            foreach (var line in lines)
            {
                var m = regEgret.Match(line ?? "");
                if (m != null && m.Success)
                {
                    var info = new EgretVersionInfo
                    {
                        Version = m.Groups[1].Value,
                        Root = m.Groups[2].Value
                    };
                    _egretVersions.Add(info);
                }
            }
        }

        public async static Task GetVersion()
        {
            var pResult = await Execute("info").HandleErrors("Print Egret Info");
            string version = null, root = null;
            // Group 1 is the first x.y.z number in the output. The greedy [\S\s]* goes on to the
            // last installation-path label, in English or the localized form, and group 2 takes
            // the rest of that line; Trim removes a trailing carriage return.
            var regEgret = new System.Text.RegularExpressions.Regex(@"((?:\d+\.){2}\d+)[\S\s]*(?:(?:Egret installation path\: )|(?:Egret安装路径：))(.*)");
            var m = regEgret.Match(pResult?.Output ?? "");
            if (m != null && m.Success)
            {
                version = m.Groups[1].Value;
                root = m.Groups[2].Value.Trim();
            }
            Logger.Log(string.Format(Resources.LogEgretVersion, version));
            // A null version means the output did not match, so the built-in version is used.
            _egretVersion = version ?? EgretVersionInTool;
            await EgretHost.Versions();
            // If the versions command listed nothing, the installed version from info becomes the
            // only entry.
            if (EgretVersions.Count == 0 && version != null)
            {
                _egretVersions.Add(new EgretVersionInfo { Version = version, Root = root });
            }
        }

        // Read and changed from the caller's thread and from each server's worker thread.
        static ConcurrentDictionary<int, Process> Servers = new ConcurrentDictionary<int, Process>();

        /// <summary>
        /// Keeps one server process per port: a live process on the port makes the call return,
        /// while an exited one is replaced. A worker thread waits for the process to exit and then
        /// drops its entry.
        /// </summary>
        public static void StartServer(int port, string folder)
        {
            if (Servers.ContainsKey(port))
            {
                //process was running
                var process = Servers[port];
                if (!process.HasExited)
                {
                    return;
                }
            }

            var args = string.Format("startserver -serveronly -sourcemap --port {0}", port);
            var startInfo = new ProcessStartInfo(EgretCmdPath, args)
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = folder
            };
            var serverProcess = new Process
            {
                StartInfo = startInfo
            };
            // The process starts before its entry is added, so a second call for the same port
            // right away finds a started process.
            serverProcess.Start();
            Servers[port] = serverProcess;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                serverProcess.WaitForExit();
                Servers.TryRemove(port, out var exited);
            });
        }

        /// <summary>
        /// Kills every server still running, then empties the dictionary.
        /// </summary>
        public static void StopServers()
        {
            if (Servers.Count == 0) return;
            foreach (var process in Servers.Values)
            {
                // Killed, not only closed, so the server stops and frees its port.
                if (!process.HasExited) process.Kill();
            }
            Servers.Clear();
        }

        public static string EgretVersion
        {
            get
            {
                return _egretVersion;
            }
        }

        /// <summary>
        /// A null workDir becomes an empty string, so the process starts in the current directory.
        /// The output is written to the log before the result is returned.
        /// </summary>
        private async static Task<ProcessResult> Execute(string args, string workDir = null)
        {
            var startInfo = new ProcessStartInfo(EgretCmdPath, args)
            {
                WorkingDirectory = workDir ?? string.Empty,
            };
            var result = await startInfo.ExecuteAsync()
                .HandleErrors("running task");
            Logger.Log(result.Output);
            return result;
        }

        /// <summary>
        /// Searches the PATH entries in order and takes the first folder that contains egret.cmd.
        /// If none does, it falls back to Resources\egret.cmd beside this assembly without checking
        /// that it exists. The result is cached in both cases.
        /// </summary>
        public static string EgretCmdPath
        {
            get
            {
                if (_egretPath != null) return _egretPath;

                //1. try environment
                var strPath = System.Environment.GetEnvironmentVariable("PATH");
                // An empty entry combines to the bare name "egret.cmd", which File.Exists checks
                // against the current directory.
                var paths = strPath.Split(';');
                foreach (var path in paths)
                {
                    var file = string.Empty;
                    try
                    {
                        // Path.Combine throws on entries with invalid path characters; those
                        // entries are skipped.
                        file = Path.Combine(path, "egret.cmd");
                    }
                    catch
                    {
                        continue;
                    }
                    if (File.Exists(file))
                    {
                        // Left unquoted: ProcessStartInfo takes a path containing spaces as a
                        // single file name.
                        _egretPath = file;
                        return _egretPath;
                    }
                }

                //2. local
                var root = Path.GetDirectoryName(typeof(EgretHost).Assembly.Location);
                _egretPath = Path.Combine(root, @"Resources\egret.cmd");
                return _egretPath;
            }
        }

    }

}
