/*
 * Runs the Device.dll program as a child dotnet process whose HOME and working directory are the
 * same folder. It writes commands to the program's standard input and gathers every output line
 * into one shared list. Screen sends a screen command and cuts the next page block out of the
 * lines that arrive after it. WaitFor and Until are built on Screen, and Quit or Dispose end the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Messenger.Tests
{
    /// <summary>
    /// The device stand-in started as a child process with its own HOME, fed typed commands.
    /// </summary>
    public sealed class DeviceSession : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Holds stdout and stderr lines in arrival order, filled from the reader threads; every
        /// read and every write takes the lock on this list.
        /// </summary>
        private readonly List<string> lines = new List<string>();

        /// <summary>
        /// These bracketed prefixes belong to a page; Screen drops every other line that starts
        /// with a bracket, including the [stderr] lines.
        /// </summary>
        private static readonly string[] ScreenItems = { "[entry ", "[button ", "[row ", "[toolbar " };

        public string Home { get; }

        public DeviceSession(string home = null)
        {
            // Passing an existing home lets a new session work on the files an earlier session
            // left there.
            Home = home ?? Directory.CreateTempSubdirectory("messenger-home").FullName;
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Home,
            };
            start.ArgumentList.Add(Path.Combine(StubServer.Root, "stubs/Device/bin/Debug/net10.0/Device.dll"));
            start.Environment["HOME"] = Home;
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add("[stderr] " + e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Output
        {
            get { lock (lines) return string.Join("\n", lines); }
        }

        public void Send(string command) => process.StandardInput.WriteLine(command);

        /// <summary>Waits, with the device's own wait, until the text shows, then reads the screen.</summary>
        public List<string> WaitFor(string text, int seconds = 60)
        {
            Send($"wait {text} {seconds}");
            return Screen();
        }

        /// <summary>The lines of the page on top, without toasts, alerts and notifications.</summary>
        public List<string> Screen()
        {
            int start;
            // Only lines that arrive after this count are searched, so an older page already in
            // the log is never returned.
            lock (lines) start = lines.Count;
            Send("screen");
            var until = DateTime.UtcNow.AddSeconds(120);
            while (DateTime.UtcNow < until)
            {
                lock (lines)
                {
                    // Example: the new lines "[toast x]", "== Inbox", "[row A]" and "" filter to
                    // "== Inbox", "[row A]" and "". First is then 0 and end is 2, so the result is
                    // the header and the row.
                    var page = lines.Skip(start).Where(x => !x.StartsWith("[") || ScreenItems.Any(x.StartsWith)).ToList();
                    var first = page.FindIndex(x => x.StartsWith("== "));
                    // end stays -1 until an empty line follows the header. It can't be 0, because
                    // a header line is never empty, so end > 0 means the block is complete.
                    var end = first < 0 ? -1 : page.FindIndex(first, x => x.Length == 0);
                    if (end > 0)
                        return page.GetRange(first, end - first);
                }
                if (process.HasExited)
                    break;
                Thread.Sleep(50);
            }
            throw new Exception("no screen; the device wrote:\n" + Output);
        }

        /// <summary>Reads the screen until it meets the condition.</summary>
        public List<string> Until(Func<List<string>, bool> condition, int seconds = 60)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var screen = Screen();
                if (condition(screen))
                    return screen;
                // The deadline is checked after the condition, so at least one screen is always
                // read. Each Screen call may itself wait up to 120 seconds past the deadline.
                if (DateTime.UtcNow > until)
                    throw new Exception("the screen never met the condition:\n" + string.Join("\n", screen) + "\nthe device wrote:\n" + Output);
                Thread.Sleep(200);
            }
        }

        public void Quit()
        {
            Send("quit");
            if (!process.WaitForExit(60000))
                throw new Exception("device did not quit");
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill(true);
                process.WaitForExit();
            }
            process.Dispose();
        }
    }
}
