/*
 * Starts the Server.dll program as a child dotnet process on a loopback port and waits until its
 * version endpoint answers. It then gives tests the server's URL and an Admin call for reading or
 * seeding its data. Root is found once, by walking up to the folder that holds Messenger.sln, and
 * it locates both the server binaries and the default sample data file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Messenger.Tests
{
    /// <summary>
    /// Runs stubs/Server as a child process on a free loopback port.
    /// </summary>
    public sealed class StubServer : IDisposable
    {
        public static readonly string Root = FindRoot();
        private readonly Process process;
        /// <summary>
        /// Accepts any server certificate, so Admin and the startup probe also reach a stub started
        /// with https.
        /// </summary>
        private readonly HttpClient http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (a, b, c, d) => true });

        public string Url { get; }
        public int Port { get; }

        public StubServer(bool https = false, string dataFile = null, int port = 0)
        {
            Port = port == 0 ? FreePort() : port;
            Url = $"{(https ? "https" : "http")}://127.0.0.1:{Port}/";
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Root,
            };
            foreach (var arg in new[] { Path.Combine(Root, "stubs/Server/bin/Debug/net10.0/Server.dll"), "--urls", Url.TrimEnd('/'), "--data", dataFile ?? Path.Combine(Root, "stubs/Server/sample-data.json") })
            {
                start.ArgumentList.Add(arg);
            }
            process = Process.Start(start);
            // The empty handlers still let the redirected output be read and discarded, so the
            // child doesn't stall on a full pipe.
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Polls the version route up to 300 times, 100 ms apart, which is roughly 30 seconds
            // plus request time; the first success status returns.
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    http.GetAsync(Url + "Api/System/Version").Result.EnsureSuccessStatusCode();
                    return;
                }
                catch
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception("stub server did not start");
        }

        public static int FreePort()
        {
            // Port 0 makes the OS pick a free port, which is read back and then released for the
            // caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string Admin(string route, string json = null)
        {
            // Sends a GET when no JSON is given and a POST of the JSON otherwise; a non-success
            // status throws.
            var response = json == null
                ? http.GetAsync(Url + "admin/" + route).Result
                : http.PostAsync(Url + "admin/" + route, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string FindRoot()
        {
            var dir = AppContext.BaseDirectory;
            // Climbs parent folders until Messenger.sln appears. Past the filesystem root,
            // GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "Messenger.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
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
