/*
 * Drives the static GlobalSettings of StreamDeck_Cubase against the Host class over a real local
 * WebSocket. Each case checks what the class stores, what it copies into DawController, and which
 * messages reach the app. InitializeAsync resets the private static state by reflection and
 * connects a ClientWebSocket to the host. The host then records every message in Received and
 * answers getGlobalSettings with its own Settings. Message polls Received until a given index
 * exists, and AppReply reads the host's answer straight off the client socket.
 */
using System;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BarRaider.SdTools;
using Cubendo;
using Newtonsoft.Json.Linq;
using StreamDeck_Cubase;
using StreamDeckHost;
using Xunit;
using static StreamDeck.Tests.Helpers;

namespace StreamDeck.Tests
{
    /// <summary>
    /// GlobalSettings is static, so its cases stay in this one class, which xunit runs one at a time.
    /// The other end of the connection is the host stand-in.
    /// </summary>
    public class GlobalSettingsTests : IAsyncLifetime
    {
        /// <summary>
        /// Only Listen, AcceptAsync and ReceiveAsync are used here; RunAsync would start a plugin
        /// process instead of this in-process client.
        /// </summary>
        private readonly Host host = new Host();
        /// <summary>
        /// The plugin's side of the socket: SDConnection sends on it, and AppReply reads from it
        /// directly, because nothing else receives on this side.
        /// </summary>
        private readonly ClientWebSocket client = new ClientWebSocket();
        private SDConnection connection;
        /// <summary>
        /// The host's receive loop; DisposeAsync awaits it so that each case's messages are
        /// recorded before the next case starts.
        /// </summary>
        private Task receiving;

        private static GlobalSettings Settings => GlobalSettings.globalSettings;

        public async Task InitializeAsync()
        {
            // Resets these fields to false, DateTime.MinValue and a new GlobalSettings, so that no
            // case sees state left by another case that ran earlier in the same process.
            foreach ((string name, object value) in new (string, object)[] { ("NewsDisplayed", false), ("ExistingButtonsPresent", false),
                ("IgnoreReceivedSettings", false), ("ReceivedGlobalSettingsAt", DateTime.MinValue), ("IsInitialized", false),
                ("IsReceived", false), ("globalSettings", new GlobalSettings()) })
            {
                SetField(name, value);
            }
            // Nulled so the asserts can tell whether GlobalSettings copied a port into
            // DawController; the chained assignment sets both ports.
            DawController.MidiInPort = DawController.MidiOutPort = null;
            DawController.VerifyPorts = false;

            // Listen must run first so the port is open. The connect is started but not awaited,
            // because it completes only after AcceptAsync has answered the handshake.
            int port = host.Listen();
            Task connecting = client.ConnectAsync(new Uri($"ws://127.0.0.1:{port}"), CancellationToken.None);
            await host.AcceptAsync();
            await connecting;
            // Started before any case sends, so a getGlobalSettings is answered while AppReply
            // waits for it.
            receiving = host.ReceiveAsync();
            connection = new SDConnection(client, host.PluginUUID);
        }

        public async Task DisposeAsync()
        {
            // Closing the client's output ends the host's ReceiveTextAsync with null, which lets
            // the receiving task finish.
            await client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            await receiving;
            client.Dispose();
        }

