/*
 * Starts the project's bash stub scripts as child processes with RUN and PORT in their
 * environment. It also offers helpers to wait for them with a time limit, capture a plain
 * command's output and poll a condition. Top lies four folders above the test assembly's folder
 * and Run lies under it, so the tests and the stubs share one working tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Runs the project's own start scripts (stubs/) as processes, in a folder of the tests' own.
    /// </summary>
    static class Suite
    {
        public static readonly string Top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public static readonly string Run = Path.Combine(Top, "run", "test");

        public static Process Start(string command, string args, params string[] env)
        {
            var psi = new ProcessStartInfo("bash", Path.Combine(Top, "stubs", command) + " " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["RUN"] = Run;
            psi.EnvironmentVariables["PORT"] = "8939";
            // Each extra entry is "NAME=value", split at the first '='. Entries are applied after
            // RUN and PORT, so one can override either. An entry without '=' throws, because
            // Substring gets -1.
            foreach (string e in env)
                psi.EnvironmentVariables[e.Substring(0, e.IndexOf('='))] = e.Substring(e.IndexOf('=') + 1);
            var p = Process.Start(psi);
            // Empty handlers with asynchronous reading keep both redirected pipes drained, so a
            // script that writes a lot cannot stall on a full pipe.
            p.OutputDataReceived += (s, a) => { };
            p.ErrorDataReceived += (s, a) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        public static int Exec(string command, string args, params string[] env)
        {
            using (Process p = Start(command, args, env))
            {
                // The second, untimed WaitForExit also waits for the asynchronous readers to reach
                // end of stream before ExitCode is read.
                if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(command + " " + args); }
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>Runs a plain command and gives its standard output.</summary>
        public static string Output(string file, string args)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                string s = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return s.Trim();
            }
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            // Checks every 100 ms, seconds * 10 times, then once more. With seconds = 2 that is 21
            // checks, and 0 gives a single check.
            for (int i = 0; i < seconds * 10; i++)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
