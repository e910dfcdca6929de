/*
 * Launches a separate SQL Server process for the tests and gives them a connection string to it.
 * The constructor finds the newest server build, picks a free local port, starts the process with
 * that port and the database script, and blocks until the process prints its first line. Dispose
 * kills the process. The xUnit collection below lets every test class in the "database" collection
 * share one instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace syrevik.tests
{
    // Starts the SQL Server stand-in (stubs/SqlServer) on a free port with the project's database script.
    public class SqlServerFixture : IDisposable
    {
        private readonly Process _server;
        public readonly string ConnectionString;

        public SqlServerFixture()
        {
            // Goes four folders up from the test binaries' folder, so stubs/ and syrevik.database/
            // resolve from there.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            // If several builds of SqlServer.dll exist under bin, the most recently written one is
            // used.
            string server = Directory.GetFiles(Path.Combine(root, "stubs/SqlServer/bin"), "SqlServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            // Binding to port 0 lets the OS choose an unused port. Stopping the listener releases
            // that port so the server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _server = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\"", server, port, Path.Combine(root, "syrevik.database/sql/syrevik.sql")))
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the first output line. Without this, tests could try to connect before
            // the script has run.
            _server.StandardOutput.ReadLine(); // written once the script has run and the port listens
            ConnectionString = "Data Source=127.0.0.1," + port + ";User ID=syrevik;Password=syrevik;";
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture> { }
}
