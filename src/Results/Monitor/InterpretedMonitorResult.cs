using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using AX.Simatic.Monitor.Output.Models;

namespace AX.Simatic.Monitor.Results.Monitor
{
    internal class InterpretedMonitorResult : IInterpretedMonitorResult
    {
        /// <summary>
        /// The number of bytes that the PLC holds for a value of each type that can be monitored.
        /// </summary>
        public static readonly Dictionary<string, int> Sizes = new Dictionary<string, int>
        {
            ["Bool"] = 1, ["Byte"] = 1, ["Int"] = 2, ["DInt"] = 4, ["Real"] = 4, ["LReal"] = 8
        };

        private readonly List<SymbolValue> _values = new List<SymbolValue>();

        /// <summary>
        /// Interprets the bytes that the PLC holds for a symbol by the symbol's type. S7 is big-endian.
        /// </summary>
        /// <param name="bit">The bit of a Bool in its byte.</param>
        public void Add(string symbol, string type, byte[] bytes, int bit)
        {
            var value = type switch
            {
                "Bool" => (bytes[0] >> bit & 1) == 1 ? "TRUE" : "FALSE",
                "Byte" => bytes[0].ToString(CultureInfo.InvariantCulture),
                "Int" => BinaryPrimitives.ReadInt16BigEndian(bytes).ToString(CultureInfo.InvariantCulture),
                "DInt" => BinaryPrimitives.ReadInt32BigEndian(bytes).ToString(CultureInfo.InvariantCulture),
                "Real" => BinaryPrimitives.ReadSingleBigEndian(bytes).ToString(CultureInfo.InvariantCulture),
                _ => BinaryPrimitives.ReadDoubleBigEndian(bytes).ToString(CultureInfo.InvariantCulture) // LReal
            };
            _values.Add(new SymbolValue(symbol, type, value));
        }

        public List<SymbolValue> GetDTO() => _values;
    }
}
