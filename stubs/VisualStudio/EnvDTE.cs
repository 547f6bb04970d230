// Stand-in for Visual Studio's automation model (EnvDTE, EnvDTE80), not Visual Studio: a plain
// solution of .csproj files, with only the members that GarriDex calls. Events are raised on the
// stand-in host's main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EnvDTE80;
using Microsoft.VisualStudio;
using VisualStudioHost;

namespace EnvDTE
{
    public class DTE
    {
        /// <summary>
        /// In this stub this is a plain flag and setting it changes nothing, whereas in Visual
        /// Studio it keeps automation from showing UI.
        /// </summary>
        public bool SuppressUI { get; set; }
    }

    public static class Constants
    {
        public const string vsViewKindCode = "{7651A701-06E5-11D1-8EBD-00A0C90F26EA}";
    }

    public enum vsBuildScope { vsBuildScopeSolution = 1 }

    public enum vsBuildAction { vsBuildActionBuild = 1 }

    public enum vsUISelectionType { vsUISelectionTypeSelect = 1 }

    public class Solution
    {
        readonly DTE2 dte;
        readonly List<Project> projects = new List<Project>();

        internal Solution(DTE2 dte)
        {
            this.dte = dte;
        }

        public IEnumerable Projects
        {
            get { lock (projects) return projects.ToArray(); }
        }

        public ProjectItem FindProjectItem(string FileName)
        {
            var path = Path.GetFullPath(FileName);
            return Projects.Cast<Project>().SelectMany(p => p.ProjectItems).FirstOrDefault(i => i.FileNames[1] == path);
        }

        /// <summary>Opens every .csproj below the folder as the solution's projects, then raises Opened.</summary>
        public void Open(string folder)
        {
            lock (projects)
            {
                projects.Clear();
                projects.AddRange(Directory.GetFiles(Path.GetFullPath(folder), "*.csproj", SearchOption.AllDirectories).Select(f => new Project(dte, f)));
            }
            dte.Selected = projects.FirstOrDefault();
            Host.Current.Print("[solution] opened " + folder + ": " + string.Join(", ", projects.Select(p => p.Name)));
            dte.Raise(() => dte.Events2.SolutionEvents.RaiseOpened());
        }

        /// <summary>Adds a project file to the solution and selects it, then raises ProjectAdded.</summary>
        public Project AddFromFile(string FileName)
        {
            var project = new Project(dte, Path.GetFullPath(FileName));
            lock (projects) projects.Add(project);
            Host.Current.Print("[solution] added " + project.FullName);
            dte.Selected = project;
            dte.Raise(() => dte.Events2.SolutionEvents.RaiseProjectAdded(project));
            return project;
        }
    }

    public class Project
    {
        internal static readonly XNamespace Ns = "http://schemas.microsoft.com/developer/msbuild/2003";
        internal readonly DTE2 Dte;
        readonly XDocument document;

        internal Project(DTE2 dte, string fullName)
        {
            Dte = dte;
            FullName = fullName;
            document = XDocument.Load(fullName);
            Properties = new Properties(Property);
            ProjectItems = new ProjectItems(this);
        }

        public string FullName { get; }

        public string Name => Path.GetFileNameWithoutExtension(FullName);

        /// <summary>The C# project kind.</summary>
        public string Kind => "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";

        public Properties Properties { get; }

        public ProjectItems ProjectItems { get; }

        internal string Folder => Path.GetDirectoryName(FullName);

        public void Save(string FileName = "")
        {
            Edit(() => { }, FileName == "" ? FullName : FileName);
        }

        /// <summary>Changes the project file and saves it, one change at a time.</summary>
        internal void Edit(Action change, string fileName = null)
        {
            lock (document)
            {
                change();
                document.Save(fileName ?? FullName);
            }
        }

        internal ProjectItem[] Items()
        {
            lock (document)
            {
                return document.Root.Elements(Ns + "ItemGroup").Elements().Where(e => e.Attribute("Include") != null)
                    .Select(e => new ProjectItem(this, e)).ToArray();
            }
        }

