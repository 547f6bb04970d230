// Stand-in for the Visual Studio host program, not Visual Studio: it loads a package assembly,
// sites its package and calls Initialize, runs a main-thread loop with a SynchronizationContext,
// and takes typed commands from standard input. Status bar text and output window lines go to
// standard output.
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioHost
{
    public class Host : SynchronizationContext, IServiceProvider, IVsStatusbar, IVsOutputWindow, IVsOutputWindowPane
    {
        const string Usage = @"commands:
  open <solution folder>         open the .csproj files below it as the solution
  add <project file>             add a project to the solution
  select <project name>          select a project in Solution Explorer
  commands                       list the registered menu commands and their state
  invoke <id> [argument]         invoke a menu command by id (0x103 or 259)
  build                          build the solution
  additem <file>                 add a file to the selected project
  remove <file>                  delete a project item
  rename <file> <new name>       rename a project item
  save <file>                    save a project item's document
  quit";

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly System.Threading.Thread mainThread;
        Guid paneGuid;

        public Host()
        {
            Current = this;
            Dte = new DTE2();
            ServiceProvider.GlobalProvider = new ServiceProvider(this);
            mainThread = new System.Threading.Thread(Loop) { IsBackground = true, Name = "Main" };
            mainThread.Start();
        }

        public static Host Current { get; private set; }

        public DTE2 Dte { get; }

        public Package Package { get; private set; }

        /// <summary>Where the host's lines go: standard output, unless replaced.</summary>
        public Action<string> Print = Console.WriteLine;

        public bool IsMainThread => System.Threading.Thread.CurrentThread == mainThread;

        /// <summary>Runs queued work on the main thread; an exception that a handler throws is
        /// printed and the loop goes on.</summary>
        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Print("[exception] " + e);
                }
            }
        }

        public void Post(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            var done = new TaskCompletionSource<bool>();
            queue.Add(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Finds the package class in the assembly, sites it and so initializes it.</summary>
        public Package Load(string assemblyPath)
        {
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(assemblyPath).GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types whose base class can't be loaded here (WPF under Mono) are left out.
                types = e.Types;
            }
            var type = types.First(t => t != null && !t.IsAbstract && typeof(Package).IsAssignableFrom(t));
            Invoke(() =>
            {
                Package = (Package)Activator.CreateInstance(type);
                Package.SetSite(this);
            });
            return Package;
        }

        public OleMenuCommandService MenuCommands => (OleMenuCommandService)((IServiceProvider)Package).GetService(typeof(IMenuCommandService));

        /// <summary>
        /// Only DTE, the status bar and the output window are served here; any other service type
        /// gives null, where Visual Studio provides many more.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(DTE)) return Dte;
            if (serviceType == typeof(SVsStatusbar) || serviceType == typeof(SVsOutputWindow)) return this;
            return null;
        }

        public int SetText(string pszText)
        {
            // The text is printed as a line and not kept, so there is no status bar text to read
            // back.
            Print("[status] " + pszText);
            return VSConstants.S_OK;
        }

        public int GetPane(ref Guid rguidPane, out IVsOutputWindowPane ppPane)
        {
            // Only the pane from the latest CreatePane call is found here; Visual Studio keeps
            // every pane created.
            ppPane = rguidPane == paneGuid ? this : null;
            return ppPane == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int CreatePane(ref Guid rguidPane, string pszPaneName, int fInitVisible, int fClearWithSolution)
        {
            // The pane name and both flags are ignored, and a later call replaces the earlier
            // pane's GUID.
            paneGuid = rguidPane;
            return VSConstants.S_OK;
        }

        public int OutputString(string pszOutputString)
        {
            // Trailing whitespace, such as the line end that Logger.Log appends, is trimmed
            // because Print ends the line itself; Visual Studio writes the text as given.
            Print("[output] " + pszOutputString.TrimEnd());
            return VSConstants.S_OK;
        }

        /// <summary>Carries out one typed command on the main thread.</summary>
        public void Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : null;
            var solution = Dte.Solution;
            switch (words[0])
            {
                case "open":
                    solution.Open(rest);
                    break;
                case "add":
                    solution.AddFromFile(rest);
                    break;
                case "select":
                    Dte.Selected = solution.Projects.Cast<Project>().First(p => p.Name == rest);
                    break;
                case "commands":
                    foreach (var command in MenuCommands.Commands)
                    {
                        _ = command.OleStatus; // raises BeforeQueryStatus
                        Print(string.Format("0x{0:x} {1}{2}", command.CommandID.ID, command.Enabled ? "enabled" : "disabled", command.Checked ? " checked" : ""));
                    }
                    break;
                case "invoke":
                    var parts = rest.Split(new[] { ' ' }, 2);
                    var id = parts[0].StartsWith("0x") ? Convert.ToInt32(parts[0], 16) : int.Parse(parts[0]);
                    MenuCommands.Commands.First(c => c.CommandID.ID == id).Invoke(parts.Length > 1 ? parts[1] : null);
                    break;
                case "build":
                    Dte.Events2.BuildEvents.RaiseBuild();
                    break;
                case "additem":
                    Dte.Selected.ProjectItems.AddFromFile(rest);
                    break;
                case "remove":
                    solution.FindProjectItem(rest).Delete();
                    break;
                case "rename":
                    var names = rest.Split(' ');
                    solution.FindProjectItem(names[0]).Name = names[1];
                    break;
                case "save":
                    Dte.Events2.DocumentEvents.RaiseDocumentSaved(new Document(solution.FindProjectItem(rest)));
                    break;
                default:
                    Print(Usage);
                    break;
            }
        }

        /// <summary>Usage: VisualStudioHost.exe [package assembly], GarriDex.dll beside it by default.</summary>
        public static void Main(string[] args)
        {
            var host = new Host();
            var assembly = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarriDex.dll");
            host.Load(Path.GetFullPath(assembly));
            host.Print("Package loaded. Type 'help' for the commands.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0) continue;
                var typed = line;
                host.Post(() => host.Execute(typed));
            }
            host.Invoke(() => { });
        }
    }
}
