/*
 * Reacts to a solution opening or a project being added by reloading solution settings, then
 * creating the Egret project if needed, then initialising or upgrading it. Both handlers run the
 * same three steps; the project-added one scopes them to the new project.
 */
using GarriDex.Tools.Proj;
using EnvDTE;
using EnvDTE80;
using System;

namespace GarriDex.Listeners
{
    class SolutionEventListeners
    {
        private static EnvDTE80.Events2 m_events;
        private static SolutionEvents m_solutionEvents;

        public static void Listen(DTE2 dte)
        {
            m_events = (Events2)dte.Events;
            m_solutionEvents = m_events.SolutionEvents;
            m_solutionEvents.Opened += m_solutionEvents_Opened;
            // Like the other listeners, each call subscribes both handlers again.
            m_solutionEvents.ProjectAdded += m_solutionEvents_ProjectAdded;
        }

        /// <summary>
        /// Settings are read first so both actions see them; InitEgretProject starts only after
        /// CreateIfNeed's task has completed.
        /// </summary>
        private static async void m_solutionEvents_ProjectAdded(EnvDTE.Project Project)
        {
            SolutionSetting.Instance.ReadSettings(Project);
            await ProjectActions.CreateIfNeed(Project).HandleErrors("Creating Project");
            await ProjectActions.InitEgretProject(Project).HandleErrors("Upgrade Project");
        }

        private static async void m_solutionEvents_Opened()
        {
            SolutionSetting.Instance.ReadSettings();
            await ProjectActions.CreateIfNeed().HandleErrors("Creating Project");
            await ProjectActions.InitEgretProject().HandleErrors("Upgrade Project");
        }
    }
}
