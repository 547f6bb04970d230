using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using GarriDex.Tools.Proj;

namespace GarriDex.Helpers
{
    /// <summary>
    /// Finds the solution's projects and items through the DTE, and adds and removes project items.
    /// </summary>
    static class ProjectHelper
    {
        public static Project GetActiveProject()
        {
            return GetSelectedProjects().FirstOrDefault();
        }

        public static IEnumerable<Project> GetSelectedProjects()
        {
            return (GarriDexPackage.DTE.ActiveSolutionProjects as Array ?? new object[0]).OfType<Project>();
        }

        public static IEnumerable<Project> GetAllProjects()
        {
            return GarriDexPackage.DTE.Solution.Projects.OfType<Project>();
        }

        /// <summary>
        /// The project's folder with a trailing separator, or "" where the project has none.
        /// </summary>
        public static string GetRootFolder(Project project)
        {
            return project.Properties?.Item("FullPath").Value as string ?? "";
        }

        /// <summary>
        /// A C# project; with checkSetting, also one whose settings say it is an Egret project.
        /// </summary>
        public static bool IsEgretProject(Project project, bool checkSetting = true)
        {
            if (!string.Equals(project.Kind, GuidList.guidCSharpProjectString, StringComparison.OrdinalIgnoreCase)) return false;
            if (!checkSetting) return true;
            ProjectSetting setting = null;
            return SolutionSetting.Instance.Projects?.TryGetValue(project, out setting) == true && setting.IsEgretProject;
        }

        public static ProjectItem GetProjectItem(string path)
        {
            return GarriDexPackage.DTE.Solution.FindProjectItem(path);
        }

        /// <summary>
        /// Adds the file to the project, the active one where none is given, with the item type when
        /// one is given.
        /// </summary>
        public static ProjectItem AddFileToActiveProject(string path, Project project = null, string itemType = null)
        {
            project = project ?? GetActiveProject();
            var item = project.ProjectItems.AddFromFile(path);
            if (itemType != null)
            {
                item.Properties.Item("ItemType").Value = itemType;
            }
            return item;
        }

        /// <summary>
        /// Takes the file's item out of its project; the file stays.
        /// </summary>
        public static void RemoveProjectItem(string path)
        {
            GetProjectItem(path)?.Remove();
        }
    }
}
