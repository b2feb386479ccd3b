/*
 * Builds a throwaway test environment: a fresh temporary folder, a StandInServer on a free
 * loopback port that saves what it receives under the folder's "server" subfolder, and a
 * settings.json that points logging and both server URLs at them. Tests write sessions with
 * WriteSession, run the code under test against Config, then inspect the results through Archives,
 * Received and ArchivedSessions. Dispose stops the server before deleting the whole folder,
 * including everything the server saved.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NationalInstruments.UDC.Core;
using NationalInstruments.UDC.Core.Configuration;
using NationalInstruments.UDC.Core.Logging;
using NationalInstruments.UDC.Slcp.LogReader;
using StandIns;

namespace Tests
{
    /// <summary>
    /// A temporary folder with its own settings file, logging folder and stand-in server.
    /// </summary>
    internal sealed class Sandbox : IDisposable
    {
        public Sandbox(string settings = "")
        {
            Folder = Directory.CreateTempSubdirectory().FullName;
            // Binding to port 0 lets the operating system choose a free loopback port. The
            // listener is stopped right away so the StandInServer can bind that same port.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            StandInServer = new StandInServer(port, Path.Combine(Folder, "server"));
            Server = $"http://localhost:{port}";

            SettingsFile = Path.Combine(Folder, "settings.json");
            // The settings argument is spliced in just before the closing brace, so it must begin
            // with a comma, as in ", \"TestMode\": \"Zip\"". The empty default leaves the JSON as
            // written.
            File.WriteAllText(SettingsFile, $"{{\"LoggingDirectory\": \"{Folder}\", \"UploadServer\": \"{Server}/upload\", \"SfServer\": \"{Server}/sf\", " +
                $"\"MaxZipSize\": 1000000, \"DefaultUploadTimeIncrement\": 6048000000000 {settings}}}");
            Config = new Config(UdcApplicationType.Test, SettingsFile);
            // Logs is the logging folder that Config resolves from the settings, created if it is
            // absent. Tests look for logs and archives here rather than in Folder.
            Logs = Directory.CreateDirectory(Config.GetLoggingDirectory()).FullName;
        }

        public string Folder { get; }
        public string Server { get; }
        public StandInServer StandInServer { get; }
        public string SettingsFile { get; }
        public Config Config { get; }
        public string Logs { get; }

        /// <summary>
        /// Files the stand-in server saved under the path.
        /// </summary>
        public string[] Received(string path)
        {
            string folder = Path.Combine(Folder, "server", path);
            // A path the server never saved to gives an empty array instead of throwing.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories) : new string[0];
        }

        public string[] Archives()
        {
            return Directory.GetFiles(Logs, "*.zip");
        }

        /// <summary>
        /// Writes a whole session into the logging folder as a client program would.
        /// </summary>
        public void WriteSession(string clientId, params (string Name, string Value)[] rows)
        {
            // The using block disposes the logger only after the footer is written, so a complete
            // session is left on disk.
            using (var logger = new NativeLogger(Logs))
            {
                logger.Start(clientId);
                logger.LogSessionHeader(clientId, "1.0");
                foreach (var row in rows)
                {
                    logger.Log(row.Name, row.Value);
                }

                logger.LogSessionFooter();
            }
        }

        /// <summary>
        /// The sessions held in every archive under the sandbox, the server's included.
        /// </summary>
        public SlcpData[] ArchivedSessions()
        {
            string extracted = Path.Combine(Folder, "extracted");
            // The search covers the whole sandbox, so archives in Logs and those the server saved
            // are extracted into one folder. Passing true lets same-named entries from different
            // archives overwrite each other.
            foreach (string archive in Directory.GetFiles(Folder, "*.zip", SearchOption.AllDirectories))
            {
                ZipFile.ExtractToDirectory(archive, extracted, true);
            }

            // The extracted folder serves both as the place sessions are read from and as the
            // logger's folder.
            return new NationalInstruments.UDC.Slcp.LogReader.Internal.LogReader().ReadSessions(extracted, new NativeLogger(extracted)).ToArray();
        }

        public void Dispose()
        {
            StandInServer.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
