/*
 * Watches each project's root folder for .ts file events and keeps the IDE project in step with
 * the disk. Projects whose src files changed are then rebuilt. One watcher per root folder is kept
 * in a static dictionary, and all watchers feed one shared QueueScheduler. Created, changed and
 * deleted events are queued with a 500 ms delay, while renames are handled directly after their
 * own 500 ms delay. QueueScheduler keeps entries ordered by due time and drains them on a
 * thread-pool worker, collecting changed projects and building each distinct one once the queue is
 * empty.
 */
using GarriDex.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarriDex.Listeners
{
    public class FileSystemEventListeners
    {
        static Dictionary<string, FileSystemWatcher> watchers = new Dictionary<string, FileSystemWatcher>();

        static QueueScheduler scheduler = new QueueScheduler();

        public static void AddFileWatch(EnvDTE.Project Project)
        {
            var root = ProjectHelper.GetRootFolder(Project);
            // A root that is already watched is re-enabled rather than given a second watcher.
            // Repeated calls for the same folder therefore share one watcher and its handlers.
            if (watchers.ContainsKey(root))
            {
                watchers[root].EnableRaisingEvents = true;
                return;
            }
            var watcher = new FileSystemWatcher();
            watcher.Path = root;
            watcher.NotifyFilter = NotifyFilters.FileName
                                 | NotifyFilters.DirectoryName
                                 | NotifyFilters.LastWrite;
            watcher.Filter = "*.ts";
            watcher.IncludeSubdirectories = true;

            // Checked on every event. An empty root folder, or a throw from the project lookup,
            // counts as an unloaded project, and the event is dropped.
            Func<bool> unwatchIfProjectUnload = () =>
                {
                    try
                    {
                        root = ProjectHelper.GetRootFolder(Project);
                        return root == "";
                    }
                    catch
                    {
                        watcher.EnableRaisingEvents = false; // for dispose
                        return true;
                    }
                };

            FileSystemEventHandler handler = (object source, FileSystemEventArgs e) =>
            {
                if (unwatchIfProjectUnload()) return;
                scheduler.Queue(Project, e, 500);
            };
            watcher.Created += handler;
            watcher.Changed += handler;
            watcher.Deleted += handler;

            RenamedEventHandler renamedHandler = (object source, RenamedEventArgs e) =>
            {
                if (unwatchIfProjectUnload()) return;
                // After the delay, a rename whose new path is already in the project is ignored.
                // Otherwise the old item is deleted, the new path is added and the project is
                // saved, so the item follows the file.
                Task.Delay(500).ContinueWith(t =>
                {
                    if (ProjectHelper.GetProjectItem(e.FullPath) != null) return;
                    var oldItem = ProjectHelper.GetProjectItem(e.OldFullPath);
                    if (oldItem != null)
                    {
                        oldItem.Delete();
                    }
                    ProjectHelper.AddFileToActiveProject(e.FullPath, Project);
                    Project.Save();
                });
            };
            watcher.Renamed += renamedHandler;
            watchers[root] = watcher;
            watcher.EnableRaisingEvents = true;
        }
    }

    /// <summary>
    /// Holds file events ordered by due time, with at most one worker draining them. State.Running
    /// means a worker is active, and Pending means the next Queue call must start one.
    /// </summary>
    public class QueueScheduler
    {
        enum State
        {
            Running,
            Pending
        }
        List<Tuple<EnvDTE.Project, FileSystemEventArgs, DateTime>> queue = new List<Tuple<EnvDTE.Project, FileSystemEventArgs, DateTime>>();
        State CurrentState = State.Pending;

        List<EnvDTE.Project> ChangedProjects = new List<EnvDTE.Project>();
        public void Queue(EnvDTE.Project project, FileSystemEventArgs args, int delay = 0)
        {
            var task = new Tuple<EnvDTE.Project, FileSystemEventArgs, DateTime>(project, args, DateTime.Now.AddMilliseconds(delay));
            // Watcher threads and the worker share the queue and the state, so both are used under
            // the queue's lock.
            lock (queue)
            {
                // A new entry goes before the first entry due strictly later, so entries with
                // equal due times keep their arrival order. For example, with entries due at 10
                // and 20 ms, a new one due at 20 is placed after the existing 20, at the end.
                var index = queue.FindIndex((Tuple<EnvDTE.Project, FileSystemEventArgs, DateTime> t) =>
                {
                    if (t.Item3 > task.Item3) return true;
                    return false;
                });
                queue.Insert(index < 0 ? queue.Count : index, task);
                // A running worker will reach the new entry by itself, so no second worker is
                // started.
                if (CurrentState == State.Running) return;
                CurrentState = State.Running;
            }
            ThreadPool.QueueUserWorkItem(_ =>
                {
                    Run();
                });
        }

        void Run()
        {
            Tuple<EnvDTE.Project, FileSystemEventArgs, DateTime> nextTask;
            while (true)
            {
                lock (queue)
                {
                    // Pending is set under the lock that Queue reads it under, so an entry queued
                    // once the queue is empty starts a new worker.
                    if (queue.Count == 0)
                    {
                        CurrentState = State.Pending;
                        break;
                    }
                    nextTask = queue[0];
                    if (nextTask == null)
                    {
                        queue.RemoveAt(0);
                        continue;
                    }
                }
                // The worker sleeps outside the lock until the head entry is due, so Queue can
                // still insert meanwhile. The head is read again afterwards because an entry due
                // earlier may have been inserted in front of it.
                var wait = nextTask.Item3 - DateTime.Now;
                if (wait > TimeSpan.Zero)
                {
                    System.Threading.Thread.Sleep(wait);
                }
                lock (queue)
                {
                    if (queue.Count == 0) return;
                    nextTask = queue[0];
                    queue.RemoveAt(0);
                }
                // Renamed events never arrive here, since only the created, changed and deleted
                // handlers queue entries.
                if (nextTask.Item2.ChangeType == WatcherChangeTypes.Deleted)
                {
                    this.HandleFileDelete(nextTask.Item1, nextTask.Item2);
                }
                else if (nextTask.Item2.ChangeType == WatcherChangeTypes.Created)
                {
                    this.HandleFileCreate(nextTask.Item1, nextTask.Item2);
                }
                else if (nextTask.Item2.ChangeType == WatcherChangeTypes.Changed)
                {
                    this.AddChangeProject(nextTask.Item1, nextTask.Item2.FullPath);
                }
            }
            // Builds start only after the queue has emptied. A burst of edits to one project
            // therefore adds it several times, and Distinct reduces that to a single build.
            if (ChangedProjects.Count == 0) return;
            EnvDTE.Project[] array;
            lock (locker)
            {
                array = this.ChangedProjects.Distinct().ToArray();
                ChangedProjects.Clear();
            }
            // Parallel.ForEach does not await the async lambda, so Run returns once every build
            // has started. A failed build is logged, not rethrown on a pool thread.
            Parallel.ForEach(array, async proj =>
            {
                await EgretHost.BuildProject(ProjectHelper.GetRootFolder(proj)).HandleErrors("Build Project");
            });
        }

        void HandleFileDelete(EnvDTE.Project project, FileSystemEventArgs args)
        {
            // A Deleted event for a path that exists again by the time it is handled is treated as
            // a change rather than a removal.
            if (File.Exists(args.FullPath))
            {
                this.AddChangeProject(project, args.FullPath);
                return;
            }
            var item = ProjectHelper.GetProjectItem(args.FullPath);
            if (item != null)
            {
                ProjectHelper.RemoveProjectItem(args.FullPath);
            }
        }

        void HandleFileCreate(EnvDTE.Project project, FileSystemEventArgs args)
        {
            if (File.Exists(args.FullPath) && !this.ShouldSkip(project, args.FullPath))
            {
                ProjectHelper.AddFileToActiveProject(args.FullPath, project);
            }
        }

        void AddChangeProject(EnvDTE.Project project, string fileName)
        {
            if (this.ShouldSkip(project, fileName)) return;
            var projectRoot = ProjectHelper.GetRootFolder(project);
            var basePath = Path.Combine(projectRoot, "src");
            // Only files whose full path contains the root's src folder count. With root R,
            // R\src\a.ts marks the project as changed, while R\libs\b.ts does not.
            var changedFileIndex = fileName.IndexOf(basePath);
            if (changedFileIndex < 0) return;
            lock (locker)
            {
                this.ChangedProjects.Add(project);
            }
        }

        static object locker = new object();

        /// <summary>
        /// Drops the last two characters and appends exml, so for a.ts it checks for a.exml. A .ts
        /// file with an .exml file beside it is neither added to the project nor counted as a
        /// change.
        /// </summary>
        bool ShouldSkip(EnvDTE.Project project, string fileName)
        {
            if (File.Exists(fileName.Remove(fileName.Length - 2) + "exml")) return true;
            return false;
        }
    }
}
