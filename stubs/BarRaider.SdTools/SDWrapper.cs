// Stand-in for the Stream Deck SDK (BarRaider.SdTools): connects the plugin to the Stream Deck app.
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BarRaider.SdTools
{
    public static class SDWrapper
    {
        /// <summary>
        /// Connects to the app on the port given in args, registers, and returns after the app has
        /// closed the connection and onPluginDisconnect has run.
        /// </summary>
        public static void Run(Action onPluginDisconnect, string[] args)
        {
            RunAsync(onPluginDisconnect, args).GetAwaiter().GetResult();
        }

        private static async Task RunAsync(Action onPluginDisconnect, string[] args)
        {
            int port = int.Parse(Argument(args, "-port"));
            string pluginUUID = Argument(args, "-pluginUUID");
            string registerEvent = Argument(args, "-registerEvent");

            using (ClientWebSocket socket = new ClientWebSocket())
            {
                await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}"), CancellationToken.None);
                SDConnection connection = new SDConnection(socket, pluginUUID);
                await connection.SendAsync(new JObject { ["event"] = registerEvent, ["uuid"] = pluginUUID });

                byte[] buffer = new byte[4096];
                while ((await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close)
                {
                }
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
            onPluginDisconnect();
        }

        private static string Argument(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            if (index < 0 || index + 1 >= args.Length)
            {
                throw new ArgumentException($"Missing argument {name}");
            }
            return args[index + 1];
        }
    }
}
