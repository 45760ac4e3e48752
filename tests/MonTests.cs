using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using AX.Simatic.Monitor.Output;
using AX.Simatic.Monitor.Results.Monitor;
using AX.Verifier;
using AX.Verifier.Linux;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AX.Simatic.Monitor.Tests
{
    public class MonTests
    {
        /// <summary>
        /// The longest wait for a line of mon's output or for its exit before a test fails.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        [Fact]
        public void SymbolsAreReadOnceAsTable()
        {
            using var plc = new PlcStandIn();

            // Several symbols go in one argument, separated by spaces.
            var (exitCode, output, _) =
                MonProcess.Run("-t", plc.Address, "-s", "Motor.Running Motor.Speed Tank.Temperature");

            Assert.Equal(0, exitCode);
            // The Symbol column is 16 wide (Tank.Temperature) and the Type column 4 (Bool, Real,
            // Type), with two spaces between columns; Real is written in invariant culture.
            Assert.Equal(Lines(
                "PLC PLC_1 (6ES7 516-3AN02-0AB0): Run",
                "Symbol            Type  Value",
                "Motor.Running     Bool  TRUE",
                "Motor.Speed       Int   1500",
                "Tank.Temperature  Real  -21.5"), output);
        }

        [Fact]
        public void SymbolsOfMonFilesFoundByGlobAreRead()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "line"));
            // Holds a comment line, a blank line, and an indented symbol with a trailing comment;
            // only Motor.Position is expected from it.
            File.WriteAllText(Path.Combine(folder, "line", "motor.mon"), "# motor\n\n  Motor.Position  # DInt\n");
            File.WriteAllText(Path.Combine(folder, "tank.mon"), "Tank.Offset\n");
            // Not matched by the pattern, so Tank.Level must not appear in the output.
            File.WriteAllText(Path.Combine(folder, "tank.txt"), "Tank.Level\n");
            using var plc = new PlcStandIn();

            // The pattern is resolved against the working directory, and ** reaches line/motor.mon
            // as well as the top-level tank.mon.
            var (exitCode, output, _) = MonProcess.RunIn(folder, "-t", plc.Address, "-f", "**/*.mon");
            var (noMatchExitCode, _, noMatchError) = MonProcess.RunIn(folder, "-t", plc.Address, "-f", "**/*.none");

            Assert.Equal(0, exitCode);
            Assert.Contains("Motor.Position  DInt  -120000", output);
            Assert.Contains("Tank.Offset     Int   -12", output);
            // Four lines: the PLC line, the header and the two symbols, so comments, blank lines
            // and tank.txt add no rows.
            Assert.Equal(4, output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Equal(1, noMatchExitCode);
            Assert.Contains("No file matching **/*.none found", noMatchError);
        }

        [Fact]
        public void ValuesAreWrittenAsJson()
        {
            using var plc = new PlcStandIn();

            var (exitCode, output, _) = MonProcess.Run("-t", plc.Address, "-o", "json", "-s", "Tank.Level Tank.HighAlarm");

            Assert.Equal(0, exitCode);
            // JSON output is one line for the whole result.
            var json = JsonNode.Parse(Assert.Single(output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)));
            Assert.Equal("PLC_1", (string)json["plc"]["name"]);
            Assert.Equal("LReal", (string)json["values"][0]["type"]);
            Assert.Equal("1234.5678", (string)json["values"][0]["value"]);
            Assert.Equal("TRUE", (string)json["values"][1]["value"]);
        }

        [Fact]
        public void ValuesAreReadAgainTillX()
        {
            using var plc = new PlcStandIn();
            // -c keeps reading; Start redirects mon's standard input so the test can send x later.
            using var mon = MonProcess.Start(".", "-t", plc.Address, "-c", "-s", "Motor.Speed");

            Assert.Equal("PLC PLC_1 (6ES7 516-3AN02-0AB0): Run", ReadLine(mon));
            plc.ChangeImage("{\"Blocks\":[{\"Name\":\"Motor\",\"Number\":1,\"Bytes\":\"00 00 00 07\"}]}");
            // Skips rows until the new value 7 shows; if it never does, ReadLine's timeout fails
            // the test.
            while (ReadLine(mon) != "Motor.Speed  Int   7")
            {
            }

            mon.StandardInput.Write('x');
            mon.StandardInput.Flush();

            Assert.True(mon.WaitForExit(Timeout));
            Assert.Equal(0, mon.ExitCode);
        }

        /// <summary>
        /// Each row gives the expected exit code, a text expected in output or error, and mon's
        /// arguments.
        /// </summary>
        [Theory]
        [InlineData(1, "Only one of the following options is allowed", "-t", "127.0.0.1", "-f", "a.mon", "-s", "a")]
        [InlineData(1, "One of the following options is required", "-t", "127.0.0.1")]
        [InlineData(1, "Invalid value 'xml'", "-t", "127.0.0.1", "-s", "a", "-o", "xml")]
        [InlineData(1, "Unrecognized option '--bogus'", "-t", "127.0.0.1", "-s", "a", "--bogus")]
        [InlineData(0, "--symbols", "-h")]
        [InlineData(0, "0.16.1+ac5d9b4e08", "--version")]
        public void OptionsAreChecked(int expectedExitCode, string message, params string[] args)
        {
            var (exitCode, output, error) = MonProcess.Run(args);

            Assert.Equal(expectedExitCode, exitCode);
            Assert.Contains(message, output + error);
        }

        [Fact]
        public void UnreachablePlcEndsWithItsMessage()
        {
            var (exitCode, _, error) = MonProcess.Run("-t", "127.0.0.254", "-s", "Motor.Speed");

            Assert.Equal(1, exitCode);
            Assert.Contains("Cannot connect to the PLC at 127.0.0.254", error);
        }

        [Theory]
        [InlineData("{\"Password\":\"secret\"}", "Motor.Speed", "Access denied")]
        [InlineData("{\"Mlfb\":\"6ES7 214-1AG40-0XB0\"}", "Motor.Speed", "PLC_1 (6ES7 214-1AG40-0XB0) is not supported")]
        [InlineData("{}", "Motor.Torque", "no symbol 'Motor.Torque'")]
        [InlineData("{\"Blocks\":[]}", "Motor.Speed", "no block 'Motor' of symbol 'Motor.Speed'")]
        [InlineData("{\"Symbols\":[{\"Name\":\"Motor.Label\",\"Block\":\"Motor\",\"Offset\":0,\"Bit\":0,\"Type\":\"String\"}]}",
            "Motor.Label", "type String of symbol 'Motor.Label' can't be monitored")]
        public void PlcErrorsEndWithTheirMessage(string imageChange, string symbol, string message)
        {
            using var plc = new PlcStandIn(imageChange);

            var (exitCode, _, error) = MonProcess.Run("-t", plc.Address, "-p", "wrong", "-s", symbol);

            Assert.Equal(1, exitCode);
            Assert.Contains(message, error);
        }

        [Fact]
        public void LostConnectionEndsMonitoring()
        {
            var plc = new PlcStandIn();
            using var mon = MonProcess.Start(".", "-t", plc.Address, "-c", "-s", "Motor.Speed");
            ReadLine(mon);

            plc.Dispose();

            Assert.True(mon.WaitForExit(Timeout));
            Assert.Equal(255, mon.ExitCode);
            Assert.Contains("Connection to PLC is lost.", mon.StandardError.ReadToEnd());
        }

        [Fact]
        public void StartUpChecksRefuseAnUnsignedBuild()
        {
            var (check, message) = new LinuxVerifier()
                .CheckReferencedAssembliesAreSignedWithCorrectCertificate(typeof(MonTests).Assembly);

            // Runs mon.dll itself, unlike MonProcess, so the start-up checks run before --version.
            using var mon = Process.Start(new ProcessStartInfo("dotnet",
                new[] { Path.Combine(AppContext.BaseDirectory, "mon.dll"), "--version" }) { RedirectStandardOutput = true });
            var output = mon.StandardOutput.ReadToEnd();
            mon.WaitForExit();

            Assert.False(check);
            Assert.EndsWith(".dll is not signed with the correct certificate.", message);
            // A process's exit status keeps only the low 8 bits: -1000 is 0xFFFFFC18, whose low
            // byte is 24.
            Assert.Equal(-1000 & 0xFF, mon.ExitCode);
            Assert.Empty(output);

            // A signed file passes with its signer's key, until a copy of it is changed after signing
            var folder = Directory.CreateTempSubdirectory().FullName;
            // A copy in a temporary folder, so the changed.dll made beside it stays out of the
            // build output.
            var signedFile = Path.Combine(folder, "xunit.abstractions.dll");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "xunit.abstractions.dll"), signedFile);
            var signedAssembly = Assembly.LoadFile(signedFile);
            // The key is read from the file's own signer, so the first check must pass.
            var signerKey = Convert.ToHexString(LinuxVerifier.ReadEmbeddedCertificates(signedFile).First().GetPublicKey());
            Assert.Equal((true, null),
                SignatureCheck.CheckFiles(signedAssembly, signerKey, LinuxVerifier.ReadEmbeddedCertificates));

            var changedFile = File.ReadAllBytes(signedFile);
            // Flipping one bit means the digest no longer matches; ReadEmbeddedCertificates then
            // throws CryptographicException, which CheckFiles turns into false.
            changedFile[1000] ^= 1;
            File.WriteAllBytes(Path.Combine(folder, "changed.dll"), changedFile);
            Assert.Equal((false, $"{Path.Combine(folder, "changed.dll")} is not signed with the correct certificate."),
                SignatureCheck.CheckFiles(signedAssembly, signerKey, LinuxVerifier.ReadEmbeddedCertificates));
        }

        [Fact]
        public void BytesAreInterpretedByTypeInInvariantCulture()
        {
            // German culture uses a comma as decimal separator, so -21,5 here would show a
            // culture-dependent format.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            var result = new InterpretedMonitorResult();

            // Bit 2 of 0b0000_0100 is 1 (TRUE); in 0b1111_1011 it is the only clear bit (FALSE),
            // so the other bits are ignored.
            result.Add("a", "Bool", new byte[] { 0b0000_0100 }, 2);
            result.Add("b", "Bool", new byte[] { 0b1111_1011 }, 2);
            result.Add("c", "Byte", new byte[] { 200 }, 0);
            // 0xFFF4 read big-endian is -12; 0xFFFE2B40 is -120000.
            result.Add("d", "Int", new byte[] { 0xFF, 0xF4 }, 0);
            result.Add("e", "DInt", new byte[] { 0xFF, 0xFE, 0x2B, 0x40 }, 0);
            // 0xC1AC0000 has sign 1, exponent 131 (2^4) and mantissa 1.34375, so the value is
            // -21.5.
            result.Add("f", "Real", new byte[] { 0xC1, 0xAC, 0x00, 0x00 }, 0);
            result.Add("g", "LReal", new byte[] { 0x40, 0x93, 0x4A, 0x45, 0x6D, 0x5C, 0xFA, 0xAD }, 0);

            Assert.Equal(new[] { "TRUE", "FALSE", "200", "-12", "-120000", "-21.5", "1234.5678" },
                result.GetDTO().Select(value => value.Value));
        }

        [Fact]
        public void ConsoleOverrideSectionOverwritesTheTextBeforeAfterDispose()
        {
            var console = new StringWriter();
            var standardOutput = Console.Out;
            // Captures what the section writes; the finally block restores the real console for
            // the tests that follow.
            Console.SetOut(console);
            try
            {
                var section = new ConsoleOverrideSection();
                // Disposed first to show the section still works afterwards.
                section.Dispose();
                // The first write has nothing to move back over, so it only clears; its text
                // splits into 2 lines.
                section.WriteLine($"a{Environment.NewLine}b");
                // Moves up the 2 lines written before, then clears and writes.
                section.WriteLine("c");
            }
            finally
            {
                Console.SetOut(standardOutput);
            }

            Assert.Equal(Lines("\u001b[Ja", "b", "\u001b[2F\u001b[Jc"), console.ToString());
        }

        /// <summary>
        /// Ends with a newline, as each WriteLine does.
        /// </summary>
        private static string Lines(params string[] lines) =>
            string.Join(Environment.NewLine, lines) + Environment.NewLine;

        private static string ReadLine(Process mon)
        {
            // Reads asynchronously so a silent mon fails the test after Timeout instead of
            // blocking it.
            var line = mon.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(Timeout), "mon wrote nothing in time");
            return line.Result;
        }
    }
}