        internal ProjectItem AddItem(string fileName)
        {
            var path = Path.GetFullPath(fileName);
            var existing = Items().FirstOrDefault(i => i.FileNames[1] == path);
            if (existing != null) return existing;
            var extension = Path.GetExtension(path);
            var type = extension == ".ts" ? "TypeScriptCompile" : extension == ".cs" ? "Compile" : "Content";
            var relative = new Uri(Folder + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(path)).OriginalString;
            var element = new XElement(Ns + type, new XAttribute("Include", Uri.UnescapeDataString(relative).Replace('/', Path.DirectorySeparatorChar)));
            Edit(() =>
            {
                var group = document.Root.Element(Ns + "ItemGroup");
                if (group == null) document.Root.Add(group = new XElement(Ns + "ItemGroup"));
                group.Add(element);
            });
            var item = new ProjectItem(this, element);
            Dte.Raise(() => Dte.Events2.ProjectItemsEvents.RaiseItemAdded(item));
            return item;
        }

        /// <summary>"FullPath" is the folder with a trailing separator; "WebApplication.Name" is the
        /// project file's WebProjectProperties/Name, string.Empty where the file sets none.</summary>
        Property Property(string name)
        {
            if (name == "FullPath") return new Property(() => Folder + Path.DirectorySeparatorChar, null);
            const string web = "WebApplication.";
            if (!name.StartsWith(web)) return null;
            var key = Ns + name.Substring(web.Length);
            return new Property(() =>
            {
                lock (document)
                {
                    var value = (string)document.Descendants(key).FirstOrDefault();
                    return string.IsNullOrEmpty(value) ? string.Empty : value;
                }
            }, value => Edit(() =>
            {
                var properties = document.Descendants(Ns + "WebProjectProperties").FirstOrDefault();
                if (properties == null)
                {
                    properties = new XElement(Ns + "WebProjectProperties");
                    document.Root.Add(new XElement(Ns + "ProjectExtensions", new XElement(Ns + "VisualStudio", new XElement(Ns + "FlavorProperties", properties))));
                }
                properties.SetElementValue(key, value);
            }));
        }
    }

    public class Properties
    {
        readonly Func<string, Property> find;

        internal Properties(Func<string, Property> find)
        {
            this.find = find;
        }

        public Property Item(object index)
        {
            return find(index.ToString()) ?? throw new ArgumentException("No property named " + index);
        }
    }

    public class Property
    {
        readonly Func<object> get;
        readonly Action<object> set;

        internal Property(Func<object> get, Action<object> set)
        {
            this.get = get;
            this.set = set;
        }

        public object Value
        {
            get { return get(); }
            set { set(value); }
        }
    }

    public class ProjectItems : IEnumerable<ProjectItem>
    {
        readonly Project project;

        internal ProjectItems(Project project)
        {
            this.project = project;
        }

        public ProjectItem AddFromFile(string FileName) => project.AddItem(FileName);

