// Stand-in for the telemetry server (SfServer) and the upload server (UploadServer), which cannot
// be had here: it listens on localhost, saves each POST body to /sf or /upload under its folder as
// <path>/<clientId>/<fileName> (a new name when none is given) and answers 200; any other request
// gets 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace StandIns
{
    public sealed class StandInServer : IDisposable
    {
        private static readonly string[] ServedPaths = { "/sf", "/upload" };

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public StandInServer(int port, string folder)
        {
            this.folder = folder;
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Arguments: the port, then the folder the bodies are saved under.
        /// </summary>
        public static void Main(string[] args)
        {
            using (new StandInServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine($"Stand-in server on localhost:{args[0]}, saving under {args[1]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) // Closed
                {
                    return;
                }

                HttpListenerRequest request = context.Request;
                context.Response.StatusCode = 404;
                if (request.HttpMethod == "POST" && ServedPaths.Contains(request.Url.AbsolutePath))
                {
                    string clientId = Path.GetFileName(request.QueryString["clientId"] ?? string.Empty);
                    string fileName = Path.GetFileName(request.QueryString["fileName"] ?? Guid.NewGuid().ToString("N") + ".txt");
                    string target = Path.Combine(folder, request.Url.AbsolutePath.TrimStart('/'), clientId, fileName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (FileStream file = File.Create(target))
                    {
                        request.InputStream.CopyTo(file);
                    }

                    context.Response.StatusCode = 200;
                }

                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
