using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EnvDTE;
using VisualStudioHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarriDex.Tests
{
    /// <summary>
    /// GarriDex loaded once in the stand-in host, as the host program loads it; its lines are kept.
    /// </summary>
    static class TestHost
    {
        static readonly List<string> lines = new List<string>();

        static int lostBuilds;

        static readonly Lazy<Host> host = new Lazy<Host>(Start);

        public static Host Host => host.Value;

        static Host Start()
        {
            var host = new Host();
            host.Print = line => { lock (lines) lines.Add(line); };
            host.Load(typeof(GarriDexPackage).Assembly.Location);
            WaitFor(() => EgretHost.EgretVersions.Count > 0);
            return host;
        }

        public static int Count(string text)
        {
            lock (lines) return lines.Count(l => l.Contains(text));
        }

        public static string Last(string prefix)
        {
            lock (lines) return lines.LastOrDefault(l => l.StartsWith(prefix));
        }

        /// <summary>Types a command into the host, as a user would.</summary>
        public static void Type(string command)
        {
            Host.Invoke(() => Host.Execute(command));
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < until) System.Threading.Thread.Sleep(50);
            lock (lines) Assert.True(condition(), "timed out; the host printed:\n" + string.Join("\n", lines.Skip(lines.Count - 20)));
        }

        /// <summary>Opens a new, empty solution folder, once the builds that earlier tests started
        /// (after TaskQ's delay) are done: a build adds the files it finds to the active project.</summary>
        public static string NewSolution()
        {
            int started;
            do
            {
                started = Count("[output] Building ");
                WaitFor(() => Count("[output] Building ") - lostBuilds <= Count("Build finished"));
                System.Threading.Thread.Sleep(800);
            }
            while (started != Count("[output] Building "));
            var folder = Path.Combine(Path.GetTempPath(), "garridex-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            Type("open " + folder);
            return folder;
        }

        /// <summary>Runs the action with the egret command line missing; the builds it starts
        /// never finish.</summary>
        public static void WithoutEgret(Action action)
        {
            var egretPath = typeof(EgretHost).GetField("_egretPath", BindingFlags.NonPublic | BindingFlags.Static);
            var egret = egretPath.GetValue(null);
            var builds = Count("[output] Building ");
            try
            {
                egretPath.SetValue(null, Path.Combine(Path.GetTempPath(), "no-egret", "egret.cmd"));
                action();
            }
            finally
            {
                egretPath.SetValue(null, egret);
                lostBuilds += Count("[output] Building ") - builds;
            }
        }

        public static Project FindProject(string name)
        {
            return Host.Dte.Solution.Projects.Cast<Project>().FirstOrDefault(p => p.Name == name);
        }

        /// <summary>Makes an Egret project with the create wizard in a new solution, and waits until
        /// it is open, its settings read.</summary>
        public static Project CreateGame(string name = "Game")
        {
            var folder = Path.Combine(NewSolution(), name);
            Type("invoke 0x103 " + name + "|" + folder);
            WaitFor(() => FindProject(name) != null && Helpers.ProjectHelper.IsEgretProject(FindProject(name)));
            return FindProject(name);
        }

        public static string Root(Project project) => Helpers.ProjectHelper.GetRootFolder(project);

        public static bool HasItem(string path) => Host.Dte.Solution.FindProjectItem(path) != null;
    }
}
