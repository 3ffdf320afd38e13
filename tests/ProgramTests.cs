/*
 * Exercises a command-line license helper by starting its built DLL through dotnet in a separate
 * process, with a fresh temporary directory as the working directory, and checking exit codes,
 * printed messages and resulting files. The copy and download tests place their input files in
 * that directory, and Dispose deletes it recursively. The download test serves files from a local
 * Python FTP server on a free loopback port and waits until it accepts connections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace LicenseHelper.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own directory.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        // Runs the built program as its callers do: its own process, standard input redirected.
        private (int ExitCode, string Output) Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LicenseHelper.dll"));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Output is read to the end before WaitForExit, so a full pipe buffer cannot stall the
            // child while the test waits.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void NoArguments()
        {
            var (code, output) = Run();
            Assert.Equal(1, code);
            Assert.Contains("Incorrect arguments!", output);
        }

        [Fact]
        public void Copy()
        {
            var source = Path.Combine(dir, "my.lic");
            var dest = Path.Combine(dir, "installed.lic");
            // Bytes 0 and 255 make the comparison prove a binary copy, not a text one.
            File.WriteAllBytes(source, new byte[] { 1, 2, 0, 255 });
            File.WriteAllText(dest, "old license");
            Assert.Equal(0, Run("copy", source, dest).ExitCode);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(dest));

            File.Delete(dest);
            // With only one path given, the run must fail and create no file beside the source.
            Assert.Equal(1, Run("copy", source).ExitCode);
            Assert.Equal(new[] { source }, Directory.GetFiles(dir));

            var (code, output) = Run("copy", Path.Combine(dir, "missing.lic"), dest);
            Assert.Equal(1, code);
            Assert.Contains("Error copying the license file.", output);
        }

        [Fact]
        public void Download()
        {
            var served = Directory.CreateDirectory(Path.Combine(dir, "ftp")).FullName;
            var help = new byte[] { 0, 1, 2, 254, 255, 13, 10 };
            File.WriteAllBytes(Path.Combine(served, "help.chm"), help);
            // Port 0 lets the system pick a free port, which is released again for the FTP server
            // to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var server = Process.Start("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {port} -d {served}");
            try
            {
                // Polls at most 100 times at 100 ms, so it waits up to about ten seconds for the
                // server.
                for (var tries = 0; !CanConnect(port) && tries < 100; tries++) Thread.Sleep(100);
                var folder = Path.Combine(dir, "HelpDir");
                // HelpDir does not exist beforehand, so this passes only if the program creates
                // the target folder.
                Assert.Equal(0, Run("download", $"ftp://127.0.0.1:{port}/help.chm", folder, "help.chm").ExitCode);
                Assert.Equal(help, File.ReadAllBytes(Path.Combine(folder, "help.chm")));

                var (code, output) = Run("download", $"ftp://127.0.0.1:{port}/missing.chm", folder, "missing.chm");
                Assert.Equal(1, code);
                Assert.Contains("Error downloading the help file.", output);

                (code, output) = Run("download", $"ftp://127.0.0.1:{port}/help.chm", folder);
                Assert.Equal(1, code);
                Assert.Contains("Incorrect number of arguments", output);
            }
            finally
            {
                // Killing in finally stops the server even when an assertion above throws.
                server.Kill();
            }
        }

        /// <summary>
        /// A SocketException from the connect attempt means nothing is listening on the port yet.
        /// </summary>
        private static bool CanConnect(int port)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
