/*
 * Helpers that launch the built programs under mono and run the DeviceStandIn reader beside them.
 * Run resolves paths from the repository root and starts processes with redirected streams and
 * extra environment variables. Program runs one process to completion with a timeout. StandIn
 * wraps one DeviceStandIn process: it creates a temporary directory for the terminal link and the
 * state file, starts the process, waits for the link, collects its output in Log, and stops it on
 * Dispose. Plug and Unplug can be called again to reconnect the same reader with the same state
 * file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The SDK keeps one controller and one connection list per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>Runs the built programs and the stand-in reader as their users do, under Mono.</summary>
    internal static class Run
    {
        /// <summary>
        /// Three levels above the test binary's directory. Exe then joins a project folder,
        /// bin/Debug and the file name.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));

        public static string Exe(string part, string name) => Path.Combine(Root, part, "bin", "Debug", name);

        public static Process Start(string exe, string args, IDictionary<string, string> env = null, string workDir = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true,
                WorkingDirectory = workDir ?? Path.GetDirectoryName(exe)
            };
            // Set before the caller's variables, so an env entry with the same name overrides it.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (env != null)
                foreach (var e in env) psi.EnvironmentVariables[e.Key] = e.Value;
            return Process.Start(psi);
        }

        /// <summary>Runs a program to its end; returns its exit code and what it printed.</summary>
        public static (int code, string output) Program(string exe, string args, IDictionary<string, string> env = null, string input = "", int timeoutMs = 120000)
        {
            using (var p = Start(exe, args, env))
            {
                // Both streams are drained asynchronously before the input is written. Without
                // that, a child that prints a lot could block on a full pipe while this side waits
                // for it.
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                p.StandardInput.Write(input);
                // Closing stdin gives the child end of input. With the default empty input, any
                // read the child makes sees end of input at once.
                p.StandardInput.Close();
                if (!p.WaitForExit(timeoutMs)) { p.Kill(); throw new TimeoutException(exe + " " + args + "\n" + output.Result); }
                // Standard output comes first and standard error after it, so the two are not
                // interleaved in time order.
                return (p.ExitCode, output.Result + err.Result);
            }
        }

        public static string TempDir()
        {
            // A fresh directory named sec- plus the first 8 hex digits of a new GUID.
            var d = Path.Combine(Path.GetTempPath(), "sec-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d);
            return d;
        }
    }

    /// <summary>The stand-in reader on a pseudo-terminal (and optionally TCP); disposing it unplugs it.</summary>
    internal sealed class StandIn : IDisposable
    {
        public readonly string Dir = Run.TempDir();
        public readonly string Tty;
        private Process process;
        private readonly string args;
        public readonly System.Text.StringBuilder Log = new System.Text.StringBuilder();

        public StandIn(string options = "", string tty = null)
        {
            Tty = tty ?? Path.Combine(Dir, "ttyGT0");
            args = "-link:" + Tty + " -state:" + Path.Combine(Dir, "state") + " " + options;
            Plug();
        }

        public void Plug()
        {
            process = Run.Start(Run.Exe("stubs/DeviceStandIn", "DeviceStandIn.exe"), args);
            process.OutputDataReceived += (s, e) => { lock (Log) Log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // Waits up to 100 × 100 ms = 10 s for the process to create the Tty link before
            // failing the test.
            for (var i = 0; i < 100 && !File.Exists(Tty); i++) Thread.Sleep(100);
            Assert.True(File.Exists(Tty), "stand-in did not link " + Tty);
        }

        public void Unplug()
        {
            if (process == null || process.HasExited) return;
            // Sends SIGTERM through the kill command rather than calling Process.Kill, which sends
            // SIGKILL on Unix. It then waits up to 5 s for the process to exit and up to 5 s more
            // for the Tty link to disappear.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(5000);
            for (var i = 0; i < 50 && File.Exists(Tty); i++) Thread.Sleep(100);
        }

        /// <summary>
        /// Empty when the process has not yet written a state file.
        /// </summary>
        public string State => File.Exists(Path.Combine(Dir, "state")) ? File.ReadAllText(Path.Combine(Dir, "state")) : "";

        public void Dispose() => Unplug();
    }
}
