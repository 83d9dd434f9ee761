/*
 * Checks rules of classes that both plugin assemblies, StreamDeckCubase and StreamDeckNuendo,
 * define in their own namespaces. The tests reach these classes only by reflection and dynamic, so
 * one test body serves both plugins. PluginType resolves a type by name, New and Category build
 * instances, Call invokes static methods, and Images reads static image lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static StreamDeck.Tests.Helpers;

namespace StreamDeck.Tests
{
    /// <summary>
    /// Each plugin keeps its own copy of these classes; every case runs against both copies.
    /// </summary>
    public class PluginRulesTests
    {
        /// <summary>
        /// Gives an assembly-qualified name such as "StreamDeck_Cubase.ButtonType,
        /// StreamDeckCubase". Passing true makes a missing type throw instead of returning null.
        /// </summary>
        private static Type PluginType(string plugin, string name) => Type.GetType($"StreamDeck_{plugin}.{name}, StreamDeck{plugin}", true);

        /// <summary>
        /// Returned as dynamic so the tests can set and read properties by name; args must match a
        /// public constructor.
        /// </summary>
        private static dynamic New(string plugin, string name, params object[] args) => Activator.CreateInstance(PluginType(plugin, name), args);

        /// <summary>
        /// Static methods only, since Invoke gets null as the target. The lookup is by name alone,
        /// so an overloaded method would throw AmbiguousMatchException.
        /// </summary>
        private static object Call(string plugin, string name, string method, params object[] args) => PluginType(plugin, name).GetMethod(method).Invoke(null, args);

        private static dynamic Category(string plugin, string name, string internalName)
        {
            dynamic category = New(plugin, "DisplayKeyCategory");
            category.Name = name;
            category.InternalName = internalName;
            return category;
        }

        /// <summary>
        /// Reads a static property holding a sequence of images and makes each item dynamic, so
        /// Name and Image can be read without knowing their type.
        /// </summary>
        private static List<dynamic> Images(string plugin, string name, string property) => ((IEnumerable)PluginType(plugin, name).GetProperty(property).GetValue(null)).Cast<dynamic>().ToList();

        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public void ButtonType_HoldsOnlyTheFourWindCommands(string plugin)
        {
            string[] holds = { "Transport|Fast Forward", "Transport|Fast Rewind", "Transport|Forward", "Transport|Rewind" };
            // The four wind commands are hold buttons. Every other value, including an unknown
            // name and null, is a push button, so the two checks must disagree for each value.
            foreach (string command in holds.Concat(new[] { "Transport|Start", "Unknown", null }))
            {
                Assert.Equal(holds.Contains(command), (bool)Call(plugin, "ButtonType", "IsHoldButton", command));
                Assert.Equal(!holds.Contains(command), (bool)Call(plugin, "ButtonType", "IsPushButton", command));
            }
        }

        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public void DisplayKeyCommand_SplitsOnlyNamesWithOneBar(string plugin)
        {
            dynamic command = New(plugin, "DisplayKeyCommand");
            // Category and Command come from splitting InternalName at the bar. Exactly one bar
            // gives both parts, no bar or two bars give empty strings, and null throws when read.
            command.InternalName = "Transport|Start";
            Assert.Equal("Transport", command.Category);
            Assert.Equal("Start", command.Command);
            foreach (string malformed in new[] { "Transport", "Transport|Start|Now" })
            {
                command.InternalName = malformed;
                Assert.Equal(string.Empty, command.Category);
                Assert.Equal(string.Empty, command.Command);
            }
            command.InternalName = null;
            Assert.Throws<NullReferenceException>(() => (object)command.Category);
        }

        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public void DisplayKeyCommand_IsdefinedIgnoresLetterCase(string plugin)
        {
            dynamic command = New(plugin, "DisplayKeyCommand");
            // Letter case is ignored, and "Command Not Defined" counts as undefined just as "not
            // defined" does.
            foreach (string undefined in new[] { "not defined", "Command Not Defined", "NOT DEFINED" })
            {
                command.DisplayName = undefined;
                Assert.False(command.Isdefined);
            }
            command.DisplayName = "Start";
            Assert.True(command.Isdefined);
        }

        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public void DisplayKeyCommand_InternalNamesRoundTrip(string plugin)
        {
            // BuildInternalName joins the two parts with a bar and SplitInternalName undoes it. A
            // name with two bars splits into empty parts, as the InternalName property does.
            string internalName = (string)Call(plugin, "DisplayKeyCommand", "BuildInternalName", "Transport", "Start");
            Assert.Equal("Transport|Start", internalName);
            dynamic parts = Call(plugin, "DisplayKeyCommand", "SplitInternalName", internalName);
            Assert.Equal("Transport", parts.Category);
            Assert.Equal("Start", parts.Name);
            parts = Call(plugin, "DisplayKeyCommand", "SplitInternalName", "Transport|Start|Now");
            Assert.Equal(string.Empty, parts.Category);
            Assert.Equal(string.Empty, parts.Name);
        }

        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public void DisplayKeyCategoryComparer_ComparesInternalNamesOnly(string plugin)
        {
            dynamic comparer = New(plugin, "DisplayKeyCategoryComparer");
            dynamic transport = Category(plugin, "Transport", "transport");
            dynamic renamed = Category(plugin, "Play and stop", "transport");

            // Categories are equal exactly when their internal names match, whatever their display
            // names. Null never equals anything, not even null, and a null category or a null
            // internal name hashes to 0.
            Assert.True(comparer.Equals(transport, renamed));
            Assert.Equal(comparer.GetHashCode(transport), comparer.GetHashCode(renamed));
            Assert.False(comparer.Equals(transport, Category(plugin, "Transport", "edit")));
            Assert.False(comparer.Equals(transport, null));
            Assert.False(comparer.Equals(null, transport));
            Assert.False(comparer.Equals(null, null));
            Assert.Equal(0, comparer.GetHashCode(null));
            Assert.Equal(0, comparer.GetHashCode(Category(plugin, "Transport", null)));
        }

        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public void DefaultImages_ShipInThePluginFolder(string plugin)
        {
            List<dynamic> on = Images(plugin, "DisplayMidiImages", "DefaultOnImages");
            List<dynamic> off = Images(plugin, "DisplayMidiImages", "DefaultOffImages");
            // The on and off lists must name the same images in the same order.
            Assert.Equal(on.Select(image => (string)image.Name), off.Select(image => (string)image.Name));

            // Every default image path, plus both not-defined images, must exist in the built
            // plugin folder.
            IEnumerable<string> paths = Images(plugin, "DisplayKeyImages", "DefaultImages").Concat(on).Concat(off).Select(image => (string)image.Image)
                .Append((string)PluginType(plugin, "DisplayKeyImages").GetField("CommandNotDefinedImage").GetValue(null))
                .Append((string)PluginType(plugin, "DisplayMidiImages").GetField("CommandNotDefinedImage").GetValue(null));
            foreach (string path in paths)
            {
                // Backslashes are turned into slashes so the path also resolves where '/' is the
                // only separator.
                Assert.True(File.Exists(Path.Combine(Folder(plugin), path.Replace('\\', '/'))), path);
            }
        }

        [Theory, InlineData("Cubase"), InlineData("Nuendo")]
        public void MidiTexts_JoinNameAndInternalName(string plugin)
        {
            dynamic command = New(plugin, "DisplayMidiCommand");
            command.Name = "Play";
            command.InternalName = "X";
            // From the same two values, a MIDI command joins them with " : " and a MIDI item with
            // " | ".
            Assert.Equal("Play : X", command.ToString());
            Assert.Equal("Play | X", New(plugin, "DisplayMidiItem", "Play", "X").ToString());
        }
    }
}
