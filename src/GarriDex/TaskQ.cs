/*
 * Groups actions by action key: a new TaskGroup is made when the key has none or its group has
 * already started, and each call's action is inserted into the current group and awaited.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarriDex
{
    public class TaskQ
    {
        static Dictionary<string, TaskGroup> groups = new Dictionary<string, TaskGroup>();
        public static async Task Run(string actionKey, Func<Task> action, string key, string title, int delay = 500)
        {
            if (!groups.ContainsKey(actionKey) ||
                groups[actionKey].Started)
            {
                groups[actionKey] = new TaskGroup(key, action, title, delay);
            }
            await groups[actionKey].Insert(action, key);
        }
    }
}
