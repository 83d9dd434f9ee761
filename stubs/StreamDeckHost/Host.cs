// Stand-in for the Stream Deck app: starts a plugin, prints what it sends, keeps its global settings.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StreamDeckHost
{
    public class Host
    {
        public string PluginUUID { get; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Kept only in memory for the life of this host, whereas the Stream Deck app keeps a
        /// plugin's global settings between runs.
        /// </summary>
        public JObject Settings { get; set; } = new JObject();
        /// <summary>
        /// Every message the plugin has sent, in order; lock it to read.
        /// </summary>
        public List<JObject> Received { get; } = new List<JObject>();

        private TcpListener listener;
        private WebSocket socket;

        public static async Task Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: StreamDeckHost <plugin executable>");
                return;
            }
            // Enter, or the end of the input, closes the connection.
            await new Host().RunAsync(args[0], () => Task.Run(Console.ReadLine));
        }

        /// <summary>
        /// Starts the plugin as the app does, serves it until untilClose completes, closes the
        /// connection and returns the plugin's exit code.
        /// </summary>
        public async Task<int> RunAsync(string pluginExecutable, Func<Task> untilClose)
        {
            int port = Listen();
            // The -info argument is an empty JSON object here, whereas the Stream Deck app passes
            // JSON describing the app and its devices.
            ProcessStartInfo start = new ProcessStartInfo(Path.GetFullPath(pluginExecutable),
                new[] { "-port", port.ToString(), "-pluginUUID", PluginUUID, "-registerEvent", "registerPlugin", "-info", "{}" });
            using (Process plugin = Process.Start(start))
            {
                Console.WriteLine($"Started {pluginExecutable} on port {port}");
                Task accepting = AcceptAsync();
                if (await Task.WhenAny(accepting, plugin.WaitForExitAsync()) == accepting)
                {
                    await accepting;
                    Task receiving = ReceiveAsync();
                    await untilClose();
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                    await receiving;
                }
                listener.Stop();
                await plugin.WaitForExitAsync();
                Console.WriteLine($"Plugin exited with code {plugin.ExitCode}");
                return plugin.ExitCode;
            }
        }

        /// <summary>
        /// Listens on a free port of 127.0.0.1 and returns it.
        /// </summary>
        public int Listen()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Takes one connection and answers its WebSocket handshake.
        /// </summary>
        public async Task AcceptAsync()
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            NetworkStream stream = client.GetStream();
            StringBuilder request = new StringBuilder();
            byte[] one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(one) == 0)
                {
                    throw new IOException("Connection closed during the handshake");
                }
                request.Append((char)one[0]);
            }
            string key = Regex.Match(request.ToString(), @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
            string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            await stream.WriteAsync(Encoding.ASCII.GetBytes(
                $"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"));
            socket = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Prints, keeps and answers the plugin's messages until the connection closes.
        /// </summary>
        public async Task ReceiveAsync()
        {
            try
            {
                string text;
                while ((text = await ReceiveTextAsync(socket)) != null)
                {
                    Console.WriteLine($"Received: {text}");
                    JObject message = JObject.Parse(text);
                    lock (Received)
                    {
                        Received.Add(message);
                    }
                    // Only these two events are handled, and this host sends nothing unasked; the
                    // Stream Deck app also sends its own events, such as device and key events.
                    switch ((string)message["event"])
                    {
                        case "setGlobalSettings":
                            Settings = (JObject)message["payload"];
                            break;
                        case "getGlobalSettings":
                            JObject reply = new JObject { ["event"] = "didReceiveGlobalSettings", ["payload"] = new JObject { ["settings"] = Settings } };
                            await socket.SendAsync(Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None);
                            break;
                    }
                }
            }
            catch (WebSocketException ex)
            {
                Console.WriteLine($"Connection lost: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads one whole text message; null once the other side closes.
        /// </summary>
        public static async Task<string> ReceiveTextAsync(WebSocket socket)
        {
            byte[] buffer = new byte[4096];
            MemoryStream message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                message.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage);
            return result.MessageType == WebSocketMessageType.Close ? null : Encoding.UTF8.GetString(message.ToArray());
        }
    }
}
