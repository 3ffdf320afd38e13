using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LicenseHelper.Tests
{
    public class ProgramTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        // Runs the built program as its callers do: its own process, standard input redirected.
        private (int ExitCode, string Output) Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LicenseHelper.dll"));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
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
            File.WriteAllBytes(source, new byte[] { 1, 2, 0, 255 });
            File.WriteAllText(dest, "old license");
            Assert.Equal(0, Run("copy", source, dest).ExitCode);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(dest));

            File.Delete(dest);
            Assert.Equal(1, Run("copy", source).ExitCode);
            Assert.Equal(new[] { source }, Directory.GetFiles(dir));

            var (code, output) = Run("copy", Path.Combine(dir, "missing.lic"), dest);
            Assert.Equal(1, code);
            Assert.Contains("Error copying the license file.", output);
        }
    }
}
