using System.IO;
using System.Linq;
using Xunit;

namespace GarriDex.Tests
{
    public class PackageTests
    {
        [Fact]
        public void LoadRegistersTheCommandsAndAsksEgretForItsVersion()
        {
            var ids = TestHost.Host.MenuCommands.Commands.Select(c => c.CommandID).ToList();

            // The Solution Explorer IDs are compared in registration order and the GarriDex set
            // IDs after sorting; 0x1003 must not be among them.
            Assert.Equal(new[] { 0x1000, 0x1001, 0x1002, 0x1004 }, ids.Where(i => i.Guid == GuidList.guidSolutionExplorerCmdSet).Select(i => i.ID));
            Assert.Equal(new[] { 0x101, 0x102, 0x103 }, ids.Where(i => i.Guid == GuidList.guidGarriDexCmdSet).Select(i => i.ID).OrderBy(i => i));
            Assert.Equal("5.2.0", EgretHost.EgretVersion);
            // The version line appears exactly once, so loading asks egret for its version only
            // once.
            Assert.Equal(1, TestHost.Count("Egret version: 5.2.0"));
            var version = Assert.Single(EgretHost.EgretVersions);
            Assert.True(File.Exists(Path.Combine(version.Root, "package.json")));
        }

        [Fact]
        public void NodeHostRunsTheNodeFoundOnPathOrSaysNoneIsThere()
        {
            var folder = Path.Combine(Path.GetTempPath(), "garridex-node-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var node = Path.Combine(folder, "node.exe");
            // A shell script stands in for node.exe; it echoes its first argument, so the output
            // shows what NodeHost passed.
            File.WriteAllText(node, "#!/bin/sh\necho node ran with $1\n");
            System.Diagnostics.Process.Start("chmod", "+x " + node).WaitForExit();
            var path = System.Environment.GetEnvironmentVariable("PATH");
            try
            {
                // PATH entries are split by ';' here and the folder is quoted, so NodeHost must
                // split on ';' and strip the quotes to find node.exe.
                System.Environment.SetEnvironmentVariable("PATH", "/nowhere;\"" + folder + "\"");
                Assert.Equal(node, NodeHost.NodePath);
                var result = NodeHost.Execute("hello").Result;
                Assert.Equal("node ran with hello", result.Output.Trim());

                System.Environment.SetEnvironmentVariable("PATH", "/nowhere");
                // With no node on PATH, NodePath is an empty string rather than null.
                Assert.Equal("", NodeHost.NodePath);
            }
            finally
            {
                // PATH is process-wide, so it is restored even when an assertion fails.
                System.Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
