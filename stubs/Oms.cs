// Stand-in for the OMS libraries (AX.Simatic.OMS.Utils, AX.Simatic.OMS.Commons) that connect to a SIMATIC S7-1500 PLC.
// It speaks, over plain TCP, the line protocol of the PLC stand-in (stubs/PlcStandIn): one request line, one answer line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using AX.Simatic.OMS.Commons;

namespace AX.Simatic.OMS.Commons
{
    public record PlcIdentificationData(string Name, string Mlfb);

    public enum PlcState
    {
        Stop,
        Startup,
        Run
    }
}

namespace AX.Simatic.OMS.Utils
{
    public enum OmsAccessLevel
    {
        ReadAccess
    }

    public class OmsException : Exception
    {
        public OmsException(string message) : base(message)
        {
        }
    }

    public class AccessDeniedException : Exception
    {
        public AccessDeniedException(string message) : base(message)
        {
        }
    }
}

namespace AX.Simatic.OMS.Utils.SessionHandling
{
    public class OmsSession : IDisposable
    {
        private const int Port = 102;

        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5);

        private readonly object _lock = new object();
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;
        private string _password;
        private bool _disconnected;

        /// <summary>
        /// Raised once, when the connection drops while the session is in use.
        /// </summary>
        public event EventHandler Disconnected;

        /// <param name="certificate">The file of the PLC's certificate: taken, not used, as the PLC stand-in speaks plain TCP.</param>
        public void Connect(string targetIp, string password, TimeSpan timeout, string certificate)
        {
            _client = new TcpClient();
            try
            {
                if (!_client.ConnectAsync(targetIp, Port).Wait(timeout))
                    throw new OmsException($"The PLC at {targetIp} did not answer within {timeout}.");
            }
            catch (AggregateException e)
            {
                throw new OmsException($"Cannot connect to the PLC at {targetIp}: {e.InnerException?.Message}");
            }

            _reader = new StreamReader(_client.GetStream());
            _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true };
            _password = password;
        }

        public void CheckLegitimation(OmsAccessLevel accessLevel)
        {
            if (Request($"LEGITIMATE {_password}") != "OK")
                throw new AccessDeniedException($"Access denied: the password is missing or wrong for {accessLevel}.");
        }

        public PlcIdentificationData IdentifyPlc() =>
            JsonSerializer.Deserialize<PlcIdentificationData>(Request("IDENTIFY"));

        public PlcState GetPlcState() => Enum.Parse<PlcState>(Request("STATE"));

        /// <returns>The numbers of the PLC's blocks by their names.</returns>
        public Dictionary<string, int> BrowseBlocks() =>
            JsonSerializer.Deserialize<Dictionary<string, int>>(Request("BLOCKS"));

        public byte[] ReadBytes(int blockNumber, int offset, int count) =>
            Convert.FromHexString(Request($"READ {blockNumber} {offset} {count}"));

        /// <returns>The debug informations of the PLC's program as JSON.</returns>
        public string ReadDebugInformations() => Request("DEBUGINFO");

        private string Request(string request)
        {
            lock (_lock)
            {
                string answer = null;
                try
                {
                    _writer.WriteLine(request);
                    answer = _reader.ReadLine();
                }
                catch (IOException)
                {
                }

                if (answer == null)
                {
                    if (!_disconnected)
                    {
                        _disconnected = true;
                        Disconnected?.Invoke(this, EventArgs.Empty);
                    }

                    throw new OmsException("Connection to PLC is lost.");
                }

                if (answer.StartsWith("ERR "))
                    throw new OmsException(answer.Substring(4));

                return answer;
            }
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}
