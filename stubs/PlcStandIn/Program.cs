// Stand-in for a SIMATIC S7-1500 PLC, which these machines lack: listens on TCP port 102 of the address given
// (default 127.0.0.1) and serves the PLC image file given (default its own plc.json) in a line protocol of its own,
// which the OMS session stand-in (stubs/Oms.cs) speaks. It reads the image anew for each request.
// Usage: dotnet run --project stubs -- [address] [image]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

var address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
var imagePath = Path.GetFullPath(args.Length > 1
    ? args[1]
    : Path.Combine(AppContext.BaseDirectory, "PlcStandIn", "plc.json"));

var listener = new TcpListener(address, 102);
listener.Start();
Console.WriteLine($"PLC stand-in listening on {address}:102, serving {imagePath}");

while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client, imagePath));
}

static void Serve(TcpClient client, string imagePath)
{
    using (client)
    {
        var reader = new StreamReader(client.GetStream());
        var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        for (var request = reader.ReadLine(); request != null; request = reader.ReadLine())
            writer.WriteLine(Answer(request, imagePath));
    }
}

static string Answer(string request, string imagePath)
{
    var words = request.Split(' ');
    try
    {
        var image = JsonNode.Parse(File.ReadAllText(imagePath));
        var blocks = image["Blocks"].AsArray();
        switch (words[0])
        {
            case "LEGITIMATE":
                var password = (string)image["Password"];
                return string.IsNullOrEmpty(password) || password == request.Substring(words[0].Length + 1)
                    ? "OK"
                    : "DENIED";
            case "IDENTIFY":
                return new JsonObject { ["Name"] = (string)image["Name"], ["Mlfb"] = (string)image["Mlfb"] }
                    .ToJsonString();
            case "STATE":
                return (string)image["State"];
            case "BLOCKS":
                return new JsonObject(blocks.Select(block =>
                    new System.Collections.Generic.KeyValuePair<string, JsonNode>(
                        (string)block["Name"], (int)block["Number"]))).ToJsonString();
            case "READ":
                var (number, offset, count) = (int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]));
                var bytes = blocks.Where(block => (int)block["Number"] == number)
                    .Select(block => Convert.FromHexString(((string)block["Bytes"]).Replace(" ", "")))
                    .FirstOrDefault() ?? throw new ArgumentException($"The PLC has no block {number}.");
                return Convert.ToHexString(bytes, offset, count);
            case "DEBUGINFO":
                return image["Symbols"].ToJsonString();
            default:
                return $"ERR Unknown request {words[0]}.";
        }
    }
    catch (Exception e)
    {
        return $"ERR {e.Message}";
    }
}
