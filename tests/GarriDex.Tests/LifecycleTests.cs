using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using EnvDTE;
using GarriDex.Listeners;
using GarriDex.Tools.Proj;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarriDex.Tests
{
    public class LifecycleTests
    {
        /// <summary>
        /// Reads a web application property as a string; for example, the name
        /// DevelopmentServerPort looks up Item("WebApplication.DevelopmentServerPort").
        /// </summary>
        static string Property(Project project, string name) => (string)project.Properties.Item("WebApplication." + name).Value;

        /// <summary>
        /// Returns null while nothing answers on the port, which lets callers poll until the
        /// development server is up, or until it is gone.
        /// </summary>
        static string Page(object port)
        {
            try
            {
                return new WebClient().DownloadString("http://127.0.0.1:" + port + "/index.html");
            }
            catch (WebException)
            {
                return null;
            }
        }

        static string EgretVersionOf(string root) => (string)JObject.Parse(File.ReadAllText(Path.Combine(root, "egretProperties.json")))["egret_version"];

        [Fact]
        public void AnOpenedSolutionIsReadAndInitSetsUpItsProjects()
        {
            var root = TestHost.Root(TestHost.CreateGame());
            var solution = Path.GetDirectoryName(Path.GetDirectoryName(root));
            // Extra.ts is only written to disk and never added by hand, so the last assertion
            // checks that it still ends up as a TypeScript compile item.
            File.WriteAllText(Path.Combine(root, "src", "Extra.ts"), "class Extra {}");

            TestHost.Type("open " + solution);
            var project = TestHost.FindProject("Game");
            // The solution settings are read after the open command returns, so the test waits for
            // the project's entry before checking it.
            TestHost.WaitFor(() => SolutionSetting.Instance.Projects.ContainsKey(project));
            Assert.True(SolutionSetting.Instance.Projects[project].TemplateCopied);

            // Init has to run before the checks below, which expect the start page, the external
            // URL built from the server port, and egret.cmd.
            ProjectActions.InitEgretProject().Wait();

            var port = Property(project, "DevelopmentServerPort");
            Assert.Equal("/index.html", Property(project, "StartPageUrl"));
            Assert.Equal("http://localhost:" + port + "/index.html", Property(project, "StartExternalURL"));
            // egret.cmd passes all its arguments (%*) on to the quoted egret command path.
            Assert.Equal("\"" + EgretHost.EgretCmdPath + "\" %*", File.ReadAllText(Path.Combine(root, "egret.cmd")));
            Assert.Equal("TypeScriptCompile", TestHost.Host.Dte.Solution.FindProjectItem(Path.Combine(root, "src", "Extra.ts")).Properties.Item("ItemType").Value);
        }

        [Fact]
        public void InitUpgradesAProjectOfAnotherEngineVersionOnly()
        {
            var project = TestHost.CreateGame();
            var root = TestHost.Root(project);
            var upgrades = TestHost.Count("Upgrading Egret project");

            ProjectActions.InitEgretProject(project).Wait();
            // A project that is already at the engine version is left alone, so no new upgrade
            // line is printed.
            Assert.Equal(upgrades, TestHost.Count("Upgrading Egret project"));

            // An older egret_version makes the next init upgrade the project: the version becomes
            // 5.2.0 and the engine libraries are copied in.
            File.WriteAllText(Path.Combine(root, "egretProperties.json"), "{ \"egret_version\": \"4.0.0\" }");
            ProjectActions.InitEgretProject(project).Wait();

            Assert.Equal(upgrades + 1, TestHost.Count("Upgrading Egret project"));
            Assert.Equal("5.2.0", EgretVersionOf(root));
            Assert.True(File.Exists(Path.Combine(root, "libs", "modules", "egret", "egret.js")));
        }

        [Fact]
        public void TheWatcherAddsAndRemovesTypeScriptFilesChangedOnDisk()
        {
            var project = TestHost.CreateGame();
            var root = TestHost.Root(project);
            ProjectActions.InitEgretProject(project).Wait();
            var enemy = Path.Combine(root, "src", "Enemy.ts");

            File.WriteAllText(enemy, "class Enemy {}");

            // Both conditions are needed, because the watcher adds the item and a later build
            // compiles it into bin-debug.
            TestHost.WaitFor(() => TestHost.HasItem(enemy) && File.Exists(Path.Combine(root, "bin-debug", "Enemy.js")));
            File.Delete(enemy);
            TestHost.WaitFor(() => !TestHost.HasItem(enemy));

            // A build that fails, here because egret cannot start, is logged and the host goes on.
            var failed = TestHost.Count("thrown when Build Project");
            // WithoutEgret points the egret path somewhere else while the action runs and counts
            // the builds it starts as lost, so later tests do not wait for them to finish.
            TestHost.WithoutEgret(() =>
            {
                File.WriteAllText(enemy, "class Enemy {}");
                TestHost.WaitFor(() => TestHost.Count("thrown when Build Project") > failed);
            });
        }

        [Fact]
        public void TheQueueHandlesFileEventsInDueTimeOrder()
        {
            var project = TestHost.CreateGame();
            var root = TestHost.Root(project);
            // Events are queued directly on a new QueueScheduler; the third argument is the delay
            // in milliseconds.
            var scheduler = new QueueScheduler();
            var files = new[] { "A.ts", "B.ts", "C.ts" }.Select(f => Path.Combine(root, f)).ToArray();
            foreach (var file in files) File.WriteAllText(file, "");

            // Due times count from this call: A at 600 ms, B at 100 + 1200 = 1300 ms and C at 100
            // + 100 = 200 ms. The expected order is therefore C, A, B, although the files are
            // queued as A, B, C.
            scheduler.Queue(project, new FileSystemEventArgs(WatcherChangeTypes.Created, root, "A.ts"), 600);
            System.Threading.Thread.Sleep(100);
            scheduler.Queue(project, new FileSystemEventArgs(WatcherChangeTypes.Created, root, "B.ts"), 1200);
            scheduler.Queue(project, new FileSystemEventArgs(WatcherChangeTypes.Created, root, "C.ts"), 100);

            TestHost.WaitFor(() => files.All(TestHost.HasItem));
            // Project items keep the order in which they were added. FileNames is one-based, as in
            // EnvDTE, so FileNames[1] is the item's path.
            var order = project.ProjectItems.Select(i => i.FileNames[1]).Where(files.Contains);
            Assert.Equal(new[] { files[2], files[0], files[1] }, order);

            // Events that watcher threads queue at once are each handled once.
            var many = Enumerable.Range(0, 40).Select(i => Path.Combine(root, "M" + i + ".ts")).ToArray();
            foreach (var file in many) File.WriteAllText(file, "");
            // Parallel.ForEach queues the events from several threads at once, each with the
            // default delay.
            Parallel.ForEach(many, file => scheduler.Queue(project, new FileSystemEventArgs(WatcherChangeTypes.Created, root, Path.GetFileName(file))));
            TestHost.WaitFor(() => many.All(TestHost.HasItem));
            // The pause gives any duplicate handling time to add a second item before the items
            // are counted.
            System.Threading.Thread.Sleep(500);
            Assert.Equal(many.Length, project.ProjectItems.Count(i => many.Contains(i.FileNames[1])));
        }

        [Fact]
        public void ASolutionBuildStartsTheDevelopmentServerOfEachEgretProject()
        {
            var project = TestHost.CreateGame();
            var port = Property(project, "DevelopmentServerPort");
            try
            {
                // A second build right after the first finds its server and starts none.
                TestHost.Host.Invoke(() =>
                {
                    TestHost.Type("build");
                    TestHost.Type("build");
                });

                // The page appears only once the server is listening, and its content shows that
                // it serves the built project (Main.js).
                TestHost.WaitFor(() => Page(port) != null);
                Assert.Contains("Main.js", Page(port));
            }
            finally
            {
                // Stopping the servers in finally means later tests start with no development
                // server running.
                EgretHost.StopServers();
            }
            // After StopServers the port must stop answering.
            TestHost.WaitFor(() => Page(port) == null);
        }

        [Fact]
        public void TheBuildCommandsBuildTheProjectAndTheEngineAndPublishIt()
        {
            var project = TestHost.CreateGame();
            var root = TestHost.Root(project);

            EgretHost.BuildProject(root).Wait();
            TestHost.WaitFor(() => TestHost.HasItem(Path.Combine(root, "bin-debug", "Main.js")));

            EgretHost.BuildEngine(root).Wait();
            Assert.True(File.Exists(Path.Combine(root, "libs", "modules", "egret", "egret.js")));

            // Opening the release folder through the shell fails under Mono, after the release is made.
            Task.WhenAny(ProjectActions.Publish(project)).Wait();
            Assert.True(File.Exists(Path.Combine(root, "bin-release", "main.min.js")));
            Assert.True(File.Exists(Path.Combine(root, "bin-release", "web.config")));
        }
    }
}
