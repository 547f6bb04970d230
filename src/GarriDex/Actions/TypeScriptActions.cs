using System.IO;
using System.Threading.Tasks;
using EnvDTE;
using GarriDex.Helpers;

namespace GarriDex.Actions
{
    /// <summary>
    /// A .ts item added, removed or renamed, or a .ts document saved with build on save on, rebuilds
    /// its Egret project.
    /// </summary>
    static class TypeScriptActions
    {
        public static Task AddTypeScriptFile(ProjectItem item)
        {
            return BuildProject(item.ContainingProject);
        }

        public static Task RemovedTypeScriptFile(ProjectItem item)
        {
            return BuildProject(item.ContainingProject);
        }

        public static Task RenamedTypeScriptFile(ProjectItem item)
        {
            return BuildProject(item.ContainingProject);
        }

        public static Task ModifiedTypeScriptFile(Document document)
        {
            if (!Properties.Settings.Default.BuildOnSave || Path.GetExtension(document.FullName) != ".ts")
            {
                return Task.CompletedTask;
            }
            return BuildProject(document.ProjectItem?.ContainingProject);
        }

        /// <summary>
        /// Builds are queued by root folder, so a burst of events builds each project once.
        /// </summary>
        internal static Task BuildProject(Project project)
        {
            if (project == null || !ProjectHelper.IsEgretProject(project))
            {
                return Task.CompletedTask;
            }
            var root = ProjectHelper.GetRootFolder(project);
            return TaskQ.Run("BuildProject", () => EgretHost.BuildProject(root), root, Resources.EgretBuilding);
        }
    }
}
