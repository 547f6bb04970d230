using System.Threading.Tasks;
using EnvDTE;

namespace GarriDex.Actions
{
    /// <summary>
    /// An .as item added rebuilds its Egret project.
    /// </summary>
    static class ActionScriptActions
    {
        public static Task AddActionScriptFile(ProjectItem item)
        {
            return TypeScriptActions.BuildProject(item.ContainingProject);
        }
    }
}
