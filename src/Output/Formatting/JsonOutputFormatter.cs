/*
 * Serializes a snapshot as JSON on one line.
 */
using System.Text.Json;
using AX.Simatic.Monitor.Output.Models;

namespace AX.Simatic.Monitor.Output.Formatting
{
    /// <summary>
    /// The output as JSON on one line.
    /// </summary>
    internal class JsonOutputFormatter : IOutputFormatter
    {
        /// <summary>
        /// Web defaults give camelCase property names, and one shared instance is reused by every
        /// call.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public string CreateMessage(MonitorOutputInfo monitorOutputInfo) =>
            JsonSerializer.Serialize(monitorOutputInfo, Options);
    }
}
