/*
 * Routes file-level Visual Studio events to language-specific actions chosen by file extension.
 * Listen first fills three extension-keyed tables (added, removed, renamed), then subscribes the
 * handlers. Each handler reads the item's path, looks up its extension and awaits the matching
 * action wrapped in HandleErrors. A rename runs the removed-name's rename action and then the add
 * path for the new name. Saved documents bypass the tables and always go to the TypeScript modify
 * action.
 */
using GarriDex.Tools;
using System;
using System.Collections.Generic;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using System.IO;
using System.Threading.Tasks;
using GarriDex.Tools.Proj;
using Microsoft.VisualStudio.Shell.Interop;
using GarriDex.Actions;

namespace GarriDex.Listeners
{
    internal class ProjectItemEventListeners
    {
        private static EnvDTE80.Events2 m_events;

        private static ProjectItemsEvents m_projectItemsEvents;
        
        private static DocumentEvents m_docEvents;

        /// <summary>
        /// Keys are extensions with the leading dot, as Path.GetExtension returns them; the default
        /// comparer is case-sensitive, so ".TS" finds no entry.
        /// </summary>
        private static Dictionary<string, Func<ProjectItem, Task>> FileAddedActions = null;
        private static Dictionary<string, Func<ProjectItem, Task>> FileRemovedActions = null;
        private static Dictionary<string, Func<ProjectItem, Task>> FileRenamedActions = null;

        /// <summary>
        /// The tables are built before any handler is subscribed, so no event can see them still
        /// null. Calling this again replaces the tables but subscribes each handler once more.
        /// </summary>
        public static void Listen(DTE2 dte)
        {
            FileAddedActions = new Dictionary<string, Func<ProjectItem, Task>>
            {
                { ".ts", AddTypeScriptFile },
                { ".as", AddAS3File }
            };
            FileRemovedActions = new Dictionary<string, Func<ProjectItem, Task>> { { ".ts", RemovedTypeScriptFile } };
            FileRenamedActions = new Dictionary<string, Func<ProjectItem, Task>> { { ".ts", RenamedTypeScriptFile } };

            m_events = (Events2)dte.Events;
            m_projectItemsEvents = m_events.ProjectItemsEvents;
            m_docEvents = m_events.DocumentEvents;
            m_projectItemsEvents.ItemAdded += m_projectItemsEvents_ItemAdded;
            m_projectItemsEvents.ItemRemoved += m_projectItemsEvents_ItemRemoved;
            m_projectItemsEvents.ItemRenamed += m_projectItemsEvents_ItemRenamed;
            m_docEvents.DocumentSaved += m_docEvents_DocumentSaved;
        }

        /// <summary>
        /// Every saved document is passed on, whatever its extension.
        /// </summary>
        private static void m_docEvents_DocumentSaved(Document doc)
        {
            TypeScriptActions.ModifiedTypeScriptFile(doc);
        }

        /// <summary>
        /// The rename table is chosen by the old extension, then the add table by the new one.
        /// Renaming "a.ts" to "a.as" runs RenamedTypeScriptFile, then AddAS3File.
        /// </summary>
        private static async void m_projectItemsEvents_ItemRenamed(ProjectItem item, string OldName)
        {
            string extension = Path.GetExtension(OldName);
            if(FileRenamedActions.ContainsKey(extension))
            {
                await FileRenamedActions[extension](item).HandleErrors("Item rename");
            }

            // Not awaited: the add handler is async void, so it starts here and finishes on its
            // own.
            m_projectItemsEvents_ItemAdded(item);
        }

        private static async void m_projectItemsEvents_ItemRemoved(ProjectItem item)
        {
            // FileNames is indexed from 1 in the DTE model, so 1 is the item's first file path.
            string fileName = item.FileNames[1];

            if (fileName == null)
                return;

            string extension = Path.GetExtension(fileName);

            if (FileRemovedActions.ContainsKey(extension))
            {
                await FileRemovedActions[extension](item).HandleErrors("Item remove");
            }
        }

        /// <summary>
        /// Items whose extension is missing from the table, such as ".cs", are ignored.
        /// </summary>
        private static async void m_projectItemsEvents_ItemAdded(ProjectItem item)
        {
            string fileName = item.FileNames[1];

            if (fileName == null)
                return;

            string extension = Path.GetExtension(fileName);
            
            if(FileAddedActions.ContainsKey(extension))
            {
                await FileAddedActions[extension](item).HandleErrors("Add new items");
            }
        }

        private static Task AddAS3File(ProjectItem item)
        {
            return ActionScriptActions.AddActionScriptFile(item);
        }
        private static Task AddTypeScriptFile(ProjectItem item)
        {
            return TypeScriptActions.AddTypeScriptFile(item);
        }

        private static Task RemovedTypeScriptFile(ProjectItem item)
        {
            return TypeScriptActions.RemovedTypeScriptFile(item);
        }

        private static Task RenamedTypeScriptFile(ProjectItem item)
        {
            return TypeScriptActions.RenamedTypeScriptFile(item);
        }
    }
}
