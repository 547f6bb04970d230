using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarriDex.Helpers;

namespace GarriDex
{
    /// <summary>
    /// Actions gathered for delay ms, one a key (a later one replacing an earlier one), then run one
    /// after another. From then on the group is Started and TaskQ makes a new one.
    /// </summary>
    public class TaskGroup
    {
        readonly Dictionary<string, Func<Task>> actions = new Dictionary<string, Func<Task>>();
        readonly Task run;

        public TaskGroup(string key, Func<Task> action, string title, int delay)
        {
            actions[key] = action;
            run = Run(title, delay);
        }

        public bool Started { get; private set; }

        /// <summary>
        /// The task completes when the group has run.
        /// </summary>
        public Task Insert(Func<Task> action, string key)
        {
            lock (actions)
            {
                actions[key] = action;
            }
            return run;
        }

        async Task Run(string title, int delay)
        {
            await Task.Delay(delay);
            Func<Task>[] toRun;
            lock (actions)
            {
                Started = true;
                toRun = actions.Values.ToArray();
            }
            Logger.Log(title);
            foreach (var action in toRun)
            {
                // A failing action is logged, and the rest still run.
                try
                {
                    await action();
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }
        }
    }
}
