/*
 * Writes a temporary script file that has a comment header and three define lines, parses it with
 * ImportedEventsParser and checks the resulting commands: their names, group, comment, key codes,
 * delays and the fallback used for a bad code.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastWizard;
using Xunit;

namespace Fast.Tests.FastWizard
{
    public class ImportedEventsParserTests
    {
        [Fact]
        public void DefinesChainsAndUsbCodesBecomeGroupedCommands()
        {
            // A random file name keeps test runs apart; the finally block deletes the file.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ttm");
            File.WriteAllText(path, "// Engines *****\r\n"
                + "define engine_start CHAIN(ALT, D(100), USB[58], D(500)) // start\r\n"
                + "define\teject  LSHF+F1\r\n"
                + "define bad USB[300]\r\n");
            try
            {
                // The constructor reads and parses the file, so the commands are ready as soon as
                // it returns.
                List<HidCommand> commands = new ImportedEventsParser(path).ImportedEvents;

                // The CHAIN becomes one command per key step, and the second step gets the suffix
                // _1; tabs and repeated spaces also separate the parts of a define.
                Assert.Equal(new[] { "engine_start", "engine_start_1", "eject", "bad" }, commands.Select(c => c.EventName));
                // The group name is the header comment's text without its stars and spaces.
                Assert.All(commands, c => Assert.Equal("Engines", c.GroupName));
                // A trailing comment is kept as written, including its leading space.
                Assert.Equal(" start", commands[0].Comment);
                // A delay applies to the step after it, a last one to none; USB[n] codes are decimal.
                Assert.Equal(new uint[] { 226 }, commands[0].Events.Select(e => e.typeIndex));
                Assert.Equal(-1, commands[0].Delay);
                Assert.Equal(new uint[] { 58 }, commands[1].Events.Select(e => e.typeIndex));
                Assert.Equal(HidEvent.enHidType.Keyboard, commands[1].Events[0].typeHid);
                Assert.Equal(100, commands[1].Delay);
                Assert.Equal(new uint[] { 225, 58 }, commands[2].Events.Select(e => e.typeIndex));
                // A code past one byte gives the null event.
                Assert.True(commands[3].Events.Single().IsNullEvent);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
