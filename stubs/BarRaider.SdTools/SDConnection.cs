// Stand-in for the Stream Deck SDK (BarRaider.SdTools): the plugin's side of the socket to the app.
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BarRaider.SdTools
{
    public class SDConnection
    {
        private readonly WebSocket socket;
        private readonly string pluginUUID;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        public SDConnection(WebSocket socket, string pluginUUID)
        {
            this.socket = socket;
            this.pluginUUID = pluginUUID;
        }

        public async Task GetGlobalSettingsAsync()
        {
            await SendAsync(new JObject { ["event"] = "getGlobalSettings", ["context"] = pluginUUID });
        }

        /// <summary>
        /// With triggerDidReceiveGlobalSettings the set is followed by a get, so the app sends the
        /// settings back.
        /// </summary>
        public async Task SetGlobalSettingsAsync(JObject settings, bool triggerDidReceiveGlobalSettings)
        {
            await SendAsync(new JObject { ["event"] = "setGlobalSettings", ["context"] = pluginUUID, ["payload"] = settings });
            if (triggerDidReceiveGlobalSettings)
            {
                await GetGlobalSettingsAsync();
            }
        }

        internal async Task SendAsync(JObject message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            // A WebSocket takes one send at a time.
            await sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sendLock.Release();
            }
        }
    }
}
