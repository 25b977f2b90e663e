/*
 * Launches the terminal program as 'dotnet Terminal.dll' with the given arguments and gathers its
 * standard output and standard error into one list of lines, in arrival order. Output arrives on
 * background threads through Add, which appends under a lock and pulses. WaitForLine blocks on
 * that lock until a line matches or TestVim.Wait passes. Listening starts the program in listen
 * mode and returns only after it has printed a line containing "listening".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Ixdara.Vim.Tests
{
    /// <summary>
    /// Runs the stand-in terminal of stubs/Terminal as a child process, keeps what it writes on
    /// standard output and types lines on its standard input.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public StandIn(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // Terminal.dll is looked for beside the test assembly, and ArgumentList passes each
            // argument whole, so values with spaces need no quoting.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Terminal.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            process = new Process { StartInfo = start };
            // Error output lands in the same list, so WaitForLine also matches and reports lines
            // from standard error.
            process.OutputDataReceived += (sender, e) => Add(e.Data);
            process.ErrorDataReceived += (sender, e) => Add(e.Data);
            process.Start();
            // Asynchronous reading can begin only after Start; without these calls the handlers
            // never fire.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Starts a stand-in that the register dials, and waits until it listens.</summary>
        public static StandIn Listening(int port, params string[] args)
        {
            // With port 9100, for example, the arguments become --listen 9100 followed by any
            // extra ones.
            var list = new List<string> { "--listen", port.ToString() };
            list.AddRange(args);
            var standIn = new StandIn(list.ToArray());
            standIn.WaitForLine(line => line.Contains("listening"));
            return standIn;
        }

        public bool HasExited { get { return process.HasExited; } }

        public string WaitForLine(Func<string, bool> match)
        {
            DateTime end = DateTime.UtcNow + TestVim.Wait;
            lock (lines)
            {
                while (true)
                {
                    // Find returns the earliest matching line, and lines are never removed, so a
                    // line printed before the call still matches.
                    string found = lines.Find(line => match(line));
                    if (found != null)
                    {
                        return found;
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("The stand-in did not print the line; it printed:\n" + string.Join("\n", lines));
                    }
                    Monitor.Wait(lines, left);
                }
            }
        }

        public void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            // Flush pushes the line through at once, so the program does not wait for a buffer to
            // fill.
            process.StandardInput.Flush();
        }

        public bool WaitForExit()
        {
            // Returns false when the program is still running after TestVim.Wait; the cast to int
            // drops fractional milliseconds.
            return process.WaitForExit((int)TestVim.Wait.TotalMilliseconds);
        }

        private void Add(string line)
        {
            // A null line marks the end of a stream and is dropped.
            if (line == null)
            {
                return;
            }
            lock (lines)
            {
                lines.Add(line);
                Monitor.PulseAll(lines);
            }
        }

        public void Dispose()
        {
            // An InvalidOperationException from the process is ignored, so Dispose still reaches
            // process.Dispose.
            try
            {
                if (!process.HasExited)
                {
                    // Kill(true) ends the whole process tree, and the wait for exit is then capped
                    // at 5000 milliseconds.
                    process.Kill(true);
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }
    }
}
