/*
 * A single shared in-process HTTP server for the tests. Files are registered by URL path with Put
 * and removed with Remove; any other path gets a 404. Every requested path is recorded in
 * Requests, so tests can check which files were fetched.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RFLauncher.Tests
{
    /// <summary>
    /// Serves files on 127.0.0.1 in place of "https://files.example/", and runs the launcher's code
    /// in a LauncherDomain that maps that address onto it.
    /// </summary>
    public sealed class FileServer
    {
        public static readonly FileServer Instance = new FileServer();

        public readonly List<string> Requests = new List<string>();
        public readonly LauncherDomain Launcher;
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly HttpListener listener = new HttpListener();
        private readonly string local;

        private FileServer()
        {
            // Binding to port 0 lets the system pick a free port, which is read back and released
            // so that HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            local = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            listener.Prefixes.Add(local);
            listener.Start();
            listener.BeginGetContext(Serve, null);
            Launcher = LauncherDomain.Start(local);
        }

        public void Put(string path, string text)
        {
            Put(path, Encoding.UTF8.GetBytes(text));
        }

        public void Put(string path, byte[] data)
        {
            // Keys are absolute URL paths such as "/new2/version.txt", which is the form Serve
            // looks up.
            lock (files)
                files[path] = data;
        }

        public void Remove(string path)
        {
            lock (files)
                files.Remove(path);
        }

        private void Serve(IAsyncResult result)
        {
            var context = listener.EndGetContext(result);
            // The next accept is posted before this request is answered, so further requests can
            // be accepted while this one is being written.
            listener.BeginGetContext(Serve, null);

            var path = context.Request.Url.AbsolutePath;
            byte[] data;
            lock (files)
            {
                // Requests shares the files lock because Serve runs on thread-pool callbacks.
                Requests.Add(path);
                files.TryGetValue(path, out data);
            }

            if (data == null)
                context.Response.StatusCode = 404;
            else
                context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
