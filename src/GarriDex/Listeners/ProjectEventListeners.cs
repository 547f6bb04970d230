/*
 * Subscribes to Visual Studio project and build events through the DTE automation object, and
 * after each build finishes it asks ProjectActions to start the Egret server.
 */
using GarriDex.Tools.Proj;
using EnvDTE;
using EnvDTE80;
using System;

namespace GarriDex.Listeners
{
    class ProjectEventListeners
    {
        /// <summary>
        /// Kept in static fields so the event source objects stay referenced for as long as the
        /// handlers are attached; a local that gets collected would stop the events from firing.
        /// </summary>
        private static EnvDTE80.Events2 m_events;
        private static EnvDTE.ProjectsEvents m_projectEvents;
        private static EnvDTE.BuildEvents m_buildEvents;

        /// <summary>
        /// Each call attaches the handlers again, so calling it twice makes each build start the
        /// server twice.
        /// </summary>
        public static void Listen(DTE2 dte)
        {
            m_events = (Events2)dte.Events;
            m_projectEvents = m_events.ProjectsEvents;
            m_buildEvents = m_events.BuildEvents;
            m_projectEvents.ItemAdded += m_projectEvents_ItemAdded;
            m_buildEvents.OnBuildBegin += BuildEvents_OnBuildBegin;
            m_buildEvents.OnBuildDone += BuildEvents_OnBuildDone;
        }

        /// <summary>
        /// Runs whatever the build scope or action was, including a clean.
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
