namespace AX.Simatic.Monitor.Output.Models
{
    /// <summary>
    /// The value of a symbol as text.
    /// </summary>
    internal record SymbolValue(string Symbol, string Type, string Value);
}
