/*
 * Loads and saves a settings object for each project in the solution, cached in one shared
 * dictionary keyed by the EnvDTE Project. Calling ReadSettings with no argument walks every
 * project from ProjectHelper and re-enters itself for each one. A project that throws is logged
 * and skipped, so the others still load. ReadSetting decides each entry from the project's root
 * folder and the presence of egretproject.json or egretProperties.json. SaveSettings writes JSON
 * back only for entries flagged as Egret projects. RemoveSetting detaches the settings file from
 * the project and deletes it from disk.
 */
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using GarriDex.Helpers;

namespace GarriDex.Tools.Proj
{
    internal class SolutionSetting
    {
        public const string ProjectSettingFileName = "egretproject.json";
        public const string ProjectPropFileName = "egretProperties.json";

        #region Singleton
        public static readonly SolutionSetting Instance = new SolutionSetting();

        private SolutionSetting()
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// Null until the first ReadSettings call creates it, so SaveSettings must not run before
        /// ReadSettings.
        /// </summary>
        public Dictionary<Project, ProjectSetting> Projects
        {
            private set;
            get;
        }
        #endregion

        #region Get/Set
        public void ReadSettings(Project project = null)
        {
            if (Projects == null)
            {
                Projects = new Dictionary<Project, ProjectSetting>();
            }

            if (project == null)
            {
                foreach (var p in ProjectHelper.GetAllProjects())
                {
                    try
                    {
                        this.ReadSettings(p);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
            }
            else
            {
                // Assigning through the indexer means re-reading a project replaces its entry
                // instead of throwing on a duplicate key.
                Projects[project] = ReadSetting(project);
            }
        }

        public void SaveSettings()
        {
            foreach (var ps in Projects.Values)
            {
                if (ps == null || ps.IsEgretProject == false)
                {
                    continue;
                }

                // RootFolder comes from ReadSetting; non-Egret entries carry an empty root, which
                // is why they are skipped above.
                var file = Path.Combine(ps.RootFolder, ProjectSettingFileName);
                var json = JsonConvert.SerializeObject(ps);
                File.WriteAllText(file, json);
            }
        }

        public void RemoveSetting(Project project)
        {
            var root = ProjectHelper.GetRootFolder(project);
            var file = Path.Combine(root, ProjectSettingFileName);
            // The item is removed from the project before the file is deleted from disk, and the
            // delete runs only if the file still exists.
            ProjectHelper.RemoveProjectItem(file);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Returns one of three results. A non-Egret project or blank root gives an empty root and
        /// IsEgretProject false. An existing egretproject.json is deserialized. A folder with only
        /// egretProperties.json yields a new Egret setting with TemplateCopied set to true.
        /// </summary>
        private static ProjectSetting ReadSetting(Project project)
        {
            var root = ProjectHelper.GetRootFolder(project);
            var isEgret = ProjectHelper.IsEgretProject(project, false);
            if (isEgret == false || string.IsNullOrWhiteSpace(root))
            {
                return new ProjectSetting()
                {
                    RootFolder = string.Empty,
                    IsEgretProject = false
                };
            }

            var file = Path.Combine(root, ProjectSettingFileName);
            var fileProps = Path.Combine(root, ProjectPropFileName);

            if (File.Exists(file))
            {
                var json = File.ReadAllText(file);
                var p = JsonConvert.DeserializeObject<ProjectSetting>(json);
                // The current root overrides whatever the file held, so a moved project still
                // saves to the right folder.
                p.RootFolder = root;

                return p;
            }

            
            else if (File.Exists(fileProps))
            {
                return new ProjectSetting()
                {
                    RootFolder = root,
                    IsEgretProject = true,
                    TemplateCopied = true
                };
            }

            // The project passed IsEgretProject, but neither file exists, so it is still reported
            // as not an Egret project.
            return new ProjectSetting()
            {
                RootFolder = root,
                IsEgretProject = false
            };
        }
        #endregion
    }
}
