// Stand-in for the AX.Simatic.Debug libraries: the debug informations of the program that runs on the PLC,
// read from the PLC through the OMS session.
using System.Collections.Generic;
using System.Text.Json;
using AX.Simatic.OMS.Utils.SessionHandling;

namespace AX.Simatic.Debug
{
    /// <summary>
    /// A variable of the PLC's program: the block that holds it, its byte offset and bit there, and its type.
    /// </summary>
    public record SymbolInformation(string Name, string Block, int Offset, int Bit, string Type);

    public record DebugInformations(List<SymbolInformation> Symbols);
}

namespace AX.Simatic.Debug.Reader
{
    public class DebugInformationsPlcReader
    {
        private readonly OmsSession _session;

        public DebugInformationsPlcReader(OmsSession session)
        {
            _session = session;
        }

        public DebugInformations Read() =>
            new(JsonSerializer.Deserialize<List<SymbolInformation>>(_session.ReadDebugInformations()));
    }
}
