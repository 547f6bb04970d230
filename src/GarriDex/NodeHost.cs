/*
 * Runs node.exe with given arguments and returns its captured output. Execute asks NodePath for an
 * executable, which searches each PATH entry and stores the first hit in a shared static field,
 * then hands a ProcessStartInfo to ExecuteAsync and logs the standard output it returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using GarriDex.Helpers;
using EnvDTE;
using System.Windows.Forms;

namespace GarriDex
{
    public class NodeHost
    {
        private static string _nodePath = "\"" + Path.Combine(
                          Path.Combine(Path.GetDirectoryName(typeof(EgretHost).Assembly.Location), "Resources"),
                          @"EgretEngine\node.exe") +"\"";
        public static  async Task<ProcessResult> Execute(string args, string workDir = null)
        {
            string nodePath = NodePath;
            // An empty path means no PATH directory holds node.exe; the user is told, and callers
            // get null instead of a result, so they must check for it.
            if(nodePath=="")
            {
                Logger.ShowMessage("No NodeJS found, please install Egret first", "GarriDex", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return null;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(nodePath, args);
            if (workDir != null)
            {
                startInfo.WorkingDirectory = workDir;
            }
            var ret = await startInfo.ExecuteAsync();
            Logger.Log(ret.Output);  
            return ret;
        }
        public static string NodePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PATH");
                var pathArr = path.Split(';');
                foreach (var p in pathArr)
                {
                    // A PATH entry may be wrapped in quotes, which Path.Combine does not take.
                    var finalPath = Path.Combine(p.Trim('"'), "node.exe");
                    if (File.Exists(finalPath))
                    {
                        // The first matching entry wins, so with PATH "C:\a;C:\b" and node.exe in
                        // both, C:\a\node.exe is used; the field is rewritten on every read.
                        _nodePath = finalPath;
                        return _nodePath;
                    }
                }
                _nodePath = "";
                return _nodePath;
            }
        }
    }
}
