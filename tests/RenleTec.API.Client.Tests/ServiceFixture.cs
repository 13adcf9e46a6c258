using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace RenleTec.API.Client.Tests
{
    /// <summary>
    /// Starts the service replacement (stubs/RenleTecServer, built beside this project) under mono
    /// on a free loopback port for the tests of the "service" collection, and stops it after them.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        private Process server;

        public Uri BaseUri { get; private set; }

        public ServiceFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // bin/<configuration>/net48 of this project, and the same of the server's.
            DirectoryInfo output = new DirectoryInfo(Path.GetDirectoryName(typeof(ServiceFixture).Assembly.Location));
            string root = output.Parent.Parent.Parent.Parent.Parent.FullName;
            string exe = Path.Combine(root, "stubs", "RenleTecServer", "bin", output.Parent.Name, output.Name, "RenleTecServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string line = server.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening")) throw new InvalidOperationException("Server did not start: " + exe);
            BaseUri = new Uri("http://" + IPAddress.Loopback + ":" + port + "/");
        }

        public RenleTecService Login(string login, string password)
        {
            RenleTecService service = new RenleTecService("tests", BaseUri);
            service.Authenticate(login, password);
            return service;
        }

        public void Dispose()
        {
            if (!server.HasExited) server.Kill();
            server.Dispose();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
