using GarriDex.Tools.Proj;
using EnvDTE;
using EnvDTE80;
using System;

namespace GarriDex.Listeners
{
    class ProjectEventListeners
    {
        private static EnvDTE80.Events2 m_events;
        private static EnvDTE.ProjectsEvents m_projectEvents;
        private static EnvDTE.BuildEvents m_buildEvents;

        /// <summary>
        /// Runs after every build, whatever its scope or action, including a clean or a failed
        /// build.
        /// </summary>
        private static void BuildEvents_OnBuildDone(vsBuildScope Scope, vsBuildAction Action)
        {
            ProjectActions.StartEgretServer();
        }

        private static void BuildEvents_OnBuildBegin(vsBuildScope Scope, vsBuildAction Action)
        {
           
        }

        private static void m_projectEvents_ItemAdded(Project Project)
        {
        }
    }
}