        public IEnumerator<ProjectItem> GetEnumerator() => ((IEnumerable<ProjectItem>)project.Items()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProjectItem
    {
        readonly XElement element;

        internal ProjectItem(Project project, XElement element)
        {
            ContainingProject = project;
            this.element = element;
        }

        public Project ContainingProject { get; }

        /// <summary>1-based, as in Visual Studio: [1] is the item's path.</summary>
        public string[] FileNames => new[] { null, Path.GetFullPath(Path.Combine(ContainingProject.Folder, (string)element.Attribute("Include"))) };

        /// <summary>Setting the name renames the file, then raises ItemRenamed with the old name.</summary>
        public string Name
        {
            get { return Path.GetFileName(FileNames[1]); }
            set
            {
                var old = FileNames[1];
                var include = (string)element.Attribute("Include");
                File.Move(old, Path.Combine(Path.GetDirectoryName(old), value));
                ContainingProject.Edit(() => element.SetAttributeValue("Include", Path.Combine(Path.GetDirectoryName(include), value)));
                var dte = ContainingProject.Dte;
                dte.Raise(() => dte.Events2.ProjectItemsEvents.RaiseItemRenamed(this, Path.GetFileName(old)));
            }
        }

        /// <summary>
        /// Only ItemType is known here, so any other name makes Properties.Item throw, while Visual
        /// Studio items carry many more properties, such as FullPath.
        /// </summary>
        public Properties Properties => new Properties(name => name != "ItemType" ? null : new Property(
            () => element.Name.LocalName,
            value => ContainingProject.Edit(() => element.Name = Project.Ns + (string)value)));

        /// <summary>Takes the item out of the project; the file stays.</summary>
        public void Remove()
        {
            ContainingProject.Edit(() => element.Remove());
            var dte = ContainingProject.Dte;
            dte.Raise(() => dte.Events2.ProjectItemsEvents.RaiseItemRemoved(this));
        }

        /// <summary>Takes the item out of the project and deletes its file.</summary>
        public void Delete()
        {
            Remove();
            File.Delete(FileNames[1]);
        }

        /// <summary>
        /// ViewKind is ignored and no editor opens; Activate on the returned Window only prints the
        /// path, where Visual Studio would show the document.
        /// </summary>
        public Window Open(string ViewKind = null)
        {
            return new Window(this);
        }
    }

    public class Document
    {
        public Document(ProjectItem item)
        {
            ProjectItem = item;
        }

        public ProjectItem ProjectItem { get; }

        public string FullName => ProjectItem.FileNames[1];
    }

    public class Window
    {
        readonly ProjectItem item;

        internal Window(ProjectItem item)
        {
            this.item = item;
        }

        public void Activate()
        {
            Host.Current.Print("[editor] " + item.FileNames[1]);
        }
    }

    public class Commands
    {
        readonly DTE2 dte;

        internal Commands(DTE2 dte)
        {
            this.dte = dte;
        }

        /// <summary>Knows one command: OpenProject, which adds the (quoted) project file in CustomIn.</summary>
        public void Raise(string Guid, int ID, ref object CustomIn, ref object CustomOut)
        {
            // Any other command throws here, while Visual Studio carries out any registered
            // command by its GUID and id.
            if (new Guid(Guid) != VSConstants.GUID_VSStandardCommandSet97 || ID != (int)VSConstants.VSStd97CmdID.OpenProject)
                throw new NotSupportedException("Command " + Guid + " " + ID);
            dte.Solution.AddFromFile(((string)CustomIn).Trim('"'));
        }
    }

    public class ToolWindows
    {
        internal ToolWindows(DTE2 dte)
        {
            SolutionExplorer = new UIHierarchy(dte);
        }

        public UIHierarchy SolutionExplorer { get; }
    }

    /// <summary>Solution Explorer as a plain tree: the selected project, its items below it.</summary>
    public class UIHierarchy
    {
        readonly DTE2 dte;

        internal UIHierarchy(DTE2 dte)
        {
            this.dte = dte;
        }

        /// <summary>
        /// Only the selected project can be in the selection; project items are never selected
        /// here, unlike in Solution Explorer.
        /// </summary>
        public object SelectedItems => dte.Selected == null ? new object[0] : new object[] { new UIHierarchyItem(dte, dte.Selected) };

        /// <summary>
        /// Empty in this stub, while in Solution Explorer it carries out the selected node's
        /// default action, such as opening a file.
        /// </summary>
        public void DoDefaultAction()
        {
        }
    }

    public class UIHierarchyItem
    {
        internal UIHierarchyItem(DTE2 dte, object item)
        {
            DTE = dte;
            Object = item;
            var children = (item as Project)?.ProjectItems.Select(i => new UIHierarchyItem(dte, i));
            UIHierarchyItems = new UIHierarchyItems(children ?? Enumerable.Empty<UIHierarchyItem>());
        }

        public DTE DTE { get; }

        public object Object { get; }

        public UIHierarchyItems UIHierarchyItems { get; }

        public void Select(vsUISelectionType how)
        {
            // The selection type is ignored, and only a project changes the selection; selecting a
            // project item does nothing here.
            if (Object is Project project) ((DTE2)DTE).Selected = project;
        }
    }

    public class UIHierarchyItems : IEnumerable<UIHierarchyItem>
    {
        readonly List<UIHierarchyItem> items;

        internal UIHierarchyItems(IEnumerable<UIHierarchyItem> items)
        {
            this.items = items.ToList();
            Expanded = this.items.Count > 0;
        }

        public bool Expanded { get; set; }

        public IEnumerator<UIHierarchyItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Empty here, while Visual Studio's Events itself exposes SolutionEvents, BuildEvents and the
    /// other event sources; here they are reached only through Events2.
    /// </summary>
    public class Events
    {
    }

    public class SolutionEvents
    {
        public event Action Opened;
        public event Action<Project> ProjectAdded;

        internal void RaiseOpened() => Opened?.Invoke();
        internal void RaiseProjectAdded(Project project) => ProjectAdded?.Invoke(project);
    }

    public class ProjectsEvents
    {
        /// <summary>
        /// Nothing in this stub raises this event.
        /// </summary>
        public event Action<Project> ItemAdded;
    }

    public class ProjectItemsEvents
    {
        public event Action<ProjectItem> ItemAdded;
        public event Action<ProjectItem> ItemRemoved;
        public event Action<ProjectItem, string> ItemRenamed;

        internal void RaiseItemAdded(ProjectItem item) => ItemAdded?.Invoke(item);
        internal void RaiseItemRemoved(ProjectItem item) => ItemRemoved?.Invoke(item);
        internal void RaiseItemRenamed(ProjectItem item, string oldName) => ItemRenamed?.Invoke(item, oldName);
    }

    public class DocumentEvents
    {
        public event Action<Document> DocumentSaved;

        internal void RaiseDocumentSaved(Document document) => DocumentSaved?.Invoke(document);
    }

    public class BuildEvents
    {
        public event Action<vsBuildScope, vsBuildAction> OnBuildBegin;
        public event Action<vsBuildScope, vsBuildAction> OnBuildDone;

        /// <summary>A solution build: begin, then done.</summary>
        internal void RaiseBuild()
        {
            // No build runs in between: OnBuildDone's handlers follow OnBuildBegin's at once on
            // the calling thread, and no project is compiled.
            OnBuildBegin?.Invoke(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
            OnBuildDone?.Invoke(vsBuildScope.vsBuildScopeSolution, vsBuildAction.vsBuildActionBuild);
        }
    }
}

namespace EnvDTE80
{
    using EnvDTE;

    public class Events2 : Events
    {
        public SolutionEvents SolutionEvents { get; } = new SolutionEvents();
        public ProjectsEvents ProjectsEvents { get; } = new ProjectsEvents();
        public ProjectItemsEvents ProjectItemsEvents { get; } = new ProjectItemsEvents();
        public DocumentEvents DocumentEvents { get; } = new DocumentEvents();
        public BuildEvents BuildEvents { get; } = new BuildEvents();
    }

    public class DTE2 : DTE
    {
        internal DTE2()
        {
            Solution = new Solution(this);
            Commands = new Commands(this);
            ToolWindows = new ToolWindows(this);
        }

        public Solution Solution { get; }

        public Commands Commands { get; }

        public ToolWindows ToolWindows { get; }

        public Events Events => Events2;

        internal Events2 Events2 { get; } = new Events2();

        /// <summary>The project selected in Solution Explorer.</summary>
        internal Project Selected { get; set; }

        public object ActiveSolutionProjects => Selected == null ? new object[0] : new object[] { Selected };

        /// <summary>Raises an event on the host's main thread, at once when already there.</summary>
        internal void Raise(Action raise)
        {
            if (Host.Current.IsMainThread) raise();
            else Host.Current.Post(raise);
        }
    }
}
