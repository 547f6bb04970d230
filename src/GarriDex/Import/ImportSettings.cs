using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GarriDex.Import
{
    /// <summary>
    /// Writes a C# web application project file for the files of a folder.
    /// </summary>
    class ImportSettings
    {
        const string WebApplicationProjectGuid = "{349c5851-65df-11da-9384-00065b846f21}";
        static readonly XNamespace Ns = "http://schemas.microsoft.com/developer/msbuild/2003";

        /// <summary>
        /// The folder of the project's files.
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// The project file, relative to SourcePath, such as "Game.csproj".
        /// </summary>
        public string ProjectPath { get; set; }

        /// <summary>
        /// Lists every file of the folder, .ts files as TypeScriptCompile, and gives the project a
        /// free port of this machine for its development server. Returns the project file's path.
        /// </summary>
        public Task<string> CreateRequestedProjectAsync()
        {
            return Task.Run(() =>
            {
                var folder = Path.GetFullPath(SourcePath);
                var projectFile = Path.Combine(folder, ProjectPath);
                var name = Path.GetFileNameWithoutExtension(projectFile);
                var items = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .Where(f => f != projectFile)
                    .Select(f => new XElement(Ns + (f.EndsWith(".ts") ? "TypeScriptCompile" : "Content"),
                        new XAttribute("Include", f.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar))));
                var project = new XElement(Ns + "Project",
                    new XAttribute("ToolsVersion", "4.0"),
                    new XAttribute("DefaultTargets", "Build"),
                    new XElement(Ns + "PropertyGroup",
                        new XElement(Ns + "ProjectGuid", Guid.NewGuid().ToString("B")),
                        new XElement(Ns + "ProjectTypeGuids", WebApplicationProjectGuid + ";" + GuidList.guidCSharpProjectString),
                        new XElement(Ns + "OutputType", "Library"),
                        new XElement(Ns + "RootNamespace", name),
                        new XElement(Ns + "AssemblyName", name),
                        new XElement(Ns + "TargetFrameworkVersion", "v4.5")),
                    new XElement(Ns + "ItemGroup", items),
                    new XElement(Ns + "ProjectExtensions",
                        new XElement(Ns + "VisualStudio",
                            new XElement(Ns + "FlavorProperties",
                                new XAttribute("GUID", WebApplicationProjectGuid),
                                new XElement(Ns + "WebProjectProperties",
                                    new XElement(Ns + "UseIIS", "False"),
                                    new XElement(Ns + "AutoAssignPort", "True"),
                                    new XElement(Ns + "DevelopmentServerPort", FreePort()),
                                    new XElement(Ns + "DevelopmentServerVPath", "/"))))));
                new XDocument(project).Save(projectFile);
                return projectFile;
            });
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
