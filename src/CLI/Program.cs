/*
 * Entry point of the mon command-line tool. After the start-up checks, it parses options and reads
 * the symbols to monitor from a file pattern or an inline list. It then connects to a PLC over an
 * OMS session and runs monitoring, sending each result to the console. Parsing, validation and
 * execution are callbacks on one CommandLineApplication and run in that order inside app.Execute,
 * so state set during parsing is ready when the execute callback reads it. Exceptions escaping
 * execution are reported and become exit code 1, while a lost connection during monitoring ends
 * the process directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using AX.Simatic.Debug;
using AX.Simatic.Debug.Reader;
using AX.Simatic.Monitor.CLI.UserInputs;
using AX.Simatic.Monitor.Output;
using AX.Simatic.Monitor.Output.Formatting;
using AX.Simatic.Monitor.Output.Models;
using AX.Simatic.Monitor.OMSImplementation;
using AX.Simatic.Monitor.OMSImplementation.PlcExplore;
using AX.Simatic.Monitor.PlcCommands;
using AX.Simatic.OMS.Utils;
using AX.Simatic.OMS.Utils.SessionHandling;
using McMaster.Extensions.CommandLineUtils;
using Simatic.Debug.CLI.Commons;
using static AX.Simatic.Monitor.Output.ConsoleOutput;


namespace AX.Simatic.Monitor.CLI
{
    [ExcludeFromCodeCoverage]
    class Program
    {
        #region Program base data

        /// <summary>
        /// The command name shown in help is taken from the executing assembly's name.
        /// </summary>
        private static string Name => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// When the assembly has no version, the null-conditional yields null and the description
        /// reads "MON - AX SIMATIC Monitor V.".
        /// </summary>
        private static string GetVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString();

        #endregion

        static int Main(string[] args)
        {
            // The start-up checks run before any argument is looked at and can end the process
            // themselves, in which case Run is never reached.
            AX.Verifier.AxVerifier.RunChecksOnStartup();

            return Run(args);
        }

        /// <summary>
        /// Runs mon, behind the start-up checks of <see cref="Main"/>.
        /// </summary>
        internal static int Run(string[] args)
        {
            var app = new CommandLineApplication(PhysicalConsole.Singleton)
            {
                Name = Name,
                Description = $"MON - AX SIMATIC Monitor V{GetVersion}.",
            };

            app.HelpOption();
            app.VersionOptionFromAssemblyAttributes(Assembly.GetExecutingAssembly());

            // The shared options supply the target address, password and certificate used when
            // connecting in the execute callback.
            var commonOptions = app.CommonOptions();

            // Its ParsedValue is later passed as a single pattern to the file reader, which
            // expands it and throws if no file matches.
            var monitorFilePattern = app.Option<string>("-f|--file",
                "The file containing the symbols/addresses to get or monitor values. Can be a glob pattern, i.e. **/*.mon to include all .mon files in all subfolders.",
                CommandOptionType.SingleValue);

            // The value is split on spaces and line breaks, so -s "var1 var2" yields two symbols.
            var monitorSymbols = app.Option<string>("-s|--symbols",
                "List of variables to monitor, separated by spaces. e.g.: '-s \"var1 var2 var3\"'",
                CommandOptionType.SingleValue);

            var monitorFlagContinuously = app.Option<string>("-c|--continuously",
                "This flag indicates if the variables should be monitored continuously. Default: false.",
                CommandOptionType.NoValue);

            var outputFormatting = app.Option<string>("-o|--output",
                    "Specify how the monitor data will be formatted on the console. If not specified, the standard text-table like format will be used." +
                    Environment.NewLine +
                    "The following values are supported: " + Environment.NewLine +
                    "json - This is the default and will provide a json format." + Environment.NewLine +
                    "table - will show the values in a table like format.",
                    CommandOptionType.SingleValue)
                .Accepts(p => p.Values("json", "table"));

            bool monitorContinuously = false;

            // The flag is copied into a local once parsing completes, which is before validation
            // and execution run.
            app.OnParsingComplete(_ => monitorContinuously = monitorFlagContinuously.HasValue());

            // Exactly one symbol source must be given: both or neither produce an error naming the
            // two long options, while returning null counts as success.
            app.OnValidate(_ =>
                {
                    if (monitorSymbols.HasValue() && monitorFilePattern.HasValue())
                        return new ValidationResult($"Only one of the following options is allowed: " +
                                                    $"\"--{monitorFilePattern.LongName}, " +
                                                    $"--{monitorSymbols.LongName}\"");

                    if (!monitorSymbols.HasValue() && !monitorFilePattern.HasValue())
                        return new ValidationResult($"One of the following options is required: " +
                                                    $"\"--{monitorFilePattern.LongName}, " +
                                                    $"--{monitorSymbols.LongName}\"");
                    return null;
                }
            );
            app.OnExecute(() =>
            {
                // Any value other than json, including no value at all, selects the table format.
                var outputFormat = outputFormatting.Value() == "json" ? OutputFormats.Json : OutputFormats.Table;
                var formatter = OutputFormatterFactory.GetFormatter(outputFormat);
                // The chosen formatter is stored on ConsoleOutput and also used directly by the
                // live-output lambda below.
                ConsoleOutput.Formatter = formatter;

                Action<MonitorOutputInfo> writeOutput;
                // The override section is disposed when the execute callback returns, which is
                // after monitoring has finished.
                using var consoleOverride = new ConsoleOverrideSection();

                // cannot use live output (overwriting in current line) when monitoring continuously and output no console (redirected) at same time
                if (outputFormat == OutputFormats.Table && monitorContinuously && !Console.IsOutputRedirected)
                {
                    writeOutput = x => consoleOverride.WriteLine(formatter.CreateMessage(x));
                }
                else
                {
                    // In every other case, including json output or a single read, results go
                    // through the ordinary console writer.
                    writeOutput = WriteMonitorOutputInfo;
                }

                List<string> symbols = null;

                // Validation lets only one source through, so at most one of these assignments
                // runs.
                if (monitorFilePattern.HasValue())
                    symbols = MonInputReader.GetInputFromFile(monitorFilePattern.ParsedValue);

                if (monitorSymbols.HasValue())
                    symbols = MonInputReader.GetInputFromString(monitorSymbols.Value());

                // symbols stays null only when neither branch ran.
                if (symbols is null)
                    throw new InvalidOperationException("No monitoring symbols found");

                using var omsSession = new OmsSession();

                // Connecting, checking read access and verifying PLC support come first, so an
                // unreachable PLC, missing rights or an unsupported PLC fail before blocks or
                // debug information are read.
                omsSession.Connect(commonOptions.TargetIp, commonOptions.Password, OmsSession.DefaultTimeout,
                    commonOptions.Certificate);
                omsSession.CheckLegitimation(OmsAccessLevel.ReadAccess);

                omsSession.VerifyPlcSupport();

                IPlcBlockInfos plcExplore = omsSession.ExploreBlocks();

                // IdentifyPlc is called once here, while GetPlcState is passed as a method and
                // queried again for each written result.
                var resultWriter = new ResultWriter(omsSession.IdentifyPlc(), omsSession.GetPlcState, writeOutput);

                // The factory picks the handler from the continuous flag, so single reads and
                // continuous monitoring share the same writer.
                var resultHandler =
                    ResultHandlerFactory.CreateResultHandler(monitorContinuously, resultWriter);

                var monitorCommandLineLogic = new MonitorCommandLineLogic(new PlcCommands.Monitor(
                        omsSession,
                        new DebugInformationsPlcReader(omsSession).Read(),
                        plcExplore),
                    resultHandler);

                // Registered before monitoring starts so a disconnect during RunMonitoring is
                // handled.
                RegisterPlcDisconnect(omsSession, monitorCommandLineLogic);

                monitorCommandLineLogic.RunMonitoring(symbols);

                // Reached only after RunMonitoring returns.
                return 0;
            });

            // Catch order matters: aggregated failures are flattened so each inner exception is
            // reported separately, the filtered MonitorException and AccessDeniedException come
            // before the general fallback, and parsing errors only print their message to the
            // app's error writer; every path returns 1.
            try
            {
                return app.Execute(args);
            }
            catch (AggregateException exception)
            {
                foreach (var e in exception.Flatten().InnerExceptions)
                {
                    WriteCommandError("Monitor values", e);
                }

                return 1;
            }
            catch (Exception e) when (e is MonitorException || e is AccessDeniedException)
            {
                WriteHandledCommandError("Monitor", e);

                return 1;
            }
            catch (CommandParsingException e)
            {
                app.Error.WriteLine(e.Message);

                return 1;
            }
            catch (OmsException e)
            {
                WriteHandledCommandError("Monitor", e);

                return 1;
            }
            catch (Exception e)
            {
                WriteCommandError("Monitor", e);

                return 1;
            }
        }

        /// <summary>
        /// Registers the action to be performed when a connection to the PLC is lost.
        /// </summary>
        /// <param name="omsSession">The current OMS session used.</param>
        /// <param name="monitorCommandLineLogic">The monitor command line logic which is using the session.</param>
        private static void RegisterPlcDisconnect(OmsSession omsSession,
            MonitorCommandLineLogic monitorCommandLineLogic)
        {
            // The handler ignores the sender and uses the captured session and logic.
            omsSession.Disconnected +=
                (sender, _) => HandlePlcDisconnect(omsSession, monitorCommandLineLogic);
        }

        /// <summary>
        /// Handles the lost PLC connection by showing an error message and closing the console.
        /// </summary>
        /// <param name="omsSession">The current OMS session used.</param>
        /// <param name="monitorCommandLineLogic">The monitor command line logic which is using the session.</param>
        private static void HandlePlcDisconnect(
            OmsSession omsSession,
            MonitorCommandLineLogic monitorCommandLineLogic)
        {
            // A disconnect while monitoring is not running is ignored, leaving Run's own error
            // handling and exit code in charge.
            if (!monitorCommandLineLogic.IsRunning)
                return;

            WriteHandledCommandError("Monitor", new Exception("Connection to PLC is lost."));
            // Environment.Exit ends the process with -1 from inside the event handler, so Run
            // never returns its own exit code in this case.
            Environment.Exit(-1);
        }
    }
}
