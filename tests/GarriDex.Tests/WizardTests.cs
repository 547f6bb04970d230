/*
 * Drives the host by typing text commands through TestHost, then checks the files and projects
 * that result. One test sends the 0x103 command with a name, a folder and a "gui" type into a
 * folder that already holds a source file. Another sends the same command inside
 * TestHost.WithoutEgret and waits for the failure status. The third sends 0x102 over a folder that
 * already has egretProperties.json, then checks the project's items and its server port.
 */
using System.IO;
using System.Xml.Linq;
using GarriDex.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarriDex.Tests
{
    public class WizardTests
    {
        /// <summary>
        /// The MSBuild XML namespace; without it, the Element lookups on the csproj would find
        /// nothing.
        /// </summary>
        static readonly XNamespace Ns = "http://schemas.microsoft.com/developer/msbuild/2003";

        [Fact]
        public void CreateWizardCreatesAndOpensTheProjectInAnEmptySolution()
        {
            var folder = Path.Combine(TestHost.NewSolution(), "Shooter");
            Directory.CreateDirectory(Path.Combine(folder, "src"));
            File.WriteAllText(Path.Combine(folder, "src", "Main.ts"), "class Mine {}");

            TestHost.Type("invoke 0x103 Shooter|" + folder + "|gui");

            TestHost.WaitFor(() => TestHost.FindProject("Shooter") != null);
            var project = XDocument.Load(Path.Combine(folder, "Shooter.csproj"));
            Assert.Equal(Path.Combine("src", "Main.ts"), (string)project.Root.Element(Ns + "ItemGroup").Element(Ns + "TypeScriptCompile").Attribute("Include"));
            Assert.Equal("gui", (string)JObject.Parse(File.ReadAllText(Path.Combine(folder, "egretProperties.json")))["type"]);
            Assert.True(File.Exists(Path.Combine(folder, "web.config")));
            // The sibling folder with the "-egret-temp" suffix must be gone once creation is done.
            Assert.False(Directory.Exists(folder + "-egret-temp"));
            Assert.Equal("class Mine {}", File.ReadAllText(Path.Combine(folder, "src", "Main.ts")));
            // Waits until the status text is back to the bare prefix, so the IsEgretProject check
            // runs after the work has finished.
            TestHost.WaitFor(() => TestHost.Last("[status]") == "[status] ");
            Assert.True(ProjectHelper.IsEgretProject(TestHost.FindProject("Shooter")));
        }

        [Fact]
        public void CreateWizardSaysSoWhenEgretCannotStart()
        {
            var folder = Path.Combine(TestHost.NewSolution(), "Broken");

            TestHost.WithoutEgret(() =>
            {
                TestHost.Type("invoke 0x103 Broken|" + folder);

                TestHost.WaitFor(() => TestHost.Last("[status]") == "[status] Creating project failed.");
            });
        }

        [Fact]
        public void ImportWizardWritesTheProjectFileOfAnExistingFolderAndOpensIt()
        {
            var folder = Path.Combine(TestHost.NewSolution(), "Old");
            Directory.CreateDirectory(Path.Combine(folder, "src"));
            File.WriteAllText(Path.Combine(folder, "egretProperties.json"), "{ \"egret_version\": \"5.2.0\" }");
            File.WriteAllText(Path.Combine(folder, "src", "Old.ts"), "class Old {}");

            TestHost.Type("invoke 0x102 Old|" + folder);

            TestHost.WaitFor(() => TestHost.FindProject("Old") != null);
            Assert.True(File.Exists(Path.Combine(folder, "web.config")));
            Assert.True(TestHost.HasItem(Path.Combine(folder, "src", "Old.ts")));
            Assert.True(TestHost.HasItem(Path.Combine(folder, "web.config")));
            var port = TestHost.FindProject("Old").Properties.Item("WebApplication.DevelopmentServerPort").Value;
            // The port property comes back as a string, and any positive number passes.
            Assert.True(int.Parse((string)port) > 0);
        }
    }
}
