/*
 * Checks how TypeScript items and settings in an Egret project trigger rebuilds, and how TaskQ
 * merges delayed actions. Builds are counted through the host's "Building Egret project <root>"
 * lines. Item events are sent as host commands (additem, rename, remove, save). The tests then
 * either poll for output in bin-debug or wait a fixed time before checking that no extra build
 * came.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GarriDex.Properties;
using Microsoft.VisualStudio.Shell;
using Xunit;

namespace GarriDex.Tests
{
    public class TypeScriptTests
    {
        static int Builds(string root) => TestHost.Count("Building Egret project " + root);

        static string NewFile(string root, string name)
        {
            var file = Path.Combine(root, "src", name);
            File.WriteAllText(file, "class " + Path.GetFileNameWithoutExtension(name) + " {}");
            return file;
        }

        [Fact]
        public void ItemsAddedAtOnceRebuildTheProjectOnce()
        {
            var root = TestHost.Root(TestHost.CreateGame());
            var enemy = NewFile(root, "Enemy.ts");
            var boss = NewFile(root, "Boss.ts");
            // Hero.as is not a TypeScript file, so its item must not add a build of its own.
            var hero = NewFile(root, "Hero.as");
            var builds = Builds(root);

            // All three items are added in one Invoke, so their events arrive together and should
            // merge into a single build.
            TestHost.Host.Invoke(() =>
            {
                TestHost.Host.Execute("additem " + enemy);
                TestHost.Host.Execute("additem " + boss);
                TestHost.Host.Execute("additem " + hero);
            });

            TestHost.WaitFor(() => File.Exists(Path.Combine(root, "bin-debug", "Boss.js")) && File.Exists(Path.Combine(root, "bin-debug", "Enemy.js")));
            // The pause lets a second, unwanted build show up in the count before it is checked.
            System.Threading.Thread.Sleep(1000);
            Assert.Equal(builds + 1, Builds(root));
        }

        [Fact]
        public void RenamingAndRemovingATypeScriptItemRebuildTheProject()
        {
            var root = TestHost.Root(TestHost.CreateGame());
            var enemy = NewFile(root, "Enemy.ts");
            TestHost.Type("additem " + enemy);
            TestHost.WaitFor(() => File.Exists(Path.Combine(root, "bin-debug", "Enemy.js")));

            TestHost.Type("rename " + enemy + " Foe.ts");
            TestHost.WaitFor(() => File.Exists(Path.Combine(root, "bin-debug", "Foe.js")));
            // The rebuild after the rename leaves no Enemy.js behind.
            Assert.False(File.Exists(Path.Combine(root, "bin-debug", "Enemy.js")));

            TestHost.Type("remove " + Path.Combine(root, "src", "Foe.ts"));
            TestHost.WaitFor(() => !File.Exists(Path.Combine(root, "bin-debug", "Foe.js")));
        }

        [Fact]
        public void SavingATypeScriptDocumentRebuildsOnlyWithBuildOnSave()
        {
            var root = TestHost.Root(TestHost.CreateGame());
            var main = Path.Combine(root, "src", "Main.ts");
            var builds = Builds(root);
            try
            {
                // Settings.Default is shared by every test in the one host, so finally turns
                // BuildOnSave off again.
                Settings.Default.BuildOnSave = false;
                TestHost.Type("save " + main);
                // With no build to wait for, a fixed pause gives one the time it would need to
                // start.
                System.Threading.Thread.Sleep(1500);
                Assert.Equal(builds, Builds(root));

                Settings.Default.BuildOnSave = true;
                TestHost.Type("save " + main);
                TestHost.WaitFor(() => Builds(root) == builds + 1);
            }
            finally
            {
                Settings.Default.BuildOnSave = false;
            }
        }

        [Fact]
        public void TheBuildOnSaveCheckMarkFollowsTheSetting()
        {
            var command = (OleMenuCommand)TestHost.Host.MenuCommands.FindCommand(new System.ComponentModel.Design.CommandID(GuidList.guidSolutionExplorerCmdSet, 0x1004));
            try
            {
                Settings.Default.BuildOnSave = true;
                // OleStatus is read first because its getter raises BeforeQueryStatus, which sets
                // Checked from the setting; a status above zero means some command flags are set.
                Assert.True(command.OleStatus > 0 && command.Checked);

                Settings.Default.BuildOnSave = false;
                Assert.True(command.OleStatus > 0 && !command.Checked);
            }
            finally
            {
                Settings.Default.BuildOnSave = false;
            }
        }

        [Fact]
        public void TaskQRunsOneActionAKeyInAGroupAndStartsANewGroupOnceOneHasStarted()
        {
            var runs = "";
            // note makes an action that appends its letter to runs, so runs records which actions
            // ran and in what order.
            Func<string, Func<Task>> note = text => () => { runs += text; return Task.CompletedTask; };

            // Task.WaitAll throws if any task faulted, so this also requires that the failing
            // action's exception is kept off its returned task.
            var failing = TaskQ.Run("test", () => { throw new InvalidOperationException(); }, "other key", "first group", 200);
            var first = TaskQ.Run("test", note("a"), "key", "first group", 200);
            var second = TaskQ.Run("test", note("b"), "key", "first group", 200);
            Task.WaitAll(failing, first, second);
            // a and b share both key and group, so only the later one, b, runs; the failing action
            // has another key and replaces neither.
            Assert.Equal("b", runs);

            // Once the first group has started, an action in a new group runs on its own, which
            // makes runs "bc".
            TaskQ.Run("test", note("c"), "key", "second group", 200).Wait();
            Assert.Equal("bc", runs);
        }
    }
}
