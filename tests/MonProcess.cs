using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;

namespace AX.Simatic.Monitor.Tests
{
    /// <summary>
    /// Runs mon from <c>Program.Run</c>, behind its start-up checks, in a process of its own:
    /// a lost connection ends mon's process.
    /// </summary>
    internal static class MonProcess
    {
        /// <summary>
        /// Makes this test assembly an entry point of mon, so each run gets a fresh process that
        /// mon may end.
        /// </summary>
        private static int Main(string[] args) => CLI.Program.Run(args);

        public static Process Start(string workingDirectory, params string[] args)
        {
            var startInfo = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = workingDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // dotnet runs the test assembly itself, whose Main passes the arguments to
            // Program.Run.
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Mon.Tests.dll"));
            foreach (var arg in args)
                startInfo.ArgumentList.Add(arg);
            return Process.Start(startInfo);
        }

        public static (int ExitCode, string Output, string Error) Run(params string[] args) =>
            RunIn(Directory.GetCurrentDirectory(), args);

        public static (int ExitCode, string Output, string Error) RunIn(string workingDirectory, params string[] args)
        {
            using var process = Start(workingDirectory, args);
            // Closing the pipe makes any read of standard input see its end rather than wait.
            process.StandardInput.Close();
            // Standard error is drained at the same time as standard output. Reading one after the
            // other can block once the unread pipe's buffer fills.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output, error.Result);
        }
    }

    /// <summary>
    /// The PLC stand-in of stubs/, started on a loopback address with its own plc.json, changed by the test.
    /// </summary>
    internal sealed class PlcStandIn : IDisposable
    {
        private static int _lastAddress = 1;

        private readonly Process _process;
        private readonly string _imagePath = Path.GetTempFileName();

        /// <summary>
        /// An address of its own for each stand-in.
        /// </summary>
        public string Address { get; } = $"127.0.0.{Interlocked.Increment(ref _lastAddress)}";

        public PlcStandIn(string imageChange = "{}")
        {
            ChangeImage(imageChange);
            _process = Process.Start(new ProcessStartInfo("dotnet",
                new[] { Path.Combine(AppContext.BaseDirectory, "Stubs.dll"), Address, _imagePath })
            {
                RedirectStandardOutput = true
            });
            _process.StandardOutput.ReadLine(); // listening
        }

        /// <summary>
        /// Replaces the properties of plc.json that the change names, in one step, as the stand-in reads the image anew.
        /// </summary>
        public void ChangeImage(string imageChange)
        {
            // Each change starts again from the shipped plc.json, so changes don't add up.
            var image = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlcStandIn", "plc.json")));
            foreach (var (key, value) in JsonNode.Parse(imageChange).AsObject())
                image[key] = value?.DeepClone();
            File.WriteAllText(_imagePath + ".new", image.ToJsonString());
            File.Move(_imagePath + ".new", _imagePath, true);
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            File.Delete(_imagePath);
        }
    }
}
