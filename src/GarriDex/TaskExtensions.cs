/*
 * Adds task helpers that log faults instead of leaving them unobserved, and runs an external
 * process asynchronously. ExecuteAsync starts the process on a thread-pool thread and completes a
 * TaskCompletionSource with either a ProcessResult or the exception raised, so callers such as
 * NodeHost.Execute simply await it.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Text;
using System.Threading;
using GarriDex.Helpers;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace GarriDex
{
    public static class TaskExtensions
    {
        /// <summary>
        /// The returned task is the original one, so awaiting it still throws; the fault is logged
        /// in addition.
        /// </summary>
        public static Task HandleErrors(this Task task, string operation)
        {
            DoNotWait(task,operation);
            return task;
        }
        
        public static void DoNotWait(this Task task, string operation)
        {
            // OnlyOnFaulted keeps the continuation from running for completed or cancelled tasks,
            // and reading t.Exception marks the fault as observed.
            task.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Logger.Log("An exception was thrown when " + operation + ": " + String.Join(Environment.NewLine, t.Exception.InnerExceptions));
                }
            },TaskContinuationOptions.OnlyOnFaulted);
        }

        public static Task<T> HandleErrors<T>(this Task<T> task, string operation)
        {
            // A faulted task becomes a successful one whose result is default(T), so after
            // logging, a failure reaches the caller as null for reference types or zero for
            // numbers.
            return task.ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        string error = "An exception was thrown when " + operation + ": " + String.Join(Environment.NewLine, t.Exception.InnerExceptions);
                        Logger.Log(error);
                        return default(T);
                    }

                    return t.Result;
                });
        }
        public static Task<ProcessResult> ExecuteAsync(this ProcessStartInfo startInfo)
        {
            TaskCompletionSource<ProcessResult> processTaskCompletionSource = new TaskCompletionSource<ProcessResult>();
            // Climbs to the nearest existing ancestor, so a working directory of C:\a\b\c where
            // only C:\a exists becomes C:\a; the caller's startInfo is changed in place.
            while(!string.IsNullOrEmpty(startInfo.WorkingDirectory)&& !Directory.Exists(startInfo.WorkingDirectory))
            {
                startInfo.WorkingDirectory = Directory.GetParent(startInfo.WorkingDirectory).FullName;
            }
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            // Redirecting standard output and error requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.RedirectStandardError = true;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            p.StartInfo = startInfo;
            ThreadPool.QueueUserWorkItem(new WaitCallback((_) =>
            {               
                try
                {
                    p.Start();
                    // Both outputs are drained before WaitForExit so that a full pipe buffer cannot
                    // stall the child; standard error is read and dropped.
                    p.BeginErrorReadLine();
                    var standardOutput = p.StandardOutput.ReadToEnd();
                    // WaitForExit after ReadToEnd makes ExitCode available; the Process object is
                    // kept in the result and not disposed here.
                    p.WaitForExit();
                    var result = new ProcessResult()
                    {
                        ExitCode = p.ExitCode,
                        Output = standardOutput,
                        Process = p
                    };
                    processTaskCompletionSource.TrySetResult(result);                
                }
                catch (Exception ex)
                {
                    // A process that cannot start or be read faults the task instead of the host.
                    processTaskCompletionSource.TrySetException(ex);
                }
            }));
            return processTaskCompletionSource.Task;            
        }

        private static string GetRandomFileName()
        {
            return Path.Combine(GarriDexPackage.GarriDexPath, string.Format("{0}", System.IO.Path.GetRandomFileName()));
        }
    }
}
