/*
 * Collapses the Solution Explorer tree under each selected item, recursively, while leaving the
 * solution node and project nodes expanded. Collapse stores the tool window in a static field that
 * the other methods read, so it must run first. For each selected item, UI is suppressed, the item
 * is selected, its subtree is walked, and the item is selected again before UI is restored.
 */
using System;
using System.Linq;
using EnvDTE; //DTE;
using EnvDTE80; //DTE2
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace GarriDex.Helpers
{
    class SolutionExplorerHelper
    {
        #region Fields
        static UIHierarchy SolutionExplorer;
        #endregion

        #region Methods

        #region Collapse()
        public static void Collapse()
        {
            SolutionExplorer = GarriDexPackage.DTE.ToolWindows.SolutionExplorer;
            CollapseHierarchy();
        }
        #endregion

        #region CollapseHierarchy()
        static void CollapseHierarchy()
        {
            // GetSelectedUIHierarchy
            object[] objects = GetSelectedUIHierarchy(SolutionExplorer);

            // With nothing selected, nothing is collapsed.
            if (objects == null || objects.Length == 0)
                return;

            UIHierarchyItem hierarchyItem;

            foreach (object eachObject in objects)
            {
                if (eachObject is UIHierarchyItem)
                {
                    hierarchyItem = eachObject as UIHierarchyItem;

                    if (hierarchyItem != null)
                    {
                        hierarchyItem.DTE.SuppressUI = true;

                        // Sets focus on the given item.
                        hierarchyItem.Select(vsUISelectionType.vsUISelectionTypeSelect);

                        ProcessHierarchy(hierarchyItem);

                        hierarchyItem.Select(vsUISelectionType.vsUISelectionTypeSelect);

                        hierarchyItem.DTE.SuppressUI = false;
                    }
                }
            }
        }
        #endregion

        #region GetSelectedUIHierarchy(UIHierarchy solutionExplorer)
        static object[] GetSelectedUIHierarchy(UIHierarchy solutionExplorer)
        {
            return solutionExplorer.SelectedItems as object[];
        }
        #endregion

        #region ProcessHierarchy(UIHierarchyItem item)
        static void ProcessHierarchy(UIHierarchyItem item)
        {
            // Each item is tried both before and after its children are visited. The second
            // attempt catches a parent that is still expanded once its subtree has been walked.
            CollapseHierarchyItem(item);

            // If item has children...
            foreach (UIHierarchyItem childItem in item.UIHierarchyItems)
            {
                ProcessHierarchy(childItem);
            }

            CollapseHierarchyItem(item);
        }
        #endregion

        #region CollapseHierarchyItem(UIHierarchyItem item)
        static void CollapseHierarchyItem(UIHierarchyItem item)
        {
            // Avoid solution and projects
            if ((item.UIHierarchyItems.Expanded == false) ||
                (item.Object is Solution) ||
                (item.UIHierarchyItems.Expanded == false))
            {
                return;
            }

            Project projectItem = item.Object as Project;

            if (projectItem == null)
            {
                item.UIHierarchyItems.Expanded = false;
                //necessary to get collapse+expand
                //required, because of setting everything back a step after each parent item has been collapsed

                if (item.UIHierarchyItems.Expanded == false)
                    return;

                // If setting Expanded to false did not take, the item is selected and the Solution
                // Explorer's default action is run on it as a second attempt.
                item.Select(vsUISelectionType.vsUISelectionTypeSelect);
                SolutionExplorer.DoDefaultAction();
            }
        }
        #endregion

        #endregion
    }
}