        private static void SetField(string name, object value)
        {
            // Private static fields only. A wrong name makes GetField return null, so SetValue
            // then throws a NullReferenceException.
            typeof(GlobalSettings).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>
        /// The message the app received at that place, once it has arrived.
        /// </summary>
        private async Task<JObject> Message(int index)
        {
            // Polls every 20 ms for up to ten seconds, then throws TimeoutException.
            await WaitUntil(() => host.Received.Count > index);
            lock (host.Received)
            {
                return host.Received[index];
            }
        }

        /// <summary>
        /// Asks the app for its settings and reads its answer as the plugin would get it.
        /// </summary>
        private async Task<ReceivedGlobalSettingsPayload> AppReply()
        {
            // The host answers with whatever host.Settings holds, so a case sets those first. The
            // assert fails if any other message arrives on the client before the answer.
            await connection.GetGlobalSettingsAsync();
            JObject reply = JObject.Parse(await Host.ReceiveTextAsync(client));
            Assert.Equal("didReceiveGlobalSettings", (string)reply["event"]);
            return reply["payload"].ToObject<ReceivedGlobalSettingsPayload>();
        }

        [Fact]
        public async Task Initialize_SetsDefaultsAndAsksTheAppOnce()
        {
            // Set to the opposite of the expected value, so the assert below proves Initialize
            // sets verifyPorts to true on Windows and false elsewhere.
            Settings.verifyPorts = !Tools.IsWindows();

            GlobalSettings.Initialize(connection);

            Assert.Equal(DawController.MidiInDefaultPort, Settings.selectedMidiInPort);
            Assert.Equal(DawController.MidiOutDefaultPort, Settings.selectedMidiOutPort);
            Assert.Equal(Tools.IsWindows(), Settings.verifyPorts);
            JObject get = await Message(0);
            Assert.Equal("getGlobalSettings", (string)get["event"]);
            Assert.Equal(host.PluginUUID, (string)get["context"]);

            GlobalSettings.Initialize(connection);
            await GlobalSettings.SaveGlobalSettings(connection);
            // The save comes next: the second Initialize sent nothing.
            Assert.Equal("setGlobalSettings", (string)(await Message(1))["event"]);
        }

        [Fact]
        public async Task ReceivedGlobalSettings_AppliesWhatTheAppSends()
        {
            Settings.selectedMidiOutPort = "Out held";
            // The app sends a blank out port and a verifyPorts that is not a boolean. The news
            // version and the in port are expected to be taken, and the in port also reaches
            // DawController. The blank out port should leave "Out held" in place and
            // DawController's out port untouched, and "maybe" should read as false.
            host.Settings = new JObject { ["newsDisplayedForVersion"] = "2.1", ["selectedMidiInPort"] = "In A", ["selectedMidiOutPort"] = " ", ["verifyPorts"] = "maybe" };

            GlobalSettings.ReceivedGlobalSettings(await AppReply());

            Assert.Equal("2.1", Settings.newsDisplayedForVersion);
            Assert.Equal("In A", Settings.selectedMidiInPort);
            Assert.Equal("In A", DawController.MidiInPort);
            Assert.Equal("Out held", Settings.selectedMidiOutPort);
            Assert.Null(DawController.MidiOutPort);
            Assert.False(Settings.verifyPorts);
            Assert.True(GlobalSettings.IsReceived);

            // This reply comes right after the first, which set ReceivedGlobalSettingsAt, so it is
            // expected to be dropped and In A stays.
            host.Settings = new JObject { ["selectedMidiInPort"] = "In B", ["verifyPorts"] = true };
            GlobalSettings.ReceivedGlobalSettings(await AppReply());
            Assert.Equal("In A", Settings.selectedMidiInPort);

            // Moving the last receipt time back to the minimum lets the same reply be applied, so
            // In B and verifyPorts true both reach DawController.
            SetField("ReceivedGlobalSettingsAt", DateTime.MinValue);
            GlobalSettings.ReceivedGlobalSettings(await AppReply());
            Assert.Equal("In B", DawController.MidiInPort);
            Assert.True(Settings.verifyPorts);
            Assert.True(DawController.VerifyPorts);
        }

        [Fact]
        public void SetExistingButtonsPresent_TakesPortsOnlyUntilSettingsAreReceived()
        {
            // Before any settings are received, the buttons' values are taken. In A is stored and
            // copied, the blank out port is skipped so it stays null, and true sets verifyPorts in
            // both places.
            GlobalSettings.SetExistingButtonsPresent("In A", " ", true);

            Assert.Equal("In A", Settings.selectedMidiInPort);
            Assert.Equal("In A", DawController.MidiInPort);
            Assert.Null(Settings.selectedMidiOutPort);
            Assert.True(Settings.verifyPorts);
            Assert.True(DawController.VerifyPorts);

            // Once IsReceived is true, the same kind of call is expected to change nothing.
            GlobalSettings.IsReceived = true;
            GlobalSettings.SetExistingButtonsPresent("In B", "Out B", false);

            Assert.Equal("In A", DawController.MidiInPort);
            Assert.Null(Settings.selectedMidiOutPort);
            Assert.True(Settings.verifyPorts);
        }

        /// <summary>
        /// With 2.1 as the running version: no stored version gives the new-user page, or the news
        /// page when buttons already exist. A stored 1.5 gives the news page and 2.0.0 the second
        /// news page. A stored 2.1, a later 3.0 or an unparseable x.y gives no page.
        /// </summary>
        [Theory]
        [InlineData(null, false, "PluginNewUser.html")]
        [InlineData(null, true, "PluginNews.html")]
        [InlineData("1.5", false, "PluginNews.html")]
        [InlineData("2.0.0", false, "PluginNews2.html")]
        [InlineData("2.1", false, "")]
        [InlineData("3.0", false, "")]
        [InlineData("x.y", false, "")]
        public async Task NewsToDisplay_PicksThePageOnceAndSavesTheVersion(string stored, bool buttons, string expected)
        {
            Settings.newsDisplayedForVersion = stored;
            SetField("ExistingButtonsPresent", buttons);

            Assert.Equal(expected, GlobalSettings.NewsToDisplay("2.1", connection));
            // Expected empty in every row, even with a higher version, so only the first call in a
            // run can pick a page.
            Assert.Equal(string.Empty, GlobalSettings.NewsToDisplay("9.0", connection));

            // A get sent now comes first unless the news was saved; a save also sends its own get,
            // which is not awaited, so all three are waited for before the socket closes.
            await connection.GetGlobalSettingsAsync();
            // Index 0 is this case's own get when nothing was saved. Index 2 follows the set and
            // its get when the news was saved.
            await Message(expected == string.Empty ? 0 : 2);
            JObject first = await Message(0);
            Assert.Equal(expected == string.Empty ? "getGlobalSettings" : "setGlobalSettings", (string)first["event"]);
            if (expected != string.Empty)
            {
                // The saved payload carries the running version, not the stored one.
                Assert.Equal("2.1", (string)first["payload"]["newsDisplayedForVersion"]);
            }
        }

        [Fact]
        public async Task SaveGlobalSettings_SendsAllPropertiesAndAsksForTheEcho()
        {
            // Each property gets a non-default value, so the deep compare below catches any
            // property missing from the payload.
            Settings.newsDisplayedForVersion = "2.1";
            Settings.selectedMidiInPort = "In A";
            Settings.selectedMidiOutPort = "Out A";
            Settings.verifyPorts = true;

            await GlobalSettings.SaveGlobalSettings(connection);

            JObject set = await Message(0);
            Assert.Equal("setGlobalSettings", (string)set["event"]);
            Assert.Equal(host.PluginUUID, (string)set["context"]);
            JObject expected = new JObject { ["newsDisplayedForVersion"] = "2.1", ["selectedMidiInPort"] = "In A", ["selectedMidiOutPort"] = "Out A", ["verifyPorts"] = true };
            // DeepEquals compares the whole payload, so an extra or missing property also fails;
            // the payload text is the failure message.
            Assert.True(JToken.DeepEquals(expected, set["payload"]), set["payload"].ToString());
            // The get that follows the set asks the app to send the saved settings back.
            Assert.Equal("getGlobalSettings", (string)(await Message(1))["event"]);
        }
    }
}
