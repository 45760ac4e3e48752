using System.Collections.Generic;
using System.Linq;
using System.Text;
using AX.Simatic.Monitor.Output.Models;

namespace AX.Simatic.Monitor.Output.Formatting
{
    /// <summary>
    /// The output as a table: a line for the PLC, then a row a symbol in aligned columns.
    /// </summary>
    internal class TableOutputFormatter : IOutputFormatter
    {
        public string CreateMessage(MonitorOutputInfo monitorOutputInfo)
        {
            var plc = monitorOutputInfo.Plc;
            var rows = new List<SymbolValue> { new SymbolValue("Symbol", "Type", "Value") };
            rows.AddRange(monitorOutputInfo.Values);
            var symbolWidth = rows.Max(row => row.Symbol.Length);
            var typeWidth = rows.Max(row => row.Type.Length);

            var table = new StringBuilder($"PLC {plc.Name} ({plc.Mlfb}): {plc.State}");
            foreach (var row in rows)
                table.AppendLine().Append($"{row.Symbol.PadRight(symbolWidth)}  {row.Type.PadRight(typeWidth)}  {row.Value}");

            return table.ToString();
        }
    }
}
